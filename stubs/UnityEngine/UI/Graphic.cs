// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and GraphicRaycaster. A graphic keeps its
// colour, material and raycast flag and draws nothing; the raycaster of a canvas hits the active
// graphics under the pointer by their rects, asking the raycast filters (RectMask2D,
// CanvasGroup ...) up the hierarchy as the engine does.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default"));

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set
            {
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Color color
        {
            get => m_Color;
            set
            {
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>Nothing is drawn: marking the mesh or material dirty has nothing to rebuild.</summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        /// <summary>Whether the raycast filters from here up (to a canvas that overrides sorting) let the point through.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            bool parentGroupsIgnored = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool last = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    last |= c is Canvas nested && nested.overrideSorting;
                    if (!(c is ICanvasRaycastFilter filter) || (c is Behaviour b && !b.isActiveAndEnabled))
                    {
                        continue;
                    }
                    if (c is CanvasGroup group)
                    {
                        if (parentGroupsIgnored)
                        {
                            continue;
                        }
                        parentGroupsIgnored = group.ignoreParentGroups;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                }
                if (last)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>Sets the size of the rect to the size of the graphic's content, in pixels.</summary>
        protected void SetSize(float width, float height)
        {
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(width, height);
        }
    }

    public abstract class MaskableGraphic : Graphic, IClippable
    {
        private RectMask2D m_ParentMask;

        protected override void OnEnable()
        {
            base.OnEnable();
            RecalculateClipping();
        }

        protected override void OnDisable()
        {
            m_ParentMask?.RemoveClippable(this);
            m_ParentMask = null;
            base.OnDisable();
        }

        /// <summary>Registers with the nearest enabled RectMask2D above, which then clips this graphic.</summary>
        public virtual void RecalculateClipping()
        {
            RectMask2D mask = null;
            if (isActiveAndEnabled)
            {
                foreach (RectMask2D m in GetComponentsInParent<RectMask2D>())
                {
                    if (m.isActiveAndEnabled && m.gameObject != gameObject)
                    {
                        mask = m;
                        break;
                    }
                }
            }
            if (mask == m_ParentMask)
            {
                return;
            }
            m_ParentMask?.RemoveClippable(this);
            m_ParentMask = mask;
            mask?.AddClippable(this);
            canvasRenderer.cull = false;
        }

        public virtual void Cull(Rect clipRect, bool validRect)
        {
            canvasRenderer.cull = !validRect || !clipRect.Overlaps(RectMask2D.RootCanvasRect(rectTransform));
        }

        /// <summary>Clipping is drawing: there is nothing to clip.</summary>
        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                // A world-space canvas with no worldCamera gives null here, while Unity's
                // GraphicRaycaster falls back to Camera.main.
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            }
        }

        /// <summary>Adds the graphics of this canvas (not of nested canvases) that are under the pointer.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null || !c.isActiveAndEnabled)
            {
                return;
            }
            Collect(transform, c, eventData.position, eventCamera, resultAppendList);
        }

        private void Collect(Transform t, Canvas c, Vector2 sp, Camera cam, List<RaycastResult> results)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            if (t != transform && t.GetComponent<Canvas>() is Canvas nested && nested.isActiveAndEnabled)
            {
                return;
            }
            Graphic g = t.GetComponent<Graphic>();
            if (g != null && g.isActiveAndEnabled)
            {
                if (g.raycastTarget && !g.canvasRenderer.cull &&
                    RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam) && g.Raycast(sp, cam))
                {
                    // Hits are appended in hierarchy order, parents before children, and only
                    // gameObject, module and sortingOrder are set; Unity's GraphicRaycaster sorts
                    // the hits by depth so the front-most graphic comes first, and also fills in
                    // depth, distance, index and screenPosition.
                    results.Add(new RaycastResult
                    {
                        gameObject = g.gameObject,
                        module = this,
                        sortingOrder = c.DrawOrder
                    });
                }
            }
            foreach (Transform child in t)
            {
                Collect(child, c, sp, cam, results);
            }
        }
    }
}
