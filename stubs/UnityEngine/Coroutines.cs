// Stand-in for Unity's coroutines and yield instructions: stepped once per frame on game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    /// <summary>A scene load in progress: progress rises over a few frames, then the load runs and isDone turns true.</summary>
    public class AsyncOperation : YieldInstruction
    {
        readonly Action _complete;
        int _frames;
        public AsyncOperation(Action complete) { _complete = complete; }
        public float progress { get; private set; }
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal bool Step()
        {
            // The load completes on the fourth Step whatever it loads, after progress reads 0.3,
            // 0.6 and 0.9, whereas Unity's timing depends on the loading work. There is also no
            // allowSceneActivation, so the operation can never be held at 0.9 as it can in Unity.
            if (++_frames < 4) { progress = Math.Min(0.9f, _frames * 0.3f); return false; }
            _complete();
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
            return true;
        }
    }

    internal sealed class CoroutineRunner
    {
        readonly List<Coroutine> _running = new List<Coroutine>();

        public Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var c = new Coroutine { owner = owner, method = method };
            c.stack.Push(routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        public void Stop(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            _running.Remove(c);
        }

        public void Stop(MonoBehaviour owner, string method)
        {
            foreach (var c in _running.Where(c => c.owner == (object)owner && (method == null || c.method == method)).ToList()) Stop(c);
        }

        public void Clear() => _running.Clear();

        public void Step()
        {
            foreach (var c in _running.ToList())
            {
                if (c.done) continue;
                if (!ReferenceEquals(c.owner, null) && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) { Stop(c); continue; }
                if (Waiting(c.waitingOn)) continue;
                Advance(c);
            }
        }

        static bool Waiting(object w)
        {
            switch (w)
            {
                case float until: return Time.time < until;
                case CustomYieldInstruction y: return y.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                case Coroutine other: return !other.done;
                default: return false;
            }
        }

        void Advance(Coroutine c)
        {
            c.waitingOn = null;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is WaitForSeconds w) { c.waitingOn = Time.time + w.seconds; return; }
                if (y is CustomYieldInstruction || y is AsyncOperation || y is Coroutine) { c.waitingOn = y; if (Waiting(y)) return; continue; }
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                return;
            }
            c.done = true;
            _running.Remove(c);
        }
    }
}
