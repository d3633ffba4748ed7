// Replacement for UniRx, a Unity library that no registry serves: only what the game calls, handing
// the work to System.Reactive. Time streams run on the engine's frame clock.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx
{
	// Pushes its value to each new subscriber, and a new value only when it changes.
	[Serializable]
	public class ReactiveProperty<T> : IObservable<T>
	{
		readonly System.Reactive.Subjects.BehaviorSubject<T> subject;
		public ReactiveProperty() : this(default) { }
		public ReactiveProperty(T value) => subject = new System.Reactive.Subjects.BehaviorSubject<T>(value);

		public T Value
		{
			get => subject.Value;
			set { if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value); }
		}

		public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
	}

	[Serializable] public class IntReactiveProperty : ReactiveProperty<int> { }
	[Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool value) : base(value) { } }
	[Serializable] public class Vector3ReactiveProperty : ReactiveProperty<Vector3> { }

	/// <summary>
	/// Only OnNext and Subscribe exist here; UniRx's Subject is also an observer with OnCompleted
	/// and OnError, which this one lacks.
	/// </summary>
	public class Subject<T> : IObservable<T>
	{
		readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();
		public void OnNext(T value) => subject.OnNext(value);
		public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
	}

	/// <summary>
	/// Only Add and Clear exist here; UniRx's CompositeDisposable is itself an IDisposable with
	/// Dispose, Remove and Count.
	/// </summary>
	public class CompositeDisposable
	{
		List<IDisposable> items = new List<IDisposable>();
		public void Add(IDisposable item) => items.Add(item);

		// Stays usable, also when called from one of its own subscriptions.
		public void Clear()
		{
			var old = items;
			items = new List<IDisposable>();
			foreach (var item in old) item.Dispose();
		}
	}

	public static class Observable
	{
		public static IObservable<long> Timer(TimeSpan dueTime) => System.Reactive.Linq.Observable.Timer(dueTime, Engine.clock);
		public static IObservable<long> Interval(TimeSpan period) => System.Reactive.Linq.Observable.Interval(period, Engine.clock);
		public static IObservable<long> EveryUpdate() => Engine.frame;
		public static IObservable<long> TimerFrame(int dueTimeFrameCount) => EveryUpdate().Skip(dueTimeFrameCount - 1).Take(1);

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => System.Reactive.Linq.Observable.Where(source, predicate);
		public static IObservable<T> Take<T>(this IObservable<T> source, int count) => System.Reactive.Linq.Observable.Take(source, count);
		public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count) => System.Reactive.Linq.Observable.Buffer(source, count);

		// Read each frame; ends when its object is destroyed.
		public static IObservable<P> ObserveEveryValueChanged<S, P>(this S source, Func<S, P> property) where S : class =>
			EveryUpdate().TakeWhile(_ => !(source is UnityEngine.Object o) || o).Select(_ => property(source)).DistinctUntilChanged();

		public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable { container.Add(disposable); return disposable; }
		public static T AddTo<T>(this T disposable, Component owner) where T : IDisposable { owner.gameObject.destroying += disposable.Dispose; return disposable; }

		public static IObservable<Unit> OnClickAsObservable(this Button button) => System.Reactive.Linq.Observable.Create<Unit>(o =>
		{
			UnityEngine.Events.UnityAction call = () => o.OnNext(Unit.Default);
			button.onClick.AddListener(call);
			return Disposable.Create(() => button.onClick.RemoveListener(call));
		});
	}
}

namespace UniRx.Triggers
{
	// The one trigger component on an object that streams its pointer and enable events.
	public class ObservableTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		internal readonly Subject<PointerEventData> down = new Subject<PointerEventData>(), up = new Subject<PointerEventData>();
		internal readonly Subject<Unit> enable = new Subject<Unit>();
		void OnEnable() => enable.OnNext(Unit.Default);
		public void OnPointerDown(PointerEventData eventData) => down.OnNext(eventData);
		public void OnPointerUp(PointerEventData eventData) => up.OnNext(eventData);
	}

	public static class ObservableTriggerExtensions
	{
		static ObservableTrigger Trigger(GameObject g) => g.GetComponent<ObservableTrigger>() ?? g.AddComponent<ObservableTrigger>();
		public static IObservable<PointerEventData> OnPointerDownAsObservable(this Graphic ui) => Trigger(ui.gameObject).down;
		public static IObservable<PointerEventData> OnPointerUpAsObservable(this Graphic ui) => Trigger(ui.gameObject).up;
		public static IObservable<Unit> OnEnableAsObservable(this GameObject g) => Trigger(g).enable;
	}
}
