// Replacement for DOTween's core (DG.Tweening: DOTween, Tween, Tweener, the settings and control extensions): tweens
// advance on the engine's Updated hook by Time.deltaTime, so they run on game time; a tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    /// <summary>OutQuad is the default ease, as in DOTween.</summary>
    public enum Ease { Linear, OutQuad }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        public object id;
        public bool active { get; internal set; } = true;
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal TweenCallback onComplete;
        /// <summary>Reads the start value when the tween first runs and answers the setter of progress k (0 start, 1 end).</summary>
        internal Func<Action<float>> startup;
        Action<float> _apply;
        double _elapsed;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal void Advance(float dt)
        {
            _elapsed += dt;
            if (loops >= 0 && _elapsed >= duration * (double)loops) { Finish(); return; }
            var loop = duration > 0 ? (int)Math.Min(_elapsed / duration, int.MaxValue) : 0;
            Render(loop, duration > 0 ? (float)(_elapsed / duration - loop) : 1f);
        }

        /// <summary>Kill(complete): a completing kill goes to the end and fires OnComplete; endless loops cannot complete.</summary>
        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0) TweenManager.Safe(this, Finish);
            active = false;
        }

        void Finish()
        {
            Render(loops - 1, 1f);
            active = false;
            onComplete?.Invoke();
        }

        void Render(int loop, float t)
        {
            _apply ??= startup();
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            var k = Eased(t);
            if (loopType == LoopType.Incremental) k += loop;
            _apply(k);
        }

        float Eased(float t)
        {
            if (curve != null)
                return curve.keys.Length == 0 ? t : curve.Evaluate(t * curve.keys[curve.keys.Length - 1].time);
            return ease == Ease.Linear ? t : t * (2f - t);
        }
    }

    public class Tweener : Tween { }

    static class TweenManager
    {
        static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Updated += Update;
            Engine.Resetting += Tweens.Clear;
        }

        internal static Tweener Add(object target, float duration, Func<Action<float>> startup, Ease ease = Ease.OutQuad)
        {
            var t = new Tweener { target = target, duration = duration, startup = startup, ease = ease };
            Tweens.Add(t);
            return t;
        }

        static void Update()
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetGone) t.active = false;
                else Safe(t, () => t.Advance(Time.deltaTime));
            }
            Tweens.RemoveAll(t => !t.active);
        }

        /// <summary>Like DOTween's safe mode: an error in a setter or callback is logged and ends that tween only.</summary>
        internal static void Safe(Tween t, Action a)
        {
            try { a(); }
            catch (Exception e) { t.active = false; Debug.LogException(e); }
        }

        internal static int Kill(object targetOrId, bool complete)
        {
            if (targetOrId == null) return 0;
            var n = 0;
            foreach (var t in Tweens.ToArray())
                if (t.active && (targetOrId.Equals(t.id) || targetOrId.Equals(t.target))) { t.DoKill(complete); n++; }
            return n;
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Add(null, duration, () => { var s = getter(); return k => setter(s + (endValue - s) * k); });

        /// <summary>Kills the tweens whose id or target is the given object; answers how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) => TweenManager.Kill(targetOrId, complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Tweens play as soon as they are made and nothing pauses them, so Play only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween => t;
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
    }
}
