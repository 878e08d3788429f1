/*
 * Video panel for two sources: ShowDetail parses msg as a favourited video (code 0) or an activity
 * video (code 1). It plays the local file when it exists, otherwise the OSS URL, and shows the
 * error dialogue when neither is available. InitActivity fills the info texts and vote button for
 * an activity entry. The OSS URL, cover and name stored by ShowDetail are what the share and QR
 * buttons use, so ShowDetail must run before sharing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using RenderHeads.Media.AVProVideo.Demos;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using cn.sharesdk.unity3d;
using BELREDOR.Service;
using BELREDOR.Misc;

namespace BELREDOR.Dialogue
{
    public class ShowVideoDialogue : Dialogue
    {
        public Text infoText;
        public Text pbNameText;
        public Text introductText;
        public Text voteNumText;
        public RItemVoteTrigger voteTrigger;

        public GameObject topShareBtn;
        public GameObject sharePanle;


        private ShareSDK ssdk;
        /// <summary>
        /// Set by ShowDetail and read by ShareQRCode and Share.
        /// </summary>
        private string ossUrl;
        private string coverUrl;
        private string videoName;

        public override void ShowDetail(int code, string msg)
        {
            GetComponent<RectTransform>().SetAnchor(0, 0, 0, 0);

            DialogueManager.CloseMask();

            string localUrl = string.Empty;
            string net_path = string.Empty;

            if (code == 0)  // 视频收藏
            {
                RecVideoModel video_data = JsonUtil.JsonToObject<RecVideoModel>(msg);
                localUrl = video_data.local_path;
                net_path = video_data.oss_url;
                // Only favourited videos show the top share button; activity videos hide it.
                topShareBtn.SetActive(true);
                ossUrl = video_data.oss_url;
                coverUrl = video_data.cover_url;
                videoName = video_data.name;
            }
            else if (code == 1)  // 视频活动页
            {
                ActivityVideoModel data = JsonUtil.JsonToObject<ActivityVideoModel>(msg);
                localUrl = data.local_path;
                net_path = data.oss_url;
                topShareBtn.SetActive(false);
                ossUrl = data.oss_url;
                coverUrl = data.cover_url;
                videoName = data.name;
            }
            // Example: a code other than 0 or 1 leaves both paths empty, File.Exists is false, and
            // playUrl becomes the empty net_path, which takes the error branch.
            string playUrl = File.Exists(localUrl) ? localUrl : net_path;

            if (string.IsNullOrEmpty(playUrl))
            {
                // Hides this dialogue first, then opens the error dialogue and passes code -1 with
                // a file-missing message.
                DialogueManager.Instance.HideDialogue(EnumDialogue.ShowVideoDialogue);
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "视频文件不存在！");
            }
            else
            {
                // The second argument is true only for activity videos (code 1).
                GetComponent<RVideoControl>().StartPlay(playUrl, code == 1);
            }
        }

        /// <summary>
        /// 传入视频播放活动的model初始化面板信息
        /// </summary>
        /// <param name="model"></param>
        public void InitActivity(ActivityVideoModel model, RItemVoteTrigger voteBtn)
        {
            // Fields are separated by three spaces, and the kindergarten is appended in
            // parentheses only when non-empty, e.g. number 12, username u, kindergarten k gives
            // "12   u   (k)".
            infoText.text = model.number + "   " + model.username + (string.IsNullOrEmpty(model.kindergarten) ? string.Empty : "   (" + model.kindergarten + ")");
            pbNameText.text = model.name;
            introductText.text = model.intro;
            voteNumText.text = model.vote_num.ToString();
            // The callback forwards to the caller's voteBtn.OnVoteUIChange, so the list item that
            // opened this panel can refresh its vote UI.
            voteTrigger.InitVoteBtn(model, true, () => { voteBtn.OnVoteUIChange(); });
        }

        public void OnDisable()
        {
            // Closes the share sub-panel whenever the dialogue is disabled so it starts closed
            // next time.
            sharePanle.SetActive(false);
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
            // The QR code and the share buttons both use Config.ShareVideo of the stored OSS URL.
            dialogue.SetQRCodeImg(QRService.GetQRCodeTexture(Config.ShareVideo(ossUrl)));
            DialogueManager.Instance.OpenDialogue(EnumDialogue.QRCodeDialogue);
        }
        #endregion

        #region Share
        public void Share(PlatformType platform)
        {
            ShareCM(Config.ShareVideo(ossUrl), coverUrl, videoName, platform);
        }

        private void ShareCM(string url, string imgUrl, string title, PlatformType platform)
        {
            ShareContent share = new ShareContent();
            // A null or empty title is replaced with a fixed placeholder, and the body text is
            // always the same fixed string.
            share.SetTitle(string.IsNullOrEmpty(title) ? "未命名" : title);
            share.SetImageUrl(imgUrl);
            share.SetUrl(url);
            share.SetTitleUrl(url);
            share.SetText("描述");
            share.SetShareType(ContentType.Webpage);
            // Looked up from the scene object named SDK on first use and reused afterwards.
            if (null == ssdk)
            {
                ssdk = GameObject.Find("SDK").GetComponent<ShareSDK>();
            }
            ssdk.ShowShareContentEditor(platform, share);
        }
        #endregion
    }
}
