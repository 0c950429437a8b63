// Stand-in for UniRx: its types and operators, handing on to System.Reactive. Only what the game calls.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public sealed class Subject<T> : IObservable<T>, IObserver<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }

    // A subscriber gets the current value, then each change; setting an equal value sends nothing.
    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly BehaviorSubject<T> subject;
        public ReactiveProperty(T initialValue) { subject = new BehaviorSubject<T>(initialValue); }

        public T Value
        {
            get => subject.Value;
            set { if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value); }
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    public static class Scheduler
    {
        public static readonly IScheduler ThreadPool = ThreadPoolScheduler.Instance;
    }

    // Interval, Throttle, Timeout and ObserveOnMainThread count engine time and run in frame updates.
    public static class Observable
    {
        static readonly IScheduler main = MainThreadScheduler.Instance;

        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);

        // Runs function on each subscription, on the subscribing thread (see SubscribeOn).
        public static IObservable<T> Start<T>(Func<T> function) => Rx.Defer(() => Rx.Return(function()));

        public static IObservable<long> Interval(TimeSpan period) => Rx.Create<long>(observer =>
        {
            var due = main.Now + period;
            return main.Schedule(0L, due, (n, next) => { observer.OnNext(n); next(n + 1, due += period); });
        });

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> s) => Rx.ToObservable(s);
        public static IObservable<R> Select<T, R>(this IObservable<T> s, Func<T, R> f) => Rx.Select(s, f);
        public static IObservable<T> Where<T>(this IObservable<T> s, Func<T, bool> f) => Rx.Where(s, f);
        public static IObservable<T> Merge<T>(this IObservable<T> s, IObservable<T> other) => Rx.Merge(s, other);
        public static IObservable<R> SelectMany<T, R>(this IObservable<T> s, Func<T, IObservable<R>> f) => Rx.SelectMany(s, f);
        public static IObservable<R> Zip<T, U, R>(this IObservable<T> s, IObservable<U> other, Func<T, U, R> f) => Rx.Zip(s, other, f);
        /// <summary>
        /// The groups come out as System.Reactive's IGroupedObservable, not as UniRx's own
        /// interface of that name.
        /// </summary>
        public static IObservable<IGroupedObservable<K, T>> GroupBy<T, K>(this IObservable<T> s, Func<T, K> f) => Rx.GroupBy(s, f);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => Rx.Switch(sources);
        public static IObservable<T> StartWith<T>(this IObservable<T> s, T value) => Rx.StartWith(s, value);
        public static IObservable<T> Skip<T>(this IObservable<T> s, int count) => Rx.Skip(s, count);
        public static IObservable<T> Take<T>(this IObservable<T> s, int count) => Rx.Take(s, count);
        public static IObservable<T> First<T>(this IObservable<T> s) => Rx.FirstAsync(s);
        public static IObservable<T> TakeUntil<T, U>(this IObservable<T> s, IObservable<U> other) => Rx.TakeUntil(s, other);
        public static IObservable<T> Do<T>(this IObservable<T> s, Action<T> f) => Rx.Do(s, f);
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> s, Action f) => Rx.Defer(() => { f(); return s; });
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> s, IScheduler scheduler) => Rx.SubscribeOn(s, scheduler);
        public static IObservable<T> Throttle<T>(this IObservable<T> s, TimeSpan dueTime) => Rx.Throttle(s, dueTime, main);
        public static IObservable<T> Timeout<T>(this IObservable<T> s, TimeSpan dueTime) => Rx.Timeout(s, dueTime, main);
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> s) => Rx.ObserveOn(s, main);

        public static IDisposable Subscribe<T>(this IObservable<T> s) => ObservableExtensions.Subscribe(s);
        public static IDisposable Subscribe<T>(this IObservable<T> s, Action<T> onNext) => ObservableExtensions.Subscribe(s, onNext);
        public static IDisposable Subscribe<T>(this IObservable<T> s, Action<T> onNext, Action<Exception> onError) => ObservableExtensions.Subscribe(s, onNext, onError);
    }
}
