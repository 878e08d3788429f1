/*
 * A first-level theme toggle that shows a CategoryAssetModel's name and passes the model to a
 * callback when switched on. In the Main scene only, it also restyles its label and swaps the
 * label's colour on selection. Initialize must run before InitItem, which reads themeModel.name.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{
    [RequireComponent(typeof(Toggle))]
    public class YBgFirstTheme : MonoBehaviour
    {
        /// <summary>
        /// 主题一级选项内容
        /// </summary>
        public CategoryAssetModel themeModel;
        [SerializeField]
        public Text text;//文本
        [SerializeField]
        private Font blodFont;
        [SerializeField]
        public Color unSelectColor;//未选颜色
        [SerializeField]
        public Color selectColor;//选择颜色
        private UnityEngine.Events.UnityAction<CategoryAssetModel> onItemClick;//单机回调事件
        public void InitItem(string url, UnityEngine.Events.UnityAction<CategoryAssetModel> callback, bool isOn = false)
        {
            // In the Main scene, tabs get size 32, blodFont, the unselected colour and a 122-high
            // label.
            if (OMScenesManager.CurrentScene == EnumSceneType.Main)
            {
                text.fontSize = 32;
                text.color = unSelectColor;
                text.font = blodFont;
                RectTransform rt = text.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(rt.rect.width, 122);
            }

            Toggle toggle = GetComponent<Toggle>();
            toggle.group = GetComponentInParent<ToggleGroup>();
            text.text = themeModel.name;
            toggle.onValueChanged.AddListener(OnToggle);
            onItemClick = callback;
            // Set after the listener is added, so switching on here calls the callback at once and
            // colours the label.
            toggle.isOn = isOn;

            transform.localScale = Vector3.one;
        }

        public void OnToggle(bool isOn)
        {
            if (isOn && onItemClick != null)
            {
                onItemClick(themeModel);
            }
            // Colours change only in the Main scene; elsewhere the label keeps its style.
            if (OMScenesManager.CurrentScene == EnumSceneType.Main)
            {
                if (isOn)
                {
                    text.color = selectColor;
                }
                else
                {
                    text.color = unSelectColor;
                }
            }
        }
        public void Initialize(CategoryAssetModel model)
        {
            themeModel = model;
            gameObject.SetActive(true);
        }
    }
}
