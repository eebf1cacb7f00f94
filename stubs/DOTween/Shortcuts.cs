// Replacement for DOTween's shortcuts (ShortcutExtensions on Transform, DOTweenModuleUI on Image, Slider, RectTransform):
// each moves its target's value from where it is when the tween starts; shakes and punches are a decaying oscillation
// that ends at the start value.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Move(target, duration, () => target.localScale, v => target.localScale = v, endValue);

        /// <summary>Fast turns each Euler axis the short way; FastBeyond360 turns by the full difference (e.g. 360).</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            TweenManager.Add(target, duration, () =>
            {
                var s = target.eulerAngles;
                // Any mode other than FastBeyond360 is handled as Fast here; in DOTween,
                // WorldAxisAdd and LocalAxisAdd add the rotation to the current one instead.
                var c = mode == RotateMode.FastBeyond360 ? endValue - s
                    : new Vector3(Mathf.DeltaAngle(s.x, endValue.x), Mathf.DeltaAngle(s.y, endValue.y), Mathf.DeltaAngle(s.z, endValue.z));
                return k => target.rotation = Quaternion.Euler(s + c * k);
            });

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Wobble(target, duration, () => target.localScale, v => target.localScale = v, punch, vibrato, elasticity, true, false);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Wobble(target, duration, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, vibrato, elasticity, true, false);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            target.DOShakePosition(duration, Vector3.one * strength, vibrato, randomness, snapping, fadeOut);
        /// <summary>
        /// Shakes here swing back and forth along the strength vector only, while DOTween's shakes
        /// move in random directions on each vibration.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            Wobble(target, duration, () => target.localPosition, v => target.localPosition = v, strength, vibrato, 1f, fadeOut, snapping);

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            target.DOShakeRotation(duration, Vector3.one * strength, vibrato, randomness, fadeOut);
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Wobble(target, duration, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), strength, vibrato, 1f, fadeOut, false);

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            target.DOShakeScale(duration, Vector3.one * strength, vibrato, randomness, fadeOut);
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Wobble(target, duration, () => target.localScale, v => target.localScale = v, strength, vibrato, 1f, fadeOut, false);

        internal static Tweener Move(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) =>
            TweenManager.Add(target, duration, () => { var s = get(); var c = end - s; return k => set(s + c * k); });

        /// <summary>start + strength * sin(2π·n·t), n = vibrato × duration whole waves (at least one), fading to nothing when
        /// fadeOut; a punch's backswing is scaled by elasticity. It starts and ends at the start value. Randomness is not used.</summary>
        internal static Tweener Wobble(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 strength,
            int vibrato, float elasticity, bool fadeOut, bool snapping)
        {
            var waves = Math.Max(1, Mathf.RoundToInt(vibrato * duration));
            return TweenManager.Add(target, duration, () =>
            {
                var s = get();
                return k =>
                {
                    var w = k <= 0f || k >= 1f ? 0f : Mathf.Sin(k * waves * 2f * Mathf.PI) * (fadeOut ? 1f - k : 1f);
                    if (w < 0f) w *= elasticity;
                    var v = s + strength * w;
                    set(snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v);
                };
            }, Ease.Linear);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            TweenManager.Add(target, duration, () =>
            {
                var s = target.color;
                return k => target.color = new Color(s.r + (endValue.r - s.r) * k, s.g + (endValue.g - s.g) * k,
                    s.b + (endValue.b - s.b) * k, s.a + (endValue.a - s.a) * k);
            });

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            TweenManager.Add(target, duration, () =>
            {
                var s = target.color.a;
                return k => { var c = target.color; c.a = s + (endValue - s) * k; target.color = c; };
            });

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Add(target, duration, () =>
            {
                var s = target.value;
                return k => { var v = s + (endValue - s) * k; target.value = snapping ? Mathf.Round(v) : v; };
            });

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            ShortcutExtensions.Wobble(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, punch, vibrato, elasticity, true, snapping);
    }
}
