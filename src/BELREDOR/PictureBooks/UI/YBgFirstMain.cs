/*
 * A toggle labelled with a CategoryAssetModel's name that passes that model to a callback when
 * switched on; Initialize must run before InitItem, which reads themeModel.name.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    [RequireComponent(typeof(Toggle))]
    public class YBgFirstMain : MonoBehaviour
    {
        public CategoryAssetModel themeModel;
        [SerializeField]
        private Text text;//文本
        private UnityEngine.Events.UnityAction<CategoryAssetModel> onItemClick;//单机回调事件
        public void InitItem(string url, UnityEngine.Events.UnityAction<CategoryAssetModel> callback, bool isOn = false)
        {
            Toggle toggle = GetComponent<Toggle>();
            toggle.group = GetComponentInParent<ToggleGroup>();
            text.text = themeModel.name;
            // Best-fit text size is capped at 40 × ZoomRatio, for example 20 at 0.5.
            text.resizeTextMaxSize = (int)(ConstValues.ZoomRatio * 40);
            toggle.onValueChanged.AddListener(OnToggle);
            onItemClick = callback;
            // Set after the listener is added, so switching on here calls the callback at once.
            toggle.isOn = isOn;
        }

        public void OnToggle(bool isOn)
        {
            if (isOn && onItemClick != null)
            {
                onItemClick(themeModel);
            }
        }
        public void Initialize(CategoryAssetModel model)
        {
            themeModel = model;
            gameObject.SetActive(true);
        }
    }
}
