using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Recycling grid on the content of a ScrollRect. maxIndex is the number of items and the
    /// content is sized to hold them all, in lines of ConstraintCount cells (rows when Vertical,
    /// columns when Horizontal) of cell_x by cell_y (the first cell's size when 0). The children
    /// are the cells: cell i starts as item i, and while the view scrolls, item r is shown by cell
    /// r % cells, so cells leaving the view move to the items coming into it and
    /// onInitializeItem(cell, wrapIndex, realIndex) fills them; it also fills each shown cell once
    /// when it is first given, so the items first in view are asked for too. Cells past maxIndex
    /// are hidden.
    /// </summary>
    public class GridAndLoop : MonoBehaviour
    {
        public enum ArrangeType
        {
            Vertical,
            Horizontal
        }

        public ArrangeType arrangeType;
        public int maxIndex;
        public int cell_x;
        public int cell_y;
        public int ConstraintCount = 1;
        public UnityAction<GameObject, int, int> onInitializeItem;

        protected bool dirty = true;
        private readonly List<RectTransform> cells = new List<RectTransform>();
        private Dictionary<RectTransform, int> realIndexes = new Dictionary<RectTransform, int>();
        private readonly HashSet<RectTransform> filled = new HashSet<RectTransform>();
        private UnityAction<GameObject, int, int> filledBy;
        private (int, int, int, int, int, ArrangeType) layout;
        private Vector2 cellSize;
        private ScrollRect scroll;
        private readonly Vector3[] viewCorners = new Vector3[4];

        protected virtual void OnEnable()
        {
            dirty = true;
        }

        protected virtual void LateUpdate()
        {
            var current = (transform.childCount, maxIndex, cell_x, cell_y, ConstraintCount, arrangeType);
            if (dirty || !current.Equals(layout))
            {
                layout = current;
                Refresh();
            }
            Wrap();
        }

        /// <summary>
        /// The cells, in item order; by default every child.
        /// </summary>
        protected virtual void CollectCells(List<RectTransform> list)
        {
            foreach (Transform child in transform)
            {
                if (child is RectTransform cell)
                {
                    list.Add(cell);
                }
            }
        }

        /// <summary>
        /// Sizes the content for maxIndex items and puts every cell at the item it stands for; a
        /// new cell stands for the item of its place in the list.
        /// </summary>
        protected void Refresh()
        {
            dirty = false;
            cells.Clear();
            CollectCells(cells);
            var known = new Dictionary<RectTransform, int>();
            for (int i = 0; i < cells.Count; i++)
            {
                known[cells[i]] = realIndexes.TryGetValue(cells[i], out int index) ? index : i;
            }
            realIndexes = known;
            scroll = GetComponentInParent<ScrollRect>();
            cellSize = new Vector2(cell_x, cell_y);
            if (cells.Count > 0)
            {
                cellSize.x = cell_x > 0 ? cell_x : cells[0].rect.width;
                cellSize.y = cell_y > 0 ? cell_y : cells[0].rect.height;
            }
            RectTransform content = (RectTransform)transform;
            float lines = Mathf.CeilToInt(Mathf.Max(maxIndex, 0) / (float)Mathf.Max(1, ConstraintCount));
            content.sizeDelta = arrangeType == ArrangeType.Vertical
                ? new Vector2(content.sizeDelta.x, lines * cellSize.y)
                : new Vector2(lines * cellSize.x, content.sizeDelta.y);
            foreach (RectTransform cell in cells)
            {
                Place(cell, realIndexes[cell]);
            }
        }

        private void Wrap()
        {
            int count = cells.Count;
            if (count == 0)
            {
                return;
            }
            int perLine = Mathf.Max(1, ConstraintCount);
            int first = 0;
            if (scroll != null)
            {
                RectTransform view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
                view.GetWorldCorners(viewCorners);
                Vector3 topLeft = transform.InverseTransformPoint(viewCorners[1]);
                Rect area = ((RectTransform)transform).rect;
                float offset = arrangeType == ArrangeType.Vertical ? area.yMax - topLeft.y : topLeft.x - area.xMin;
                float line = arrangeType == ArrangeType.Vertical ? cellSize.y : cellSize.x;
                first = line > 0 ? Mathf.FloorToInt(offset / line) * perLine : 0;
            }
            first = Mathf.Clamp(first, 0, Mathf.Max(0, maxIndex - count));
            if (!Equals(filledBy, onInitializeItem))
            {
                filledBy = onInitializeItem;
                filled.Clear();
            }
            for (int realIndex = first; realIndex < first + count; realIndex++)
            {
                RectTransform cell = cells[realIndex % count];
                if (cell == null)
                {
                    continue;
                }
                if (cell.gameObject.activeSelf != realIndex < maxIndex)
                {
                    cell.gameObject.SetActive(realIndex < maxIndex);
                }
                if (realIndexes[cell] != realIndex || (onInitializeItem != null && realIndex < maxIndex && !filled.Contains(cell)))
                {
                    realIndexes[cell] = realIndex;
                    Place(cell, realIndex);
                    filled.Add(cell);
                    onInitializeItem?.Invoke(cell.gameObject, realIndex % count, realIndex);
                }
            }
        }

        private void Place(RectTransform cell, int realIndex)
        {
            int perLine = Mathf.Max(1, ConstraintCount);
            bool vertical = arrangeType == ArrangeType.Vertical;
            int column = vertical ? realIndex % perLine : realIndex / perLine;
            int row = vertical ? realIndex / perLine : realIndex % perLine;
            Rect area = ((RectTransform)transform).rect;
            cell.localPosition = new Vector3(area.xMin + (column + 0.5f) * cellSize.x, area.yMax - (row + 0.5f) * cellSize.y, 0f);
        }
    }
}
