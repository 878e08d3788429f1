/*
 * One guide entry in the bottom list: an index number, truncated text, and an active or inactive
 * look. IniteItem binds the model and keeps the text in step with its element. A single click
 * toggles the look and tells LElementManage to show or hide the guide object. A long press shows
 * this item's delete button, recorded on YGuideMenu so that only one is shown. Release resets the
 * item when the list is cleared, while DeleteItem removes the guide and asks the remaining items
 * to renumber through UpDelete.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YGuideItem : MonoBehaviour, ISingleClickHander, ILongPressHandler
    {
        [SerializeField] public Text indexText;
        [SerializeField] public Text guideText;

        [SerializeField] Texture activeTex;
        [SerializeField] Texture unActiveTex;
        [SerializeField] RawImage indexImge;
        [SerializeField] RectTransform deleteImg;

        public EduGuideModel guideModel;

        /// <summary>
        /// Inverted flag: false while the item shows its active look, true while it shows the
        /// inactive look.
        /// </summary>
        bool isActive;
        YGuideContent guideContent;

        public void IniteItem(EduGuideModel model)
        {
            guideModel = model;
            // Keeps the shown text in step with edits to the guide element, truncated to 25
            // characters plus "...".
            SingletonNotMono<LElementManage>.Instance.AddEudGuidListern(model.element_id, (mode) =>
            {
                guideText.text = mode.text.Length > 25 ? mode.text.Substring(0, 25) + "..." : mode.text;
            });

            if (model.is_active == "0")
            {
                //active
                Active();
                isActive = false;
            }
            else
            {
                //inactive
                UnActive();
                isActive = true;
            }
        }

        public void Active()
        {
            indexText.color = Color.white;
            indexImge.texture = activeTex;
            guideText.color = ConstValues.GuideActiveColor;
        }

        public void UnActive()
        {
            indexText.color = new Color(1f, 1f, 1f, 0.5f);
            indexImge.texture = unActiveTex;
            guideText.color = ConstValues.GuideUnActiveColor;
        }

        public void Release()
        {
            // Used when the whole list is cleared. It removes the text listener and resets the
            // look so the pooled object can be reused.
            SingletonNotMono<LElementManage>.Instance.RemoveEudGuidListern(guideModel.element_id);
            guideModel = null;
            Active();
            isActive = false;
            indexText.text = string.Empty;
            guideText.text = string.Empty;
        }

        public void DeleteItem()
        {
            // Unlike Release, this calls DeleteEudGuidListern, returns itself to the pool, and
            // drops its UpDelete subscription before asking the other items to renumber.
            SingletonNotMono<LElementManage>.Instance.DeleteEudGuidListern(guideModel.element_id);
            LGameobjectPool.Instance.Release(ObjectType.EduGuideBtn, gameObject);
            guideModel = null;
            Active();
            isActive = false;
            indexText.text = string.Empty;
            guideText.text = string.Empty;
            YGuideMenu.Instance.UpDelete -= SetItemIndex;

            if (guideContent == null) guideContent = FindObjectOfType<YGuideContent>();
            // Renumbering runs only while content has more than one child. Each subscribed item
            // then sets its number from its sibling index.
            if (guideContent.content.childCount > 1)
            {
                YGuideMenu.Instance.UpDelete.Invoke();
            }
        }

        public void SetItemIndex()
        {
            int itemIndex = transform.GetSiblingIndex();
            indexText.text = (itemIndex + 1).ToString();
        }

        public void OnLongPress(PointerEventData eventData)
        {
            // Shows this item's delete button and hides the one recorded on YGuideMenu, so at most
            // one is shown at a time.
            deleteImg.sizeDelta = new Vector2(54 * ConstValues.ZoomRatio, 54 * ConstValues.ZoomRatio);
            deleteImg.gameObject.SetActive(true);
            if (YGuideMenu.Instance.deleteGamgbject != null && YGuideMenu.Instance.deleteGamgbject != deleteImg.gameObject)
            {
                YGuideMenu.Instance.deleteGamgbject.SetActive(false);
            }
            YGuideMenu.Instance.deleteGamgbject = deleteImg.gameObject;
        }

        public void OnSingleClick(PointerEventData eventData)
        {
            if (!isActive)
            {
                //inactive
                UnActive();
                isActive = true;
            }
            else
            {
                //active
                Active();
                isActive = false;
            }

            // Passes true exactly when the item now shows its active look, keeping the guide
            // object's state in step with the look.
            SingletonNotMono<LElementManage>.Instance.
                EduGuidGameObjectSetActive(guideModel.element_id, !isActive);

            if (YGuideMenu.Instance.deleteGamgbject != null)
            {
                YGuideMenu.Instance.deleteGamgbject.SetActive(false);
            }
        }
    }
}
