/*
 * Bottom menu listing the available effects. The first open asks EffectServices to load them and,
 * in its callback, creates one Effect Item per model under Scroll Asset/Content, storing them in
 * the static itemList in the same order as EffectModels. Later opens only redraw which item shows
 * as active. Opening and closing also recolour the menu's label and move or hide the selection
 * background in RightToolsMenu.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class EffectsMenu : BottomMenuBase
    {
        public ScrollRect scrollRect;
        /// <summary>
        /// Set only inside the load callback, so an open before the callback arrives takes the
        /// Initialize path.
        /// </summary>
        bool isInit = false;
        public Text showText;

        /// <summary>
        /// Static so each EffectItem can reach the other items.
        /// </summary>
        public static System.Collections.Generic.List<EffectItem> itemList;


        public override void CloseMenu()
        {
            showText.color = RightToolsMenu.Instance.unSelectColor;
            RightToolsMenu.Instance.ActiveSelectBg(false);
            base.CloseMenu();
        }
        public override void OpenMenu()
        {
            base.OpenMenu();
            showText.color = Color.white;
            // The background moves to the height of the label's parent.
            RightToolsMenu.Instance.ActiveSelectBg(true, showText.transform.parent.localPosition.y);
            if (!isInit)
            {
                Initialize();
            }
            else
            {
                RefreshUI();
            }
        }

        private void Initialize()
        {
            BELREDOR.Service.EffectServices.InitializeEffect((int code, string msg) =>
            {
                GameObject itemPrefab = Resources.Load<GameObject>("Prefabs/Bottom/Effect Item");
                Transform content = this.transform.Find("Scroll Asset/Content");
                itemList = new System.Collections.Generic.List<EffectItem>();
                for (int i = 0; i < BELREDOR.Service.EffectServices.EffectModels.Count; i++)
                {
                    var item = GameObject.Instantiate(itemPrefab).GetComponent<RectTransform>();
                    item.SetParent(content);
                    item.ResetChildren(ConstValues.ZoomRatio);
                    EffectItem effectItem = item.GetComponent<EffectItem>();
                    effectItem.Initialize(BELREDOR.Service.EffectServices.EffectModels[i], scrollRect);
                    itemList.Add(effectItem);
                }

                isInit = true;
            });
        }

        private void RefreshUI()
        {
            var effects = BELREDOR.Service.EffectServices.EffectModels;
            // Indexes itemList by EffectModels position, relying on both having the same order and
            // length; only the item whose effect_id equals activeEffectID is dimmed.
            for (int i = 0; i < effects.Count; i++)
            {
                if (BELREDOR.Service.EffectServices.activeEffectID == effects[i].effect_id)
                {
                    itemList[i].RefreshUI(true);
                }
                else
                {
                    itemList[i].RefreshUI(false);
                }
            }

        }
    }
}
