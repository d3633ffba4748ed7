// Replacement for DOTween, a Unity tweening library that no registry serves: only what the game
// calls. A tween moves its value from where it is when it starts to the end value over its
// duration, on the engine's frame step, and ends exactly on the end value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public class Tween
	{
		internal float duration, time;
		internal Func<Action<float>> begin;
		internal List<Tween> parts;
		Action<float> set;
		Action done;

		public Tween OnComplete(Action action) { done = action; return this; }

		// True once it has ended.
		internal bool Step(float dt)
		{
			if (parts != null)
			{
				for (; parts.Count > 0 && parts[0].Step(dt); dt = 0) parts.RemoveAt(0);
				if (parts.Count > 0) return false;
			}
			else
			{
				set ??= begin();
				time += dt;
				set(duration > 0 ? time / duration : 1);
				if (time < duration) return false;
			}
			done?.Invoke();
			return true;
		}
	}

	// Appended tweens play one after another.
	public class Sequence : Tween
	{
		public Sequence() => parts = new List<Tween>();
		public Sequence Append(Tween t) { DOTween.running.Remove(t); parts.Add(t); return this; }
	}

	public static class DOTween
	{
		internal static List<Tween> running = new List<Tween>();
		public static Sequence Sequence() => Add(new Sequence());

		internal static T Add<T>(T t) where T : Tween { running.Add(t); return t; }

		internal static void Step(float dt)
		{
			foreach (var t in running.ToArray()) if (t.Step(dt)) running.Remove(t);
		}
	}

	public static class ShortcutExtensions
	{
		static float Lerp(float from, float to, float p) => p >= 1 ? to : from + (to - from) * p;
		static Tween To(float duration, Func<Action<float>> begin) => DOTween.Add(new Tween { duration = duration, begin = begin });

		public static Tween DOFade(this CanvasGroup g, float endValue, float duration) =>
			To(duration, () => { var a = g.alpha; return p => g.alpha = Lerp(a, endValue, p); });

		public static Tween DOFade(this Image image, float endValue, float duration) =>
			To(duration, () => { var a = image.color.a; return p => { var c = image.color; c.a = Lerp(a, endValue, p); image.color = c; }; });

		public static Tween DOLocalMoveX(this Transform t, float endValue, float duration) =>
			To(duration, () => { var x = t.localPosition.x; return p => { var v = t.localPosition; v.x = Lerp(x, endValue, p); t.localPosition = v; }; });

		public static Tween DOScaleX(this Transform t, float endValue, float duration) =>
			To(duration, () => { var x = t.localScale.x; return p => { var v = t.localScale; v.x = Lerp(x, endValue, p); t.localScale = v; }; });

		public static Tween DOScale(this Transform t, float endValue, float duration) =>
			To(duration, () => { var s = t.localScale; return p => t.localScale = new Vector3(Lerp(s.x, endValue, p), Lerp(s.y, endValue, p), Lerp(s.z, endValue, p)); });
	}
}
