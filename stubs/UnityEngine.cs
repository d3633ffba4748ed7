// Stand-in for the Unity engine (UnityEngine with its UI, events and event system): a plain
// stand-in with only what the game calls, behaving as Unity does where the game relies on it.
// There is no renderer, camera or collider; the host drives it one frame at a time (Engine.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Concurrency;
using System.Text.Json;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);
		public override bool Equals(object o) => base.Equals(o);
		public override int GetHashCode() => base.GetHashCode();

		// Takes effect at the end of the frame step, as in Unity.
		public static void Destroy(Object obj) => Engine.doomed.Add(obj);

		public static T[] FindObjectsOfType<T>() where T : Object =>
			GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

		// Clones the object with its children; fields that pointed into the original point into the clone.
		public static T Instantiate<T>(T original) where T : Object
		{
			var map = new Dictionary<Object, Object>();
			var from = original as GameObject ?? ((Component)(Object)original).gameObject;
			// The clone keeps the original's name, where Unity appends (Clone) to it.
			var clone = Clone(from, map);
			clone.transform.parent = null;
			clone.transform.localPosition = from.transform.position;
			foreach (var o in map.Values)
				for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(o) is Object v && map.TryGetValue(v, out var to)) f.SetValue(o, to);
			if (clone.activeInHierarchy) clone.Notify(true);
			return (T)map[original];
		}

		static GameObject Clone(GameObject g, Dictionary<Object, Object> map)
		{
			var c = (GameObject)g.MemberwiseClone();
			map[g] = c;
			c.components = g.components.Select(k => { var n = (Component)k.MemberwiseClone(); map[k] = n; return n; }).ToList();
			c.transform.children = g.transform.children.Select(t => Clone(t.gameObject, map).transform).ToList();
			GameObject.all.Add(c);
			return c;
		}

		internal virtual void Kill() => destroyed = true;
	}

	public sealed class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal event Action destroying;

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			all.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Notify(value);
		}

		// Awake once and OnEnable, or OnDisable, down the active part of the hierarchy.
		internal void Notify(bool on)
		{
			foreach (var m in components.OfType<MonoBehaviour>().ToArray()) m.Wake(on);
			foreach (var t in transform.children.ToArray()) if (t.gameObject.active) t.gameObject.Notify(on);
		}

		// Fills null serializable fields and lists as Unity's serializer does.
		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			foreach (var f in typeof(T).GetFields())
				if (f.GetValue(c) == null && f.FieldType != typeof(string) && (f.FieldType.Attributes & TypeAttributes.Serializable) != 0)
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
			if (c is Transform) components[0] = c; else components.Add(c);
			if (activeInHierarchy && c is MonoBehaviour m) m.Wake(true);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Runs OnDisable down the tree and marks it destroyed, but never calls OnDestroy, which
		/// Unity calls on each destroyed behaviour.
		/// </summary>
		internal override void Kill()
		{
			if (destroyed) return;
			if (activeInHierarchy) Notify(false);
			transform.parent?.children.Remove(transform);
			transform.parent = null;
			KillTree();
		}

		void KillTree()
		{
			destroyed = true;
			all.Remove(this);
			foreach (var c in components) c.destroyed = true;
			destroying?.Invoke();
			foreach (var t in transform.children) t.gameObject.KillTree();
		}

		internal static void KillAll() { foreach (var g in all.ToArray()) g.KillTree(); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => transform.Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
	}

	/// <summary>
	/// enabled is a plain field here: setting it calls neither OnEnable nor OnDisable, unlike
	/// Unity; a later wake or tick only reads it.
	/// </summary>
	public class Behaviour : Component { public bool enabled = true; }

	public class MonoBehaviour : Behaviour
	{
		internal class Routine { public MonoBehaviour owner; public string name; public IEnumerator steps; public float until; }
		internal static List<Routine> routines = new List<Routine>();
		bool awoken, live;

		object Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

		internal void Wake(bool on)
		{
			if (on && !awoken) { awoken = true; Call("Awake"); }
			if (live != on && enabled) { live = on; Call(on ? "OnEnable" : "OnDisable"); }
		}

		internal void Tick() { if (live && enabled) Call("Update"); }

		public void StartCoroutine(string methodName)
		{
			var r = new Routine { owner = this, name = methodName, steps = (IEnumerator)Call(methodName) };
			routines.Add(r);
			Advance(r);
		}

		public void StopCoroutine(string methodName) => routines.RemoveAll(r => r.owner == this && r.name == methodName);

		static void Advance(Routine r)
		{
			if (!r.steps.MoveNext()) routines.Remove(r);
			else r.until = Time.time + ((r.steps.Current as WaitForSeconds)?.seconds ?? 0);
		}

		// A coroutine stops with its object, as in Unity.
		internal static void RunCoroutines()
		{
			foreach (var r in routines.ToArray())
				if (!r.owner.gameObject.activeInHierarchy) routines.Remove(r);
				else if (Time.time > r.until) Advance(r);
		}
	}

	public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }

	public class Transform : Component, IEnumerable
	{
		public Transform parent { get; internal set; }
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		/// <summary>
		/// Adds only the parents' positions, ignoring their rotation and scale, which Unity
		/// applies.
		/// </summary>
		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		// Keeps the world position, as Unity's SetParent does.
		public void SetParent(Transform newParent)
		{
			var world = position;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			position = world;
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
	}

	public class RectTransform : Transform { public Rect rect; }
	public struct Rect { public float width, height; }

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 down => new Vector2(0, -1);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Sprite : Object { }
	public class Texture : Object { }
	public class AudioClip : Object { }
	/// <summary>
	/// The property name is ignored and the one colour is set, where Unity sets the named shader
	/// property.
	/// </summary>
	public class Material : Object { public Color color; public void SetColor(string property, Color value) => color = value; }
	/// <summary>
	/// Gives a blank Material made on first read, where Unity gives a copy of the renderer's shared
	/// material.
	/// </summary>
	public class MeshRenderer : Component { Material own; public Material material => own ??= new Material(); }
	public class SpriteRenderer : Component { public Color color; }
	public class Rigidbody2D : Component { public Vector2 velocity; }
	public class CanvasGroup : Component { public float alpha = 1; }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Play only sets the flag: a sound never ends on its own, looped or not, unlike Unity,
		/// where a non-looping clip stops at its end.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
		public void Stop() => isPlaying = false;
	}

	// There is no camera: it gives no frames.
	public class WebCamTexture : Texture
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	// There is no art: each asset is a blank placeholder named by its path.
	public static class Resources { public static T Load<T>(string path) where T : Object, new() => new T { name = path }; }

	public static class Physics2D { public static Vector2 gravity = new Vector2(0, -9.81f); }

	public enum KeyCode { Escape }

	public static class Input
	{
		public static Vector3 acceleration = new Vector3(0, -1, 0);
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	/// <summary>
	/// Fixed sizes here, where Unity reports the device's screen.
	/// </summary>
	public static class Screen { public static int sleepTimeout, width = 1080, height = 1920; }
	public static class SleepTimeout { public const int NeverSleep = -1; }
	public static class Mathf { public static float Abs(float f) => Math.Abs(f); }
	/// <summary>
	/// The maximum is never returned and the generator is unseeded, where Unity's float Range can
	/// return its maximum.
	/// </summary>
	public static class Random { static System.Random random = new System.Random(); public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min); }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class ContextMenuAttribute : Attribute { public string menuItem; public ContextMenuAttribute(string itemName) => menuItem = itemName; }
	public static class Handheld { public static void Vibrate() => Console.WriteLine("The phone vibrates"); }

	public static class Application
	{
		/// <summary>
		/// Settable and relative by default here; in Unity it is a read-only platform folder.
		/// </summary>
		public static string persistentDataPath = ".";
		// Set by Quit for the host to end; the process goes on.
		public static bool hasQuit;
		public static void OpenURL(string url) => Console.WriteLine("Opens " + url);
		public static void Quit() => hasQuit = true;
	}

	// Kept in one file under persistentDataPath, written on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string loaded;
		static string file => Path.Combine(Application.persistentDataPath, "prefs.json");

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (loaded != file)
				{
					loaded = file;
					prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		static void Write()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(file, JsonSerializer.Serialize(prefs));
		}

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static string GetString(string key) => Prefs.GetValueOrDefault(key, "");
		public static void SetString(string key, string value) { Prefs[key] = value; Write(); }
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
		public static void SetInt(string key, int value) => SetString(key, value.ToString());
		public static void DeleteAll() { Prefs.Clear(); Write(); }
	}

	// The host's entry: loads a scene afresh and runs the frames.
	public static class Engine
	{
		internal static List<Object> doomed = new List<Object>();
		internal static HistoricalScheduler clock = new HistoricalScheduler();
		internal static System.Reactive.Subjects.Subject<long> frame = new System.Reactive.Subjects.Subject<long>();
		static long frameCount;

		public static void Reset()
		{
			GameObject.KillAll();
			doomed.Clear();
			MonoBehaviour.routines.Clear();
			DG.Tweening.DOTween.running.Clear();
			clock = new HistoricalScheduler();
			frame = new System.Reactive.Subjects.Subject<long>();
			Input.pressed.Clear();
			Input.acceleration = new Vector3(0, -1, 0);
			Application.hasQuit = false;
			Advertisements.Advertisement.result = Advertisements.ShowResult.Finished;
		}

		// The back key (or another) is down for the next frame.
		public static void Press(KeyCode key) => Input.pressed.Add(key);

		public static void Step(float dt)
		{
			Time.deltaTime = dt;
			Time.time += dt;
			foreach (var g in GameObject.all.ToArray())
				if (g.activeInHierarchy)
					foreach (var body in g.components.OfType<Rigidbody2D>())
					{
						// Velocity and position change once per frame from gravity alone, with no
						// mass, drag, collisions or fixed timestep, unlike Unity's physics.
						body.velocity += Physics2D.gravity * dt;
						g.transform.position += (Vector3)(body.velocity * dt);
					}
			foreach (var g in GameObject.all.ToArray())
				if (g.activeInHierarchy) foreach (var m in g.components.OfType<MonoBehaviour>().ToArray()) m.Tick();
			MonoBehaviour.RunCoroutines();
			frame.OnNext(frameCount++);
			clock.AdvanceBy(TimeSpan.FromSeconds(dt));
			DG.Tweening.DOTween.Step(dt);
			Input.pressed.Clear();
			while (doomed.Count > 0)
			{
				var o = doomed[0];
				doomed.RemoveAt(0);
				o.Kill();
			}
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		UnityAction calls;
		public void AddListener(UnityAction call) => calls += call;
		public void RemoveListener(UnityAction call) => calls -= call;
		public void Invoke() => calls?.Invoke();
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData { }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour { public Color color = new Color(1, 1, 1); }
	public class Image : Graphic { public Sprite sprite; }
	public class Text : Graphic { public string text; }
	public class RawImage : Graphic { public Texture texture; }

	public class Button : Behaviour, IPointerClickHandler
	{
		public UnityEvent onClick = new UnityEvent();
		public Image image => GetComponent<Image>();
		/// <summary>
		/// Calls onClick even when the button is disabled, where Unity's Button ignores clicks
		/// unless it is active and interactable.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
	}
}
