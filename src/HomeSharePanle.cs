/*
 * Shares the courseware in HomeServices.CurrentCM, which must already be set. Sharing goes either
 * through the ShareSDK share editor for WeChat, QQ or WeChat Moments, or as a 512 × 512 QR code of
 * the same share link.
 */
using cn.sharesdk.unity3d;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Service;
using UnityEngine;

public class HomeSharePanle : MonoBehaviour {

    private ShareSDK ssdk;
    public void ShareWechat() {
        Share(PlatformType.WeChat);
    }
    public void ShareQQ() {
        Share(PlatformType.QQ);
    }
    public void ShareFriendZone() {
        Share(PlatformType.WeChatMoments);
    }
    public void ShareQRCode() {
        QRCodeDialogue dialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.QRCodeDialogue) as QRCodeDialogue;
        dialogue.SetQRCodeImg(BELREDOR.Service.QRService.GetQRCodeTexture(Config.ShareCM(HomeServices.CurrentCM.courseware_id), 512, 512));
        DialogueManager.Instance.OpenDialogue(EnumDialogue.QRCodeDialogue);
    }
    public void Share(PlatformType platform) {
        string url = Config.ShareCM(HomeServices.CurrentCM.courseware_id);
        string imgUrl = HomeServices.CurrentCM.thum_url;
        string title = HomeServices.CurrentCM.courseware_name;
        ShareCM(url, imgUrl, title, platform);
    }
    private void ShareCM(string url, string imgUrl, string title, PlatformType platform) {
        ShareContent sc = new ShareContent();
        // An empty or null name falls back to a placeholder title.
        sc.SetTitle(string.IsNullOrEmpty(title) ? "未命名" : title);
        sc.SetImageUrl(imgUrl);
        sc.SetUrl(url);
        sc.SetTitleUrl(url);
        sc.SetText("描述");
        sc.SetShareType(ContentType.Webpage);
        // The ShareSDK component is looked up on the object named SDK once and then reused.
        if (null == ssdk) {
            ssdk = GameObject.Find("SDK").GetComponent<ShareSDK>();
        }
        ssdk.ShowShareContentEditor(platform, sc);
    }
}
