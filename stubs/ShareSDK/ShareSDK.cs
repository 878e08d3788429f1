// Stand-in for the ShareSDK plug-in (cn.sharesdk.unity3d): nothing is shared; each share the app
// asks for is logged and kept in ShareSDK.Shares, oldest first, until the engine is reset.
using System.Collections.Generic;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType
    {
        WeChat = 22,
        WeChatMoments = 23,
        QQ = 24
    }

    public enum ContentType
    {
        Webpage = 4
    }

    public class ShareContent
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string ImageUrl { get; private set; }
        public string Url { get; private set; }
        public string TitleUrl { get; private set; }
        public ContentType ShareType { get; private set; }

        public void SetTitle(string title) => Title = title;
        public void SetText(string text) => Text = text;
        public void SetImageUrl(string imageUrl) => ImageUrl = imageUrl;
        public void SetUrl(string url) => Url = url;
        public void SetTitleUrl(string titleUrl) => TitleUrl = titleUrl;
        public void SetShareType(ContentType type) => ShareType = type;
    }

    public class ShareSDK : MonoBehaviour
    {
        public readonly struct Share
        {
            public Share(PlatformType platform, ShareContent content)
            {
                Platform = platform;
                Content = content;
            }

            public PlatformType Platform { get; }
            public ShareContent Content { get; }
        }

        public static List<Share> Shares { get; } = new List<Share>();

        static ShareSDK()
        {
            EngineLoop.ResetRequested += Shares.Clear;
        }

        /// <summary>
        /// No editor opens here; the real plug-in shows its share editor on the device.
        /// </summary>
        public void ShowShareContentEditor(PlatformType platform, ShareContent content)
        {
            Shares.Add(new Share(platform, content));
            Debug.Log("ShareSDK: share to " + platform + " (" + content.ShareType + "): " + content.Title + " " + content.Url);
        }
    }
}
