using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds: one AudioSource per sound name, each on its own object, with the clip
/// Resources/Sounds/name. Nothing plays while sound is off in Preferences.
/// </summary>
public static class VSound {
    static Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource> ();

    // null when the sound was never played or its object is gone
    static AudioSource find (string name) {
        AudioSource s;
        sources.TryGetValue (name, out s);
        return s;
    }

    public static void Play (string name, bool loop) {
        if (!Preferences.soundEnabled.Value) {
            return;
        }
        AudioSource s = find (name);
        if (s == null) {
            s = new GameObject ("sound_" + name).AddComponent<AudioSource> ();
            s.clip = Resources.Load<AudioClip> ("Sounds/" + name);
            sources[name] = s;
        }
        s.loop = loop;
        s.Play ();
    }

    public static void Pause (string name) {
        AudioSource s = find (name);
        if (s != null) {
            s.Pause ();
        }
    }

    public static bool IsPlaying (string name) {
        AudioSource s = find (name);
        return s != null && s.isPlaying;
    }

    public static void StopAllSounds () {
        foreach (AudioSource s in sources.Values) {
            if (s != null) {
                s.Stop ();
            }
        }
    }

    public static void DestroyAllSounds () {
        foreach (AudioSource s in sources.Values) {
            if (s != null) {
                Object.Destroy (s.gameObject);
            }
        }
        sources.Clear ();
    }

    // Звук нажатия и вибрация
    public static void Tap () {
        Play ("tap", false);
        if (Preferences.vibrationEnabled.Value) {
            Handheld.Vibrate ();
        }
    }
}
