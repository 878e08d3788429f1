/*
 * Share panel for the current courseware page. Each share button builds a link from
 * CoursewareManager's courseware id and page id, then hands it to the ShareSDK content editor for
 * WeChat, QQ or WeChat Moments, together with the page icon and the courseware name. The QR button
 * renders the same link into the QR code dialogue. On enable, the preview image takes a screen
 * capture from RenderCanvas, but only when a current page thumbnail exists.
 */
using UnityEngine;
using DG.Tweening;
using BELREDOR.PictureBooks.UI;
using cn.sharesdk.unity3d;
using BELREDOR.PB;
using BELREDOR.Misc;
using BELREDOR.Courseware;
using BELREDOR.Service;

namespace BELREDOR.Dialogue
{
    public class SharePrefabDialogue : Dialogue
    {
        /// <summary>
        /// Looked up from the scene object named SDK on the first share and reused afterwards.
        /// </summary>
        private ShareSDK ssdk;

        public FilletImage img;

        private void OnEnable()
        {
            // Any missing link in the thumbnail chain returns early and leaves img with its
            // previous texture.
            if (SingletonNotMono<LThumManage>.Instance == null || SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect == null || SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rawImage == null)
            {
                return;
            }
            img.texture = Singleton<RenderCanvas>.Instance.GetScreenPixe();
        }

        public override void Show()
        {
            RectTransform panel = transform as RectTransform;
            panel.SetAnchor(0, 0, 0, 0);
            base.Show();
        }

        #region ShareWechat
        public void ShareWechat()
        {
            Share(PlatformType.WeChat);
        }
        #endregion

        #region ShareQQ
        public void ShareQQ()
        {
            Share(PlatformType.QQ);
        }
        #endregion

        #region ShareFriendZone
        public void ShareFriendZone()
        {
            Share(PlatformType.WeChatMoments);
        }
        #endregion

        #region ShareQRCode
        public void ShareQRCode()
        {
            QRCodeDialogue dialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.QRCodeDialogue) as QRCodeDialogue;
            // The QR texture is set before OpenDialogue so the dialogue opens with the code
            // already in place.
            dialogue.SetQRCodeImg(QRService.GetQRCodeTexture(Config.ShareCM(CoursewareManager.CoursewareId, CoursewareManager.CurrentPM.page_id)));
            DialogueManager.Instance.OpenDialogue(EnumDialogue.QRCodeDialogue);
        }
        #endregion

        #region Share
        public void Share(PlatformType platform)
        {
            // Needs CurrentPM and CurrentCM to be set; the link and icon come from the current
            // page and the title from the current courseware.
            string url = Config.ShareCM(CoursewareManager.CoursewareId, CoursewareManager.CurrentPM.page_id);
            string imgUrl = CoursewareManager.CurrentPM.icon_url;
            string title = CoursewareManager.CurrentCM.courseware_name;
            ShareCM(url, imgUrl, title, platform);
        }

        private void ShareCM(string url, string imgUrl, string title, PlatformType platform)
        {
            ShareContent share = new ShareContent();
            // A null or empty title is replaced with a fixed placeholder, the body text is always
            // the same fixed string, and url and title url are the same link.
            share.SetTitle(string.IsNullOrEmpty(title) ? "未命名" : title);
            share.SetImageUrl(imgUrl);
            share.SetUrl(url);
            share.SetTitleUrl(url);
            share.SetText("描述");
            share.SetShareType(ContentType.Webpage);
            if (null == ssdk)
            {
                ssdk = GameObject.Find("SDK").GetComponent<ShareSDK>();
            }
            ssdk.ShowShareContentEditor(platform, share);
        }
        #endregion

        public void CloseSharePanle()
        {
            // Hides through DialogueManager under the SharePanle key rather than deactivating
            // itself.
            DialogueManager.Instance.HideDialogue(EnumDialogue.SharePanle);
        }

    }
}
