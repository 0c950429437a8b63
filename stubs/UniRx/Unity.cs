// Stand-in for UniRx's main thread scheduler and Unity helpers, handing on to System.Reactive: work posted from
// any thread runs in a frame update on the main thread, once the engine's Time.time reaches its due time.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    sealed class MainThreadDispatcher : MonoBehaviour
    {
        // Ordered by due time, then by posting order.
        static readonly PriorityQueue<Action, (double, long)> queue = new PriorityQueue<Action, (double, long)>();
        static long posted;
        static MainThreadDispatcher instance;

        internal static void Post(double due, Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action, (due, posted++));
                if (instance == null) instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
            }
        }

        // Work posted meanwhile that is due by now runs in this same update.
        void Update()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (!queue.TryPeek(out action, out var key) || key.Item1 > Time.time + 1e-4) return;
                    queue.Dequeue();
                }
                action();
            }
        }
    }

    sealed class MainThreadScheduler : IScheduler
    {
        public static readonly MainThreadScheduler Instance = new MainThreadScheduler();

        public DateTimeOffset Now => DateTimeOffset.UnixEpoch.AddTicks((long)(Time.time * 1e7));

        public IDisposable Schedule<S>(S state, Func<IScheduler, S, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<S>(S state, DateTimeOffset due, Func<IScheduler, S, IDisposable> action) => Schedule(state, due - Now, action);

        public IDisposable Schedule<S>(S state, TimeSpan due, Func<IScheduler, S, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            MainThreadDispatcher.Post(Time.time + due.TotalSeconds, () =>
            {
                if (!work.IsDisposed) work.Disposable = action(this, state);
            });
            return work;
        }
    }

    public static class UnityExtensions
    {
        // Disposes when the component's GameObject is destroyed, or at once if it already was.
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) disposable.Dispose();
            else ObservableTriggerExtensions.Get<ObservableDestroyTrigger>(component.gameObject).disposables.Add(disposable);
            return disposable;
        }

        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component component) =>
            source.TakeUntil(component.OnDisableAsObservable());

        public static IObservable<Unit> OnClickAsObservable(this Button button) => Rx.Create<Unit>(observer =>
        {
            UnityAction handler = () => observer.OnNext(Unit.Default);
            button.onClick.AddListener(handler);
            return () => button.onClick.RemoveListener(handler);
        });

        // The current value first, then each change.
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) => Rx.Create<float>(observer =>
        {
            observer.OnNext(slider.value);
            UnityAction<float> handler = observer.OnNext;
            slider.onValueChanged.AddListener(handler);
            return () => slider.onValueChanged.RemoveListener(handler);
        });
    }
}
