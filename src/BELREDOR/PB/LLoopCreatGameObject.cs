using System.Collections.Generic;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// Recycling grid of asset cells made from itemPrefab, one per RunCategoryAssetModel. Each cell
    /// holds a reactive model: its changes redraw the cell through the entry's ShowUI, and the
    /// entry's EeventTriggter wires the cell's gestures once. When a scrolled cell comes to stand
    /// for another item, OnInitializeItem is asked to put that item's model into it.
    /// </summary>
    public class LLoopCreatGameObject : GridAndLoop
    {
        [SerializeField]
        private GameObject itemPrefab;

        public List<RunCategoryAssetModel> RunModelList = new List<RunCategoryAssetModel>();
        public Dictionary<RectTransform, UniRxCategoryAssetModel> UniRxCategoryAssetModeldDictionary = new Dictionary<RectTransform, UniRxCategoryAssetModel>();
        private readonly List<RectTransform> items = new List<RectTransform>();

        public UnityAction<GameObject, int, int> OnInitializeItem
        {
            get
            {
                return onInitializeItem;
            }
            set
            {
                onInitializeItem = value;
            }
        }

        /// <summary>
        /// Replaces the cells by one for each entry waiting in RunModelList, empties that list and
        /// scrolls back to the first item.
        /// </summary>
        public void ResetChildPosition()
        {
            RemoveItems();
            foreach (RunCategoryAssetModel model in RunModelList)
            {
                items.Add(CreatItem(model));
            }
            RunModelList.Clear();
            Refresh();
            ScrollRect scroll = GetComponentInParent<ScrollRect>();
            if (scroll != null)
            {
                if (arrangeType == ArrangeType.Vertical)
                {
                    scroll.verticalNormalizedPosition = 1;
                }
                else
                {
                    scroll.horizontalNormalizedPosition = 0;
                }
            }
        }

        /// <summary>
        /// Adds a cell for one more item at index among the cells.
        /// </summary>
        public RectTransform AddItem(RunCategoryAssetModel model, int index)
        {
            RectTransform rect = CreatItem(model);
            items.Insert(Mathf.Clamp(index, 0, items.Count), rect);
            maxIndex++;
            dirty = true;
            return rect;
        }

        public void DeletItem(RectTransform rect)
        {
            if (items.Remove(rect))
            {
                UniRxCategoryAssetModeldDictionary.Remove(rect);
                Destroy(rect.gameObject);
                maxIndex--;
                dirty = true;
            }
        }

        /// <summary>
        /// Whether the cell still stands for the model: a cell recycled for another item while the
        /// model's picture loaded is left to that item.
        /// </summary>
        public bool Shows(RectTransform rect, AssetModel model)
        {
            UniRxCategoryAssetModel cell;
            return UniRxCategoryAssetModeldDictionary.TryGetValue(rect, out cell) && cell.model.Value == model;
        }

        public void Clear()
        {
            RemoveItems();
            RunModelList.Clear();
            maxIndex = 0;
        }

        protected override void CollectCells(List<RectTransform> list)
        {
            list.AddRange(items);
        }

        private void RemoveItems()
        {
            foreach (RectTransform rect in items)
            {
                Destroy(rect.gameObject);
            }
            items.Clear();
            UniRxCategoryAssetModeldDictionary.Clear();
            dirty = true;
        }

        private RectTransform CreatItem(RunCategoryAssetModel model)
        {
            GameObject item = Instantiate(itemPrefab, transform);
            RectTransform rect = (RectTransform)item.transform;
            UniRxCategoryAssetModel cell = new UniRxCategoryAssetModel(model.Model);
            model.cell = cell;
            UniRxCategoryAssetModeldDictionary[rect] = cell;
            cell.model.Subscribe(asset => model.ShowUI?.Invoke(asset, rect)).AddTo(item);
            model.EeventTriggter?.Invoke(cell.model, item.GetComponent<Graphic>());
            return rect;
        }
    }
}
