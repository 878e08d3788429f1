/*
 * Clips a set of registered UI clippables to a rectangle and also acts as a raycast filter. While
 * enabled it is registered with ClipperRegistry, which calls PerformClipping, and clippables join
 * and leave through AddClippable and RemoveClippable. A change to the targets, the parent or the
 * canvas sets a dirty flag. The next PerformClipping then rebuilds the list of enclosing masks
 * with ClippingS before asking it for the combined rect. That rect is pushed to the targets only
 * when it differs from the cached one or a target change forced it, and culling then runs per
 * target.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace BELREDOR.Misc
{
    public class Lmask2dImage : UnityEngine.EventSystems.UIBehaviour, UnityEngine.UI.IClipper, ICanvasRaycastFilter
    {
        [System.NonSerialized]
        private RectTransform m_RectTransform;

        /// <summary>
        /// Set whenever the chain of masks above this object may have changed; PerformClipping
        /// rebuilds m_Clippers from it and clears it.
        /// </summary>
        [SerializeField]
        private bool m_ShouldRecalculateClipRects;

        /// <summary>
        /// Rect and validity last pushed to the targets; PerformClipping compares the new rect
        /// against it and culls with it.
        /// </summary>
        [System.NonSerialized]
        private Rect m_LastClipRectCanvasSpace;
        [System.NonSerialized]
        private bool m_LastValidClipRect;

        /// <summary>
        /// Set by AddClippable and RemoveClippable so the next PerformClipping pushes the rect even
        /// when it has not changed.
        /// </summary>
        [System.NonSerialized]
        private bool m_ForceClip;

        [SerializeField]
        private HashSet<UnityEngine.UI.IClippable> m_ClipTargets = new HashSet<UnityEngine.UI.IClippable>();

        /// <summary>
        /// Enclosing masks found by ClippingS.GetRectMasksForClip; filled by PerformClipping and
        /// emptied on disable.
        /// </summary>
        [System.NonSerialized]
        private List<Lmask2dImage> m_Clippers = new List<Lmask2dImage>();
        public Component targetCom;
        protected Lmask2dImage()
        { }

        public Rect canvasRect
        {
            // Searches upward for active canvases and takes the last one found, which for a parent
            // search is the outermost; with no canvas the result is an empty Rect.
            get
            {
                Canvas canvas = null;
                List<Canvas> tmpCanvasList = new List<Canvas>();
                gameObject.GetComponentsInParent(false, tmpCanvasList);
                if (tmpCanvasList.Count > 0)
                {
                    canvas = tmpCanvasList[tmpCanvasList.Count - 1];
                }
                return GetCanvasRect(rectTransform, canvas);
            }
        }
        private readonly Vector3[] m_WorldCorners = new Vector3[4];
        private readonly Vector3[] m_CanvasCorners = new Vector3[4];

        /// <summary>
        /// Maps the transform's world corners into the canvas's local space and spans a Rect from
        /// corner 0 to corner 2 (bottom-left to top-right), so corners at (-50,-20) and (50,20)
        /// give Rect(-50,-20,100,40). Reuses the two member arrays instead of allocating new ones
        /// per call.
        /// </summary>
        public Rect GetCanvasRect(RectTransform t, Canvas c)
        {
            if (c == null)
                return new Rect();

            t.GetWorldCorners(m_WorldCorners);
            var canvasTransform = c.GetComponent<Transform>();
            for (var i = 0; i < 4; ++i)
            {
                m_CanvasCorners[i] = canvasTransform.InverseTransformPoint(m_WorldCorners[i]);
            }

            return new Rect(
                m_CanvasCorners[0].x,
                 m_CanvasCorners[0].y,
                 m_CanvasCorners[2].x - m_CanvasCorners[0].x,
                  m_CanvasCorners[2].y - m_CanvasCorners[0].y);
        }
        public RectTransform rectTransform
        {
            get
            {
                return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>());
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ShouldRecalculateClipRects = true;
            UnityEngine.UI.ClipperRegistry.Register(this);

            ClippingS.Notify2DMaskStateChanged(targetCom);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Targets and masks are dropped on disable, so clippables have to add themselves again
            // after re-enabling.
            m_ClipTargets.Clear();
            m_Clippers.Clear();
            UnityEngine.UI.ClipperRegistry.Unregister(this);

            ClippingS.Notify2DMaskStateChanged(targetCom);
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // A disabled clipper lets every point through, so it never blocks raycasts.
            if (!isActiveAndEnabled)
                return true;

            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        public virtual void PerformClipping()
        {
            if (m_ShouldRecalculateClipRects)
            {
                ClippingS.GetRectMasksForClip(this, m_Clippers);
                m_ShouldRecalculateClipRects = false;
            }

            bool validRect = true;
            Rect clipRect = ClippingS.FindCullAndClipWorldRect(m_Clippers, out validRect);
            // A changed rect both triggers the push below and makes every target be culled again
            // in the second loop.
            bool clipRectChanged = clipRect != m_LastClipRectCanvasSpace;
            if (clipRectChanged || m_ForceClip)
            {
                foreach (UnityEngine.UI.IClippable clipTarget in m_ClipTargets)
                {
                    clipTarget.SetClipRect(clipRect, validRect);
                }

                m_LastClipRectCanvasSpace = clipRect;
                m_LastValidClipRect = validRect;
            }

            // A target that is not a MaskableGraphic is culled on every call; a MaskableGraphic is
            // skipped only when its renderer has not moved and the rect is unchanged.
            foreach (UnityEngine.UI.IClippable clipTarget in m_ClipTargets)
            {
                UnityEngine.UI.MaskableGraphic graph = clipTarget as UnityEngine.UI.MaskableGraphic;
                if (graph && !graph.canvasRenderer.hasMoved && !clipRectChanged)
                    continue;
                clipTarget.Cull(m_LastClipRectCanvasSpace, m_LastValidClipRect);
            }
        }

        /// <summary>
        /// Asks each IClippable below the given component, except those on its own GameObject, to
        /// recalculate its clipping; the temporary list is taken from ListPool and returned to it.
        /// </summary>
        public static void Notify2DMaskStateChanged(Component mask)
        {
            List<Component> components = ListPool<Component>.Get();
            mask.GetComponentsInChildren(components);
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] == null || components[i].gameObject == mask.gameObject)
                    continue;
                UnityEngine.UI.IClippable toClip = components[i] as UnityEngine.UI.IClippable;
                if (toClip != null)
                {
                    toClip.RecalculateClipping();
                }
            }
            ListPool<Component>.Release(components);
        }

        public void AddClippable(UnityEngine.UI.IClippable clippable)
        {
            if (clippable == null)
            {
                return;
            }

            // Adding a target marks the mask chain dirty and forces the next PerformClipping to
            // send it the current rect.
            m_ShouldRecalculateClipRects = true;
            if (!m_ClipTargets.Contains(clippable))
            {
                m_ClipTargets.Add(clippable);
            }
            m_ForceClip = true;
        }

        public void RemoveClippable(UnityEngine.UI.IClippable clippable)
        {
            if (clippable == null)
            {
                return;
            }

            m_ShouldRecalculateClipRects = true;
            // The removed target gets an empty, invalid clip rect so it is not left clipped by
            // this object.
            clippable.SetClipRect(new Rect(), false);
            m_ClipTargets.Remove(clippable);
            m_ForceClip = true;
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            // A new parent can change which masks enclose this one.
            m_ShouldRecalculateClipRects = true;
        }

        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            m_ShouldRecalculateClipRects = true;
        }

    }
}
