// Stand-in for UnityEngine.UI.ScrollRect. A drag moves the content with the pointer (clamped, or
// rubber-banded when elastic); after a drag the content keeps its velocity and slows down
// (inertia) or springs back inside the viewport. The normalized positions are worked out from
// the content's bounds in the viewport; onValueChanged is raised in LateUpdate when the content or
// the viewport moved.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub takes no scroll-wheel events and has no scrollbars.
    /// Only drags, inertia, the elastic pull-back and the normalized-position setters move the
    /// content.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private Bounds m_ViewBounds;
        private Bounds m_ContentBounds;
        private Vector2 m_PrevPosition;
        private Bounds m_PrevViewBounds;
        private Bounds m_PrevContentBounds;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        /// <summary>0 when the content's low edge is at the viewport's, 1 when its high edge is.</summary>
        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            if (hidden <= 0.0001f)
            {
                return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1f : 0f;
            }
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float shift = m_ViewBounds.min[axis] - value * hidden - m_ContentBounds.min[axis];
            if (Mathf.Abs(shift) > 0.01f)
            {
                Vector3 local = m_Content.localPosition;
                local[axis] += shift;
                m_Content.localPosition = local;
                Vector2 v = m_Velocity;
                v[axis] = 0f;
                m_Velocity = v;
                UpdateBounds();
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Velocity = Vector2.zero;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }
            UpdateBounds();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }

        /// <summary>Moves the content by the pointer's travel since the drag began.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor))
            {
                return;
            }
            UpdateBounds();
            Vector2 position = m_ContentStartPosition + cursor - m_PointerStartLocalCursor;
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    if (offset[axis] != 0f)
                    {
                        position[axis] -= RubberDelta(offset[axis], m_ViewBounds.size[axis]);
                    }
                }
            }
            SetContentAnchoredPosition(position);
        }

        /// <summary>How far an elastic content is pulled out for a pointer that went past the edge by overStretching.</summary>
        private static float RubberDelta(float overStretching, float viewSize) =>
            (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal)
            {
                position.x = m_Content.anchoredPosition.x;
            }
            if (!m_Vertical)
            {
                position.y = m_Content.anchoredPosition.y;
            }
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        // Unity springs back with SmoothDamp, using elasticity as the smooth time,
                        // and keeps the resulting speed. This stub instead covers a fixed share of
                        // the offset each frame and zeroes the velocity. With elasticity 0.1 and
                        // dt 0.02 the step is 0.2, so an offset of 50 moves 10 this frame. An
                        // offset of 0.5 or less, or an elasticity of 0, snaps all the way.
                        float step = m_Elasticity > 0f && Mathf.Abs(offset[axis]) > 0.5f ? Mathf.Min(1f, dt / m_Elasticity) : 1f;
                        position[axis] += offset[axis] * step;
                        m_Velocity[axis] = 0f;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f)
                        {
                            m_Velocity[axis] = 0f;
                        }
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else
                    {
                        m_Velocity[axis] = 0f;
                    }
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    position += CalculateOffset(position - m_Content.anchoredPosition);
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && dt > 0f)
            {
                Vector2 moved = (m_Content.anchoredPosition - m_PrevPosition) / dt;
                m_Velocity = Vector2.Lerp(m_Velocity, moved, dt * 10f);
            }
            if (m_Content.anchoredPosition != m_PrevPosition || !Same(m_ViewBounds, m_PrevViewBounds) || !Same(m_ContentBounds, m_PrevContentBounds))
            {
                m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevViewBounds = m_ViewBounds;
                m_PrevContentBounds = m_ContentBounds;
            }
        }

        private static bool Same(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        /// <summary>The viewport's rect and the content's bounds in the viewport's space, the content grown to the viewport's size.</summary>
        protected void UpdateBounds()
        {
            Rect view = viewRect.rect;
            m_ViewBounds = new Bounds(view.center, view.size);
            if (m_Content == null)
            {
                m_ContentBounds = new Bounds();
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Matrix4x4 toView = viewRect.worldToLocalMatrix;
            var bounds = new Bounds(toView.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++)
            {
                bounds.Encapsulate(toView.MultiplyPoint3x4(corners[i]));
            }
            Vector3 size = bounds.size, center = bounds.center;
            Vector2 pivot = m_Content.pivot;
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = m_ViewBounds.size[axis] - size[axis];
                if (excess > 0f)
                {
                    center[axis] -= excess * (pivot[axis] - 0.5f);
                    size[axis] = m_ViewBounds.size[axis];
                }
            }
            m_ContentBounds = new Bounds(center, size);
        }

        /// <summary>The move that brings the content, shifted by delta, back to cover the viewport.</summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
            {
                return offset;
            }
            Vector2 min = (Vector2)m_ContentBounds.min + delta, max = (Vector2)m_ContentBounds.max + delta;
            Vector2 viewMin = m_ViewBounds.min, viewMax = m_ViewBounds.max;
            if (m_Horizontal)
            {
                if (min.x > viewMin.x)
                {
                    offset.x = viewMin.x - min.x;
                }
                else if (max.x < viewMax.x)
                {
                    offset.x = viewMax.x - max.x;
                }
            }
            if (m_Vertical)
            {
                if (max.y < viewMax.y)
                {
                    offset.y = viewMax.y - max.y;
                }
                else if (min.y > viewMin.y)
                {
                    offset.y = viewMin.y - min.y;
                }
            }
            return offset;
        }
    }
}
