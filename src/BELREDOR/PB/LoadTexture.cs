using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    /// <summary>
    /// Fills the texture pool before a book opens, so pages and thumbnails are built from it.
    /// </summary>
    public class LoadTexture : SingletonNotMono<LoadTexture>
    {
        /// <summary>
        /// Loads every page's background and thumbnail (the 128 px wide form the thumbnail strips
        /// ask for), then calls back; a texture that fails or takes longer than
        /// ConstValues.DEADLINE does not hold the book up.
        /// </summary>
        public IEnumerator<float> LoadAllPageTexture(CoursewareModel cm, PageModel pm, UnityAction callback)
        {
            List<PageModel> pages = new List<PageModel>(cm.page_list.data);
            pages.Add(pm);
            int waiting = 0;
            HashSet<string> urls = new HashSet<string>();
            UnityAction<string, string> load = (url, pageId) =>
            {
                if (!urls.Add(url))
                {
                    return;
                }
                waiting++;
                if (!SingletonNotMono<LtextureResourePool>.Instance.Get(url, pageId, new LResourceArgs<Texture2D>(x => waiting--, x => waiting--)))
                {
                    waiting--;
                }
            };
            foreach (PageModel page in pages)
            {
                if (page.theme_id != -1 && !string.IsNullOrEmpty(page.theme_url))
                {
                    load(page.theme_url, page.page_id);
                }
                if (!string.IsNullOrEmpty(page.icon_url))
                {
                    load(page.icon_url + "?x-oss-process=image/resize,w_128", page.page_id);
                }
            }
            float deadline = Time.realtimeSinceStartup + ConstValues.DEADLINE / 1000f;
            while (waiting > 0 && Time.realtimeSinceStartup < deadline)
            {
                yield return 0f;
            }
            callback?.Invoke();
        }
    }
}
