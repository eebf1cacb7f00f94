// Replacement for UniRx's Unit and disposables (CompositeDisposable, SerialDisposable, Disposable.Empty, AddTo).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// Disposables without locking. The containers dispose whatever they remove or receive after
    /// they are disposed, and AddTo registers a disposable and then returns it.
    /// </summary>
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly List<IDisposable> _items = new List<IDisposable>();
        public bool IsDisposed { get; private set; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;

        public void Add(IDisposable item)
        {
            // A null item is stored silently here, unlike UniRx, which throws
            // ArgumentNullException.
            if (IsDisposed) item?.Dispose();
            else _items.Add(item);
        }
        public bool Remove(IDisposable item)
        {
            var removed = _items.Remove(item);
            if (removed) item?.Dispose();
            return removed;
        }
        public void Clear()
        {
            var items = _items.ToArray();
            _items.Clear();
            foreach (var d in items) d?.Dispose();
        }
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Clear();
        }
        public bool Contains(IDisposable item) => _items.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<IDisposable> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SerialDisposable : IDisposable
    {
        IDisposable _current;
        bool _disposed;
        public IDisposable Disposable
        {
            get => _current;
            set
            {
                var old = _current;
                _current = value;
                old?.Dispose();
                if (_disposed) value?.Dispose();
            }
        }
        public void Dispose() { _disposed = true; Disposable = null; }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);
        sealed class EmptyDisposable : IDisposable { public void Dispose() { } }
        sealed class ActionDisposable : IDisposable
        {
            Action _a;
            public ActionDisposable(Action a) { _a = a; }
            public void Dispose() { var a = _a; _a = null; a?.Invoke(); }
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
