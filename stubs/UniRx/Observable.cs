// Replacement for UniRx's Observable: the called operators forward to System.Reactive; time runs on the engine's
// game time and frame streams on its frame loop; awaiting an observable yields its last value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    public struct CancellationToken
    {
        readonly Func<bool> _cancelled;
        internal CancellationToken(Func<bool> cancelled) { _cancelled = cancelled; }
        public bool IsCancellationRequested => _cancelled != null && _cancelled();
    }

    /// <summary>Completes with the source's last value; awaitable, and its own awaiter.</summary>
    public sealed class AsyncSubject<T> : IObserver<T>, IObservable<T>, INotifyCompletion
    {
        readonly System.Reactive.Subjects.AsyncSubject<T> _inner = new System.Reactive.Subjects.AsyncSubject<T>();
        bool _hasValue;
        T _value;
        Exception _error;

        public bool IsCompleted { get; private set; }
        public AsyncSubject<T> GetAwaiter() => this;

        public T GetResult()
        {
            if (!IsCompleted) throw new InvalidOperationException("AsyncSubject is not completed yet");
            if (_error != null) throw _error;
            if (!_hasValue) throw new InvalidOperationException("Sequence contains no elements");
            return _value;
        }

        public void OnCompleted(Action continuation) => System.ObservableExtensions.Subscribe(_inner, _ => { }, _ => continuation(), continuation);
        public void OnNext(T value) { if (IsCompleted) return; _hasValue = true; _value = value; _inner.OnNext(value); }
        public void OnError(Exception error) { if (IsCompleted) return; _error = error; IsCompleted = true; _inner.OnError(error); }
        public void OnCompleted() { if (IsCompleted) return; IsCompleted = true; _inner.OnCompleted(); }
        public IDisposable Subscribe(IObserver<T> observer) => _inner.Subscribe(observer);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => System.ObservableExtensions.Subscribe(source);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, Durable.Guard(onNext));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
            System.ObservableExtensions.Subscribe(source, Durable.Guard(onNext), onCompleted);
    }

    public static class Observable
    {
        // ---- awaiting ----
        public static AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source)
        {
            var s = new AsyncSubject<T>();
            source.Subscribe(s);
            return s;
        }

        // ---- operators ----
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);
        public static IObservable<TR> CombineLatest<TL, TR0, TR>(this IObservable<TL> left, IObservable<TR0> right, Func<TL, TR0, TR> selector) =>
            Rx.CombineLatest(left, right, selector);

        // ---- game time ----
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, GameTimeScheduler.Instance);
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, GameTimeScheduler.Instance);

        // ---- frames ----
        public static IObservable<long> EveryUpdate() => FrameStreams.Every(FrameStreams.Update);
        public static IObservable<long> EveryLateUpdate() => FrameStreams.Every(FrameStreams.LateUpdate);

        /// <summary>
        /// The frameCountType argument is ignored here, so frames are always counted on the Update
        /// stream. UniRx instead counts FixedUpdate or end-of-frame ticks when those are asked for.
        /// </summary>
        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            Rx.Create<long>(o =>
            {
                long frames = 0, count = 0;
                return FrameStreams.Update.Subscribe(_ => { if (++frames % Math.Max(1, intervalFrameCount) == 0) o.OnNext(count++); });
            });

        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false) =>
            FromCoroutine(_ => coroutine(), publishEveryYield);

        /// <summary>
        /// The publishEveryYield argument is ignored here, so the stream gives one Unit when the
        /// coroutine finishes, and then completes. In UniRx, passing true publishes a Unit on every
        /// yield.
        /// </summary>
        public static IObservable<Unit> FromCoroutine(Func<CancellationToken, IEnumerator> coroutine, bool publishEveryYield = false) =>
            Rx.Create<Unit>(o =>
            {
                var cancelled = false;
                var routine = Engine.StartRoutine(Run(coroutine(new CancellationToken(() => cancelled)), o));
                return Disposable.Create(() => { cancelled = true; Engine.StopRoutine(routine); });
            });

        static IEnumerator Run(IEnumerator inner, IObserver<Unit> o)
        {
            yield return inner;
            o.OnNext(Unit.Default);
            o.OnCompleted();
        }
    }

    public static class AsyncOperationExtensions
    {
        public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation, IProgress<float> progress = null) where T : AsyncOperation =>
            Rx.Create<T>(o =>
            {
                void Check()
                {
                    progress?.Report(asyncOperation.progress);
                    if (!asyncOperation.isDone) return;
                    o.OnNext(asyncOperation);
                    o.OnCompleted();
                }
                var d = FrameStreams.Update.Subscribe(_ => Check());
                return d;
            });
    }

    /// <summary>Per-frame streams fed by the engine's loop.</summary>
    static class FrameStreams
    {
        public static readonly System.Reactive.Subjects.Subject<Unit> Update = new System.Reactive.Subjects.Subject<Unit>();
        public static readonly System.Reactive.Subjects.Subject<Unit> LateUpdate = new System.Reactive.Subjects.Subject<Unit>();

        static FrameStreams()
        {
            Engine.Updated += () => { GameTimeScheduler.Instance.RunDue(); Update.OnNext(Unit.Default); };
            Engine.LateUpdated += () => LateUpdate.OnNext(Unit.Default);
            Engine.Resetting += () => GameTimeScheduler.Instance.Clear();
        }

        public static void Ensure() { }

        public static IObservable<long> Every(IObservable<Unit> frames) =>
            Rx.Create<long>(o =>
            {
                long count = 0;
                return frames.Subscribe(_ => o.OnNext(count++));
            });

        /// <summary>A frame callback: an exception in it is logged and ends that stream, as it ends a coroutine in Unity.</summary>
        public static IDisposable Subscribe(this IObservable<Unit> source, Action<Unit> onNext)
        {
            IDisposable subscription = null;
            var stopped = false;
            subscription = System.ObservableExtensions.Subscribe(source, u =>
            {
                if (stopped) return;
                try { onNext(u); }
                catch (Exception e) { stopped = true; Debug.LogException(e); subscription?.Dispose(); }
            });
            return subscription;
        }
    }

    /// <summary>An Rx scheduler on the engine's game time: due work runs in the frame whose Time.time reaches it.</summary>
    sealed class GameTimeScheduler : IScheduler
    {
        public static readonly GameTimeScheduler Instance = new GameTimeScheduler();
        static readonly DateTimeOffset Epoch = DateTimeOffset.UnixEpoch;
        readonly List<(DateTimeOffset due, long seq, Action run)> _queue = new List<(DateTimeOffset, long, Action)>();
        long _seq;

        static GameTimeScheduler() => FrameStreams.Ensure();

        public DateTimeOffset Now => Epoch + TimeSpan.FromSeconds(Time.time + 1e-4);

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) =>
            Schedule(state, Now + (dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime), action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var inner = new SingleAssignmentDisposable();
            var cancelled = false;
            var item = (dueTime, _seq++, (Action)(() => { if (!cancelled) inner.Disposable = action(this, state); }));
            _queue.Add(item);
            return StableCompositeDisposable.Create(inner, System.Reactive.Disposables.Disposable.Create(() => { cancelled = true; _queue.Remove(item); }));
        }

        /// <summary>Runs the work due by now that was queued before this frame's run; work queued while running waits
        /// for the next frame, as UniRx's main-thread scheduler does (so a zero period fires once a frame).</summary>
        public void RunDue()
        {
            var before = _seq;
            while (true)
            {
                var now = Now;
                var best = -1;
                for (var i = 0; i < _queue.Count; i++)
                    if (_queue[i].seq < before && _queue[i].due <= now && (best < 0 || _queue[i].due < _queue[best].due || (_queue[i].due == _queue[best].due && _queue[i].seq < _queue[best].seq)))
                        best = i;
                if (best < 0) return;
                var item = _queue[best];
                _queue.RemoveAt(best);
                try { item.run(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void Clear() => _queue.Clear();
    }
}
