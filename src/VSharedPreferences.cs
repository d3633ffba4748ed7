using System;
using UnityEngine;
using UniRx;

/// <summary>
/// Keeps Preferences in PlayerPrefs: sound and vibration start on, the camera off.
/// </summary>
public class VSharedPreferences : MonoBehaviour {

    public void init () {
        Preferences.soundEnabled = load ("sound", true);
        Preferences.vibrationEnabled = load ("vibration", true);
        Preferences.cameraEnabled = load ("camera", false);
    }

    // Загрузить и сохранять при каждом изменении
    BoolReactiveProperty load (string key, bool defaultValue) {
        BoolReactiveProperty p = new BoolReactiveProperty (PlayerPrefs.GetInt (key, defaultValue ? 1 : 0) == 1);
        p.Subscribe (b => {
            PlayerPrefs.SetInt (key, b ? 1 : 0);
        }).AddTo (this);
        return p;
    }
}
