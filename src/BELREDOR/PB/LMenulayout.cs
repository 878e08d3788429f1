using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// The entries of one category level, as buttons made from itemPrefab and laid out in rows of
    /// ConstraintCount under this content. One entry is selected at a time: selecting it colours
    /// its name and calls its OnselectAction with its cell.
    /// </summary>
    public class LMenulayout : MonoBehaviour
    {
        [SerializeField]
        private GameObject itemPrefab;
        [SerializeField]
        private int ConstraintCount = 4;
        [SerializeField]
        private Vector2 spacing;
        [SerializeField]
        private Color selectColor = Color.white;
        [SerializeField]
        private Color unSelectColor = Color.gray;

        private readonly List<RunCategoryAssetModel> models = new List<RunCategoryAssetModel>();
        private readonly List<RectTransform> items = new List<RectTransform>();

        public void Add(RunCategoryAssetModel model)
        {
            RectTransform rect = (RectTransform)Instantiate(itemPrefab, transform).transform;
            rect.GetComponentInChildren<Text>().text = model.Model.name;
            rect.GetComponent<Button>().onClick.AddListener(() => Select(items.IndexOf(rect)));
            models.Add(model);
            items.Add(rect);
        }

        /// <summary>
        /// Places the cells row by row from the content's top-left corner on whole units, fits the
        /// content's height to the rows, and returns the cells' y from the last cell back to the
        /// first, so [0] is the y of the last row.
        /// </summary>
        public ArrayList ResetChildPosition()
        {
            RectTransform content = (RectTransform)transform;
            ArrayList positions = new ArrayList();
            Vector2 cell = items.Count > 0 ? items[0].rect.size + spacing : Vector2.zero;
            int rows = (items.Count + ConstraintCount - 1) / ConstraintCount;
            content.sizeDelta = new Vector2(content.sizeDelta.x, rows * cell.y);
            Rect area = content.rect;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].localPosition = new Vector3(Mathf.Round(area.xMin + (i % ConstraintCount + 0.5f) * cell.x),
                    Mathf.Round(area.yMax - (i / ConstraintCount + 0.5f) * cell.y), 0f);
            }
            for (int i = items.Count - 1; i >= 0; i--)
            {
                positions.Add((int)items[i].localPosition.y);
            }
            return positions;
        }

        public void ActiveFirst()
        {
            if (items.Count > 0)
            {
                Select(0);
            }
        }

        /// <summary>
        /// Selects the entry whose asset has the id, or the first one when none has.
        /// </summary>
        public void ActiveItem(int id)
        {
            int index = models.FindIndex(model => model.Model.GetAssetId() == id);
            if (index >= 0)
            {
                Select(index);
            }
            else
            {
                ActiveFirst();
            }
        }

        public void Clear()
        {
            foreach (RectTransform rect in items)
            {
                Destroy(rect.gameObject);
            }
            items.Clear();
            models.Clear();
        }

        private void Select(int index)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].GetComponentInChildren<Text>().color = i == index ? selectColor : unSelectColor;
            }
            models[index].OnselectAction?.Invoke(models[index].Model, items[index]);
        }
    }
}
