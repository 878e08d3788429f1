/*
 * Bottom menu listing the page's guides through guideContent. OpenMenu is guarded by isActive. It
 * clears leftover items, asks LElementManage for the guide list, and builds one pooled item per
 * entry. Each item is subscribed to UpDelete for renumbering, and the add button is kept last.
 * CloseMenu clears the items, hides any shown delete button and resets isActive.
 */
using BELREDOR.PB;
using BELREDOR.Misc;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using BELREDOR.Net.Json;

namespace BELREDOR.PictureBooks.UI
{
    public class YGuideMenu : BottomMenuBase
    {
        const string prefabName = "Prefabs/Bottom/guide_icon_item";
        public Text text;
        public YGuideContent guideContent;
        public static YGuideMenu Instance;
        /// <summary>
        /// The delete button currently shown by a long press, if any. Scrolling, clicks and closing
        /// hide it.
        /// </summary>
        public GameObject deleteGamgbject;

        /// <summary>
        /// Multicast list of SetItemIndex callbacks, invoked after a deletion to renumber the
        /// items.
        /// </summary>
        public UnityAction UpDelete;

        public bool isActive;

        public void Awake()
        {
            Instance = this;
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            RightToolsMenu.Instance.ActiveSelectBg(false, 0f);
            text.color = RightToolsMenu.Instance.unSelectColor;
            if (guideContent.content.childCount > 1)
            {
                guideContent.DestroyItem();
            }
            isActive = false;
            if (deleteGamgbject != null)
            {
                deleteGamgbject.SetActive(false);
            }
        }

        public override void OpenMenu()
        {
            if (isActive)
                return;
            isActive = true;

            // Clears items left from an earlier open before building the new list.
            if (guideContent.content.childCount > 1)
            {
                guideContent.DestroyItem();
            }
            base.OpenMenu();
            RightToolsMenu.Instance.ActiveSelectBg(true, text.transform.parent.localPosition.y);
            text.color = Color.white;
            // LElementManage supplies the page's guides. A null or empty list leaves only the add
            // button.
            SingletonNotMono<LElementManage>.Instance.OnShowEudGuid((list) =>
            {
                if (list != null && list.Count > 0)
                {
                    for (int index = 0; index < list.Count; index++)
                    {
                        var obj = LGameobjectPool.Instance.Get(ObjectType.EduGuideBtn);
                        obj.transform.SetParent(guideContent.content);
                        var rect = obj.GetComponent<RectTransform>();
                        rect.sizeDelta = new Vector2(420 * ConstValues.ZoomRatio, 103 * ConstValues.ZoomRatio);
                        YGuideItem item = obj.GetComment<YGuideItem>();
                        item.guideText.fontSize = (int)(26 * ConstValues.ZoomRatio);
                        item.indexText.fontSize = (int)(28 * ConstValues.ZoomRatio);
                        item.IniteItem(list[index]);
                        UpDelete += item.SetItemIndex;
                        int siblingIndex = guideContent.content.childCount - 1;
                        guideContent.addBtn.SetSiblingIndex(siblingIndex);
                        // Numbers by list position, which matches the sibling index because the
                        // add button is moved last after each item.
                        item.indexText.text = (index + 1).ToString();

                        item.guideText.text = list[index].text.Length > 25 ? list[index].text.Substring(0, 25) + "..." : list[index].text;
                    }
                }
            });
        }
    }
}
