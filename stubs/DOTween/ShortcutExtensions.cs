// Stand-in for DOTween's entry points: DOTween.To and the DO* shortcuts on Transform,
// RectTransform, Graphic, CanvasGroup and ScrollRect, plus DOKill.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            ShortcutExtensions.RunFloat(new TweenerCore<float, float, FloatOptions>(), null, () => getter(), v => setter(v), endValue, duration);
    }

    public static class ShortcutExtensions
    {
        /// <summary>Interpolates a value held as a Vector4 (a float in x, a Vector2/3 or a Color).</summary>
        internal static T Run<T>(T t, object target, Func<Vector4> get, Action<Vector4> set, Vector4 end, float duration) where T : Tween
        {
            t.m_Target = target;
            t.m_Duration = duration;
            t.m_Startup = relative =>
            {
                Vector4 start = get(), change = relative ? end : end - start;
                return e => set(start + change * e);
            };
            return t;
        }

        internal static T RunFloat<T>(T t, object target, Func<float> get, Action<float> set, float end, float duration) where T : Tween =>
            Run(t, target, () => new Vector4(get(), 0f, 0f, 0f), v => set(v.x), new Vector4(end, 0f, 0f, 0f), duration);

        private static Tweener Run(object target, Func<Vector4> get, Action<Vector4> set, Vector4 end, float duration) =>
            Run(new ShortcutTweener(), target, get, set, end, duration);

        private static Tweener RunFloat(object target, Func<float> get, Action<float> set, float end, float duration) =>
            RunFloat(new ShortcutTweener(), target, get, set, end, duration);

        private static Tweener Axis(object target, Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration) =>
            RunFloat(target, () => get()[axis], x =>
            {
                Vector3 p = get();
                p[axis] = x;
                set(p);
            }, end, duration);

        /// <summary>
        /// DOTween's move and anchor shortcuts take an optional snapping flag that rounds to whole
        /// values; these stubs take none and never round.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Run(target, () => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.position, p => target.position = p, 0, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.position, p => target.position = p, 1, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Run(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localPosition, p => target.localPosition = p, 1, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Run(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localScale, p => target.localScale = p, 1, endValue, duration);

        /// <summary>Turns by Euler angles: the shortest way, or by the given angles when relative.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DORotate also takes a RotateMode (Fast by default, or FastBeyond360,
            // WorldAxisAdd, LocalAxisAdd); this stub has no such parameter.
            var t = new ShortcutTweener { m_Target = target, m_Duration = duration };
            t.m_Startup = relative =>
            {
                Vector3 start = target.rotation.eulerAngles, change = endValue;
                if (!relative)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        change[i] = Mathf.Repeat(endValue[i] - start[i] + 180f, 360f) - 180f;
                    }
                }
                return e => target.rotation = Quaternion.Euler(start + change * e);
            };
            return t;
        }

        /// <summary>Shakes the local position in the XY plane, vibrato times a second, and ends where it began.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            var t = new ShortcutTweener { m_Target = target, m_Duration = duration, m_Ease = Ease.Linear };
            t.m_Startup = _ =>
            {
                Vector3 start = target.localPosition;
                int n = Mathf.Max(2, (int)(vibrato * duration));
                var offsets = new Vector3[n + 1];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    float r = strength * (fadeOut ? 1f - (float)i / n : 1f);
                    offsets[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * r;
                    angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                }
                return e =>
                {
                    float k = e * n;
                    int i = Mathf.Min((int)k, n - 1);
                    Vector3 p = start + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], k - i);
                    target.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z) : p;
                };
            };
            return t;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            Run(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Axis(target, () => target.anchoredPosition, p => target.anchoredPosition = p, 0, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Axis(target, () => target.anchoredPosition, p => target.anchoredPosition = p, 1, endValue, duration);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            Run(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Run(target, () => target.color, v => target.color = v, endValue, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            RunFloat(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            RunFloat(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping) =>
            RunFloat(target, () => target.horizontalNormalizedPosition,
                x => target.horizontalNormalizedPosition = snapping ? Mathf.Round(x) : x, endValue, duration);

        /// <summary>Kills the tweens on the target without completing them; returns how many.</summary>
        public static int DOKill(this Component target) => Tween.KillTarget(target);
    }
}
