// Replacement for UniRx's reactive state: ReactiveProperty and its typed forms, ReadOnlyReactiveProperty,
// ReactiveCommand, ReactiveCollection and ReactiveDictionary. Notification runs on Rx subjects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// UniRx keeps a subscription whose onNext throws, and the exception reaches whoever raised the value; Rx's
    /// operators would drop the subscription as the exception passes them. So a subscriber's exception is held
    /// while the value travels and rethrown by the nearest raiser once its subscribers have been told.
    /// </summary>
    static class Durable
    {
        [ThreadStatic] static List<ExceptionDispatchInfo> _raisers;

        public static void Raise(Action notify)
        {
            var raisers = _raisers ??= new List<ExceptionDispatchInfo>();
            raisers.Add(null);
            try { notify(); }
            catch { raisers.RemoveAt(raisers.Count - 1); throw; }
            var pending = raisers[raisers.Count - 1];
            raisers.RemoveAt(raisers.Count - 1);
            pending?.Throw();
        }

        public static Action<T> Guard<T>(Action<T> onNext) => value =>
        {
            var raisers = _raisers;
            if (raisers == null || raisers.Count == 0) { onNext(value); return; }
            try { onNext(value); }
            catch (Exception e) { raisers[raisers.Count - 1] ??= ExceptionDispatchInfo.Capture(e); }
        };
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [SerializeField] T value;
        readonly Subject<T> _subject = new Subject<T>();

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T v)
        {
            value = v;
            Durable.Raise(() => _subject.OnNext(v));
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var d = _subject.Subscribe(observer);
            Durable.Raise(() => observer.OnNext(value));
            return d;
        }

        public void Dispose() => _subject.OnCompleted();
        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool v) : base(v) { } }
    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int v) : base(v) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float v) : base(v) { } }
    [Serializable] public class StringReactiveProperty : ReactiveProperty<string> { public StringReactiveProperty() { } public StringReactiveProperty(string v) : base(v) { } }

    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        readonly Subject<T> _subject = new Subject<T>();
        readonly IDisposable _source;
        bool _hasValue;
        T _value;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            _source = System.ObservableExtensions.Subscribe(source, v =>
            {
                if (_hasValue && EqualityComparer<T>.Default.Equals(_value, v)) return;
                _hasValue = true;
                _value = v;
                Durable.Raise(() => _subject.OnNext(v));
            }, _subject.OnError, _subject.OnCompleted);
        }

        public T Value => _value;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var d = _subject.Subscribe(observer);
            if (_hasValue) Durable.Raise(() => observer.OnNext(_value));
            return d;
        }

        public void Dispose() => _source.Dispose();
        public override string ToString() => _value == null ? "(null)" : _value.ToString();
    }

    public static class ReactivePropertyExtensions
    {
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) => new ReadOnlyReactiveProperty<T>(source);
    }

    public class ReactiveCommand<T> : IObservable<T>, IDisposable
    {
        readonly Subject<T> _subject = new Subject<T>();

        /// <summary>
        /// This always returns true, because there is no CanExecute state here. UniRx's command
        /// returns false and publishes nothing while it cannot execute.
        /// </summary>
        public bool Execute(T parameter)
        {
            Durable.Raise(() => _subject.OnNext(parameter));
            return true;
        }

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
        public void Dispose() => _subject.OnCompleted();
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public bool Execute() => Execute(Unit.Default);
    }

    public struct CollectionAddEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
    }

    /// <summary>
    /// Only insertions are published here. Removals, replacements, moves and clears change the list
    /// silently. There are also no ObserveRemove, ObserveReplace, ObserveReset or
    /// ObserveCountChanged streams, which UniRx's collection offers.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>
    {
        readonly Subject<CollectionAddEvent<T>> _add = new Subject<CollectionAddEvent<T>>();

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Durable.Raise(() => _add.OnNext(new CollectionAddEvent<T>(index, item)));
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => _add;
    }

    /// <summary>
    /// This is a plain Dictionary that raises no notifications. UniRx's ReactiveDictionary
    /// publishes adds, removals, replacements and resets through its Observe methods.
    /// </summary>
    public class ReactiveDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
