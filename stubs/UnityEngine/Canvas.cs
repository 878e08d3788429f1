// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter and
// RectTransformUtility. Nothing is drawn: a root Canvas in ScreenSpaceOverlay sizes its
// RectTransform to the Screen (scale factor 1), so that world space is screen pixels; canvases
// keep their sorting, groups their alpha and raycast flags, renderers their cull state.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RenderMode also has ScreenSpaceCamera and WorldSpace; only the overlay mode exists
    /// in this stub.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private static readonly List<Canvas> s_Enabled = new List<Canvas>();

        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private bool m_PixelPerfect;
        [SerializeField] private Camera m_Camera;

        public RenderMode renderMode
        {
            get => isRootCanvas ? m_RenderMode : rootCanvas.renderMode;
            set
            {
                m_RenderMode = value;
                FitToScreen();
            }
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public bool overrideSorting
        {
            get => m_OverrideSorting;
            set => m_OverrideSorting = value;
        }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = value;
        }

        public bool pixelPerfect
        {
            get => m_PixelPerfect;
            set => m_PixelPerfect = value;
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        /// <summary>
        /// Fixed at 1 and read-only here; in Unity, scaleFactor can be set, and a CanvasScaler sets
        /// it.
        /// </summary>
        public float scaleFactor => 1f;

        public bool isRootCanvas => ParentCanvas == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = ParentCanvas; p != null; p = p.ParentCanvas)
                {
                    c = p;
                }
                return c;
            }
        }

        /// <summary>The sorting order the canvas is drawn with: its own if root or overriding, else its parent's.</summary>
        internal int DrawOrder => isRootCanvas || m_OverrideSorting ? m_SortingOrder : ParentCanvas.DrawOrder;

        private Canvas ParentCanvas => transform.parent != null ? Nearest(transform.parent) : null;

        /// <summary>The nearest active and enabled canvas at or above the transform.</summary>
        internal static Canvas Nearest(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    return c;
                }
            }
            return null;
        }

        private void OnEnable()
        {
            s_Enabled.Add(this);
            FitToScreen();
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        internal static void FitScreenCanvases()
        {
            foreach (Canvas c in s_Enabled.ToArray())
            {
                c.FitToScreen();
            }
        }

        private void FitToScreen()
        {
            if (!isActiveAndEnabled || !isRootCanvas || m_RenderMode != RenderMode.ScreenSpaceOverlay || !(transform is RectTransform rt))
            {
                return;
            }
            var size = new Vector2(Screen.width, Screen.height);
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = size / 2f;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
        }

        static Canvas()
        {
            EngineLoop.FrameStarting += FitScreenCanvases;
        }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => m_BlocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        /// <summary>
        /// Always false in this stub; Unity reports true when a change means the renderer's
        /// geometry must be rebuilt.
        /// </summary>
        public bool hasMoved => false;

        public bool cull { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the ray through a screen point meets the rect's plane, in the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = screenPoint, direction = Vector3.forward;
            if (cam != null)
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                direction = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f)) - origin;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / facing;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }
}
