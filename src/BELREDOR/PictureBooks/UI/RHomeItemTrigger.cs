using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// A tile of the home page's rows: a book or course (the daily ones, or the user's own when
    /// isUser), a template, a recorded video, or an activity's book or video. It shows the
    /// thumbnail and the name, hands a drag that starts across to its row and one that starts up
    /// or down to the page, and a tap opens it: a video plays in the video dialog (an activity
    /// video's also shows its entry and vote), anything else opens its courseware's cover page.
    /// The kind tapped is kept in HomeServices.CurrentItem.
    /// </summary>
    public class RHomeItemTrigger : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RawImage thumImage;
        public Text nameText;
        public GameObject loading;
        /// <summary>An activity video's vote count, kept in step with a vote cast in its video dialog.</summary>
        public RItemVoteTrigger voteTrigger;

        private ScrollRect rowScroll;
        private ScrollRect spaceScroll;
        private ScrollRect dragScroll;
        private EnumHomeItem itemType;
        private string coursewareId;
        private BaseJson video;
        private ActivityBookModel activityBook;
        private string thumUrl;

        public void Intialize(ScrollRect inner, ScrollRect outer, RecCoursewareModel model, bool isUser = false)
        {
            Show(inner, outer, isUser ? EnumHomeItem.UserPB : EnumHomeItem.Everyday, model.thum_url, model.courseware_name);
            coursewareId = model.courseware_id;
        }

        public void Intialize(ScrollRect inner, ScrollRect outer, TemplateModel model)
        {
            Show(inner, outer, EnumHomeItem.Template, model.thum_url, model.courseware_name);
            coursewareId = model.courseware_id;
        }

        public void Intialize(ScrollRect inner, ScrollRect outer, RecVideoModel model)
        {
            Show(inner, outer, EnumHomeItem.Video, model.cover_url, model.name);
            video = model;
        }

        public void Intialize(ScrollRect inner, ScrollRect outer, ActivityBookModel model)
        {
            Show(inner, outer, EnumHomeItem.ActivityBook, model.thum_url, model.name);
            coursewareId = model.courseware_id;
            activityBook = model;
        }

        public void Intialize(ScrollRect inner, ScrollRect outer, ActivityVideoModel model)
        {
            Show(inner, outer, EnumHomeItem.ActivityVideo, model.cover_url, model.name);
            video = model;
            if (voteTrigger != null)
            {
                voteTrigger.InitVoteBtn(model, false, null);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            HomeServices.CurrentItem = itemType;
            if (video != null)
            {
                // Code 0 is a collected video, 1 an activity video.
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowVideoDialogue);
                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowVideoDialogue, itemType == EnumHomeItem.Video ? 0 : 1, JsonUtil.ObjectToString(video));
                if (itemType == EnumHomeItem.ActivityVideo)
                {
                    (DialogueManager.Instance.GetDialogue(EnumDialogue.ShowVideoDialogue) as ShowVideoDialogue)?.InitActivity((ActivityVideoModel)video, voteTrigger);
                }
            }
            else
            {
                HomeServices.activityBookModel = activityBook;
                Singleton<HomeManager>.Instance.OpenPBCover(coursewareId, loading);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragScroll = Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y) ? rowScroll : spaceScroll;
            if (dragScroll != null)
            {
                dragScroll.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragScroll != null)
            {
                dragScroll.OnDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragScroll != null)
            {
                dragScroll.OnEndDrag(eventData);
            }
            dragScroll = null;
        }

        private void Show(ScrollRect inner, ScrollRect outer, EnumHomeItem type, string url, string itemName)
        {
            rowScroll = inner;
            spaceScroll = outer;
            itemType = type;
            video = null;
            activityBook = null;
            nameText.text = itemName;
            thumUrl = url;
            if (string.IsNullOrEmpty(url))
            {
                thumImage.texture = ConstValues.DefaultTexture;
                return;
            }
            // A recycled tile may be given another item before its picture arrives.
            HttpHelper.LoadTexture(url, tex =>
            {
                if (thumUrl == url && thumImage != null)
                {
                    thumImage.texture = tex;
                }
            }, err =>
            {
                if (thumUrl == url && thumImage != null)
                {
                    thumImage.texture = ConstValues.DefaultTexture;
                }
            });
        }
    }
}
