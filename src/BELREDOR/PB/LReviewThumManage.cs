using System.Collections.Generic;
using UnityEngine;
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;


namespace BELREDOR.PB
{
    /// <summary>
    /// 绘本工具栏页面缩略图管理
    /// </summary>
    public class LReviewThumManage : SingletonNotMono<LReviewThumManage>
    {
        public LThumGameObject current_page_thum_gameObect;
        private Dictionary<string, Texture> AllThumDic;


        public override void Init()
        {
            AllThumDic = new Dictionary<string, Texture>();
        }
        /// <summary>
        /// 添加异步图片
        /// </summary>
        public void AddDicTexture(string pageId, string iconUrl)
        {
            // The resize query asks the image service for a thumbnail 128 pixels wide. The url is
            // never empty here because a suffix is always appended.
            string url = iconUrl + "?x-oss-process=image/resize,w_" + 128;
            if (!string.IsNullOrEmpty(url)) {
                SingletonNotMono<LtextureResourePool>.Instance.Get(url, pageId, new LResourceArgs<Texture2D>((t2d=>{
                    AllThumDic[pageId] = t2d;
                }),(error) => {
                    Debug.LogError(error);
                    // A failed load still records an entry, using the default texture, so every
                    // requested page keeps a slot.
                    AllThumDic[pageId] = ConstValues.DefaultTexture;
                }));
            }
        }

        public void AddGameObject()
        {
            ReviewThum reviewThum = GameObject.FindObjectOfType<ReviewThum>();
            List<Texture> textures = new List<Texture>();
            foreach (var item in AllThumDic)
            {
                textures.Add(item.Value);
            }
            if(reviewThum != null && textures.Count > 0)
            {
                // Nothing is shown until at least one texture has finished loading; loads that are
                // still pending are left out.
                MEC.Timing.RunCoroutine(reviewThum.LoadPageIcon(textures));
            }
        }

        /// <summary>
        /// Reverse lookup by texture identity; returns an empty string when no page matches. If
        /// several pages share the default texture, the first match wins.
        /// </summary>
        public string GetPageIDByTexture(Texture t2d)
        {
            foreach (var item in AllThumDic)
            {
                if (item.Value.Equals(t2d))
                {
                    return item.Key;
                }
            }
            return string.Empty;
        }


        public void Clear()
        {
            AllThumDic.Clear();
        }
    }
}
