/*
 * Collects one small thumbnail per page and hands them to the toolbar's ReviewThum in the order
 * they were asked for. AddDicTexture records the page and starts a load into a dictionary keyed by
 * page id, falling back to the default texture on failure. AddGameObject later waits for every
 * entry and passes the list on. Init has to run before use, since it creates the dictionary and
 * the order list.
 */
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
        /// <summary>
        /// The pages in the order their thumbnails were asked for.
        /// </summary>
        private List<string> pageOrder;


        public override void Init()
        {
            AllThumDic = new Dictionary<string, Texture>();
            pageOrder = new List<string>();
        }
        /// <summary>
        /// 添加异步图片
        /// </summary>
        public void AddDicTexture(string pageId, string iconUrl)
        {
            // A resize query asking for width 128 is appended to the icon url.
            string url = iconUrl + "?x-oss-process=image/resize,w_" + 128;
            // The id is recorded before loading starts, so AddGameObjectAsync waits for it; adding
            // the same page twice lists its texture twice.
            pageOrder.Add(pageId);
            if (!string.IsNullOrEmpty(url)) {
                SingletonNotMono<LtextureResourePool>.Instance.Get(url, pageId, new LResourceArgs<Texture2D>((t2d=>{
                    AllThumDic[pageId] = t2d;
                }),(error) => {
                    Debug.LogError(error);
                    AllThumDic[pageId] = ConstValues.DefaultTexture;
                }));
            }
        }

        public void AddGameObject()
        {
            MEC.Timing.RunCoroutine(AddGameObjectAsync());
        }

        /// <summary>
        /// Waits until every thumbnail asked for has loaded or failed, then shows them in the order
        /// they were asked for.
        /// </summary>
        private IEnumerator<float> AddGameObjectAsync()
        {
            // The check runs once per frame, and a failed load counts as done because the error
            // path stores the default texture.
            while (pageOrder.Exists(id => !AllThumDic.ContainsKey(id)))
            {
                yield return 0f;
            }
            ReviewThum reviewThum = GameObject.FindObjectOfType<ReviewThum>();
            List<Texture> textures = new List<Texture>();
            foreach (var item in pageOrder)
            {
                textures.Add(AllThumDic[item]);
            }
            if(reviewThum != null && textures.Count > 0)
            {
                MEC.Timing.RunCoroutine(reviewThum.LoadPageIcon(textures));
            }
        }

        public string GetPageIDByTexture(Texture t2d)
        {
            // Returns the first page whose texture equals t2d, or an empty string. Several failed
            // pages share the default texture, so which of them comes back depends on dictionary
            // order.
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
            pageOrder.Clear();
        }
    }
}
