/*
 * One tile of the YAssetSedContent and YAssetThirdContent grids: a toggle whose background and
 * label colours swap on selection. Initialize joins the parent ToggleGroup and binds the data.
 * InitDate rebinds data and index when the grid reuses the tile, and Select reapplies the
 * highlight by comparing that index with the panel's.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{
    [RequireComponent(typeof(Toggle))]
    public class YBgSedTypeItem : MonoBehaviour
    {
        /// <summary>
        /// 主题
        /// </summary>
        public CategoryAssetModel themeModel;
        [SerializeField]
        private Text text;//文本
        [SerializeField]
        private Image itemImage;
        [SerializeField]
        private Color selectColor;
        [SerializeField]
        private Color unSelectColor;
        private UnityEngine.Events.UnityAction<CategoryAssetModel> onItemClick;//单机回调事件
        public Toggle toggle;
        private int index = 0;//设置下标
        public void InitItem(string url, UnityEngine.Events.UnityAction<CategoryAssetModel> callback, bool isOn = false)
        {
            // The listener is added before isOn is set, so passing true fires the callback at
            // once.
            toggle.onValueChanged.AddListener(OnToggle);
            onItemClick = callback;
            toggle.isOn = isOn;
        }
        //点击回调
        public void OnToggle(bool isOn)
        {
            if (isOn && onItemClick != null)
            {
                onItemClick(themeModel);
            }
            if (isOn)
            {
                itemImage.color = selectColor;
                text.color = Color.white;
            }
            else
            {
                // Unselected tiles use selectColor for their text, inverting the selected look.
                itemImage.color = unSelectColor;
                text.color = selectColor;
            }
        }
        //初始化
        public void Initialize(CategoryAssetModel model, PrefabType type)
        {
            gameObject.SetActive(true);
            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
            toggle.group = GetComponentInParent<ToggleGroup>();
            InitDate(model, 0, type);

        }
        public void InitDate(CategoryAssetModel model, int index, PrefabType type)
        {
            themeModel = model;
            text.text = themeModel.name;
            // Turning the toggle off may fire OnToggle(false), which resets the colours.
            toggle.isOn = false;
            this.index = index;
            // The object is renamed to its index, for example "12".
            gameObject.name = index.ToString();
        }
        public void Select(int currentindex, PrefabType type)
        {
            // Only a match sets isOn; other tiles get the unselected colours without any change to
            // isOn.
            if (index == currentindex)
            {
                toggle.isOn = true;
                itemImage.color = selectColor;
                text.color = Color.white;
            }
            else
            {
                itemImage.color = unSelectColor;
                text.color = selectColor;
            }
        }
    }
}
