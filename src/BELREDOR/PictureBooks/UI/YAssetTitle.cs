/*
 * Connects a row of EnumAssetType toggle tabs to their parent ToggleGroup and opens or closes the
 * theme view through YThemeClick. YAssetTitle.OnAssetInit initializes each item once, guarded by
 * isInit, and passes an empty callback. Each YAssetTitleItem then turns on only when it is the
 * Theme tab.
 */
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YAssetTitle : MonoBehaviour
    {
        public YAssetTitleItem[] assetTitleItems;
        private bool isInit;

        public void OnAssetInit()
        {
            if (!isInit)
            {
                for (int i = 0; i < assetTitleItems.Length; i++)
                {
                    assetTitleItems[i].OnInit(enumAsset =>
                    {

                    });
                }
                isInit = true;
            }
        }
    }

    [RequireComponent(typeof(Toggle))]
    public class YAssetTitleItem : MonoBehaviour
    {
        public EnumAssetType assetType;//分类

        [SerializeField]
        private RawImage item;//按钮图片
        private UnityEngine.Events.UnityAction<EnumAssetType> onItemClick; //单机回调事件

        [SerializeField]
        private YThemeClick yThemeClick;

        public bool OldStayle;
        //初始化
        public void OnInit(UnityEngine.Events.UnityAction<EnumAssetType> callback)
        {
            Toggle toggle = GetComponent<Toggle>();
            toggle.group = GetComponentInParent<ToggleGroup>();
            toggle.onValueChanged.AddListener(OnToggle);
            onItemClick = callback;
            toggle.isOn = (assetType == EnumAssetType.Theme);
            if (assetType == EnumAssetType.Category)
            {
                OldStayle = true;
            }
        }
        //选择
        public void OnToggle(bool isOn)
        {
            // OldStayle holds the previous on state (or the Category start flag). A Theme tab
            // reaches YThemeClick only when it is true, and it then takes the new value.
            if (OldStayle)
            {
                switch (assetType)
                {
                    case EnumAssetType.Category:
                        break;
                    case EnumAssetType.Theme:
                        {
                            if (isOn)
                            {
                                if (yThemeClick != null)
                                {
                                    yThemeClick.ThemeOpenOrClose();
                                }
                            }
                            else
                            {
                                if (yThemeClick != null)
                                {
                                    yThemeClick.ThemeClose();
                                }
                            }

                        }
                        break;
                }
            }
            OldStayle = isOn;
            // Called only on the switch to on; OnAssetInit passes a callback that does nothing.
            if (isOn && onItemClick != null)
            {
                onItemClick(assetType);
            }
        }
    }
}
