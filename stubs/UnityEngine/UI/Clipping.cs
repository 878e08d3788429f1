// Stand-in for UnityEngine.UI clipping: IClippable, IClipper, ClipperRegistry (which asks every
// registered clipper to clip once a frame, before the frame would be drawn), RectMask2D (culls
// the graphics below it that fall outside its rect, and lets raycasts through only inside it).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IClippable
    {
        GameObject gameObject { get; }

        void RecalculateClipping();

        void Cull(Rect clipRect, bool validRect);

        void SetClipRect(Rect value, bool validRect);
    }

    public interface IClipper
    {
        void PerformClipping();
    }

    public static class ClipperRegistry
    {
        private static readonly List<IClipper> s_Clippers = new List<IClipper>();

        static ClipperRegistry()
        {
            // Clipping runs on the stub's LateUpdating hook. In Unity it runs from the canvas
            // update just before canvases render.
            EngineLoop.LateUpdating += Cull;
        }

        public static void Register(IClipper c)
        {
            if (c != null && !s_Clippers.Contains(c))
            {
                s_Clippers.Add(c);
            }
        }

        public static void Unregister(IClipper c)
        {
            s_Clippers.Remove(c);
        }

        private static void Cull()
        {
            foreach (IClipper c in s_Clippers.ToArray())
            {
                try
                {
                    c.PerformClipping();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        private readonly HashSet<IClippable> m_ClipTargets = new HashSet<IClippable>();

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The rect in the space of the root canvas.</summary>
        public Rect canvasRect => RootCanvasRect(rectTransform);

        internal static Rect RootCanvasRect(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Canvas c = Canvas.Nearest(rt);
            Matrix4x4? toRoot = c != null ? c.rootCanvas.transform.worldToLocalMatrix : null;
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector2 p = toRoot.HasValue ? toRoot.Value.MultiplyPoint3x4(corner) : corner;
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ClipperRegistry.Register(this);
            NotifyChildren();
        }

        protected override void OnDisable()
        {
            ClipperRegistry.Unregister(this);
            NotifyChildren();
            base.OnDisable();
        }

        private void NotifyChildren()
        {
            foreach (IClippable c in GetComponentsInChildren<IClippable>())
            {
                if (c.gameObject != gameObject)
                {
                    c.RecalculateClipping();
                }
            }
        }

        public void AddClippable(IClippable clippable)
        {
            m_ClipTargets.Add(clippable);
        }

        public void RemoveClippable(IClippable clippable)
        {
            clippable.SetClipRect(new Rect(), false);
            m_ClipTargets.Remove(clippable);
        }

        /// <summary>Clips the targets to this rect within the enabled RectMask2Ds above it.</summary>
        public virtual void PerformClipping()
        {
            Rect clip = canvasRect;
            foreach (RectMask2D m in GetComponentsInParent<RectMask2D>())
            {
                if (m != this && m.isActiveAndEnabled)
                {
                    Rect r = m.canvasRect;
                    clip = Rect.MinMaxRect(Mathf.Max(clip.xMin, r.xMin), Mathf.Max(clip.yMin, r.yMin), Mathf.Min(clip.xMax, r.xMax), Mathf.Min(clip.yMax, r.yMax));
                }
            }
            bool valid = clip.width > 0f && clip.height > 0f;
            foreach (IClippable target in new List<IClippable>(m_ClipTargets))
            {
                target.SetClipRect(clip, valid);
                target.Cull(clip, valid);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }
}
