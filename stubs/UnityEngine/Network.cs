// Stand-in for Unity's legacy WWW request: it contacts no address and answers after a couple of frames, as online or
// offline by Engine.Online. Also the helper the service stand-ins use to answer on a later frame.
using System;
using System.Collections;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int _doneAt = Time.frameCount + 2;
        readonly bool _online = Engine.Online;
        bool _disposed;

        public WWW(string url) { }
        public override bool keepWaiting => !_disposed && Time.frameCount < _doneAt;
        /// <summary>Null while running and on success; the failure text when the request finished offline.</summary>
        public string error => keepWaiting || _online ? null : "Cannot resolve destination host";
        public void Dispose() => _disposed = true;
    }

    /// <summary>Runs an action on a later frame (a coroutine of the loop, so Engine.Reset drops it).</summary>
    internal static class LaterFrame
    {
        public static void Run(Action action, int frames = 1) => Engine.StartRoutine(After(action, frames));
        static IEnumerator After(Action action, int frames)
        {
            for (var i = 0; i < frames; i++) yield return null;
            action();
        }
    }
}
