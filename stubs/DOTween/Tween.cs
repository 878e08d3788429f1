// Stand-in for DOTween's tween types (Tween, Tweener, TweenerCore) and the chained settings
// (SetLoops, SetEase, SetRelative, SetUpdate, OnComplete). Tweens run on EngineLoop.Updating.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>OutQuad is the default, as in DOTween.</summary>
    public enum Ease
    {
        /// <summary>
        /// DOTween has many more eases, such as InQuad and OutBack; this stub has only these two,
        /// and the update step eases anything not Linear as OutQuad.
        /// </summary>
        Linear,
        OutQuad
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        private static readonly List<Tween> s_Active = new List<Tween>();

        public TweenCallback onComplete;

        internal object m_Target;
        internal float m_Duration;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_Relative;
        internal bool m_Unscaled;
        private readonly int m_CreatedFrame = EngineLoop.CurrentFrame;
        private float m_Elapsed;
        private bool m_Active = true;
        /// <summary>Reads the start value when the tween starts and returns the setter of an eased fraction.</summary>
        internal Func<bool, Action<float>> m_Startup;
        private Action<float> m_Apply;

        static Tween()
        {
            EngineLoop.Updating += UpdateAll;
            EngineLoop.ResetRequested += () => s_Active.Clear();
        }

        internal Tween()
        {
            s_Active.Add(this);
        }

        /// <summary>
        /// DOTween's Kill takes an optional complete flag that first jumps to the end and fires
        /// OnComplete; this stub only stops the tween where it is.
        /// </summary>
        public void Kill()
        {
            m_Active = false;
        }

        internal static int KillTarget(object target)
        {
            int n = 0;
            foreach (Tween t in s_Active)
            {
                if (t.m_Active && ReferenceEquals(t.m_Target, target))
                {
                    t.m_Active = false;
                    n++;
                }
            }
            return n;
        }

        private static void UpdateAll()
        {
            foreach (Tween t in s_Active.ToArray())
            {
                if (t.m_Active)
                {
                    t.Update();
                }
            }
            s_Active.RemoveAll(t => !t.m_Active);
        }

        private void Update()
        {
            if (m_Target is UnityEngine.Object o && !UnityEngine.Object.IsAlive(o))
            {
                m_Active = false;
                return;
            }
            if (Time.frameCount != m_CreatedFrame)
            {
                m_Elapsed += m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            int loops = m_Loops == 0 ? 1 : m_Loops;
            bool finished;
            float x;
            if (m_Duration <= 0f)
            {
                finished = true;
                x = 1f;
            }
            else
            {
                double done = Math.Floor(m_Elapsed / m_Duration);
                finished = loops > 0 && done >= loops;
                double loop = finished ? loops - 1 : done;
                x = finished ? 1f : (float)(m_Elapsed / m_Duration - done);
                if (m_LoopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    x = 1f - x;
                }
            }
            try
            {
                m_Apply ??= m_Startup(m_Relative);
                m_Apply(m_Ease == Ease.Linear ? x : x * (2f - x));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                m_Active = false;
                return;
            }
            if (finished)
            {
                m_Active = false;
                try
                {
                    onComplete?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    internal sealed class ShortcutTweener : Tweener
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.m_Loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_Loops = loops;
            t.m_LoopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.m_Relative = true;
            return t;
        }

        /// <summary>True: the tween runs on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.m_Unscaled = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TweenerCore()
        {
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}
