using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 涂鸦: a page's drawing, shown by the RawImage of the page's "Draw" child; a saved drawing
    /// is the image at its line model's url.
    /// </summary>
    public class LDrawGameObject
    {
        public Transform draw_transform;
        public RawImage draw_rawImage;
        public int element_id;
        public string page_id;
        public string url;

        public LDrawGameObject(Transform draw)
        {
            draw_transform = draw;
            draw_rawImage = draw.GetComponent<RawImage>();
        }

        /// <summary>
        /// Starts an empty drawing for the page's line model.
        /// </summary>
        public void Creat(ElementModel model, UnityAction callback)
        {
            element_id = model.element_id;
            page_id = model.page_id;
            url = null;
            draw_rawImage.texture = null;
            callback?.Invoke();
        }

        public void Recover(ELineModel model, UnityAction callback, UnityAction<string> error)
        {
            element_id = model.element_id;
            page_id = model.page_id;
            url = model.url;
            if (string.IsNullOrEmpty(url))
            {
                callback?.Invoke();
                return;
            }
            Load(callback, error);
        }

        /// <summary>
        /// Lets the drawing's image go back to the texture pool; Show loads it again.
        /// </summary>
        public void Hide()
        {
            draw_rawImage.texture = null;
            if (!string.IsNullOrEmpty(url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(url, page_id);
            }
        }

        public void Show()
        {
            if (!string.IsNullOrEmpty(url))
            {
                Load(null, Debug.LogError);
            }
        }

        public void DeleteElement()
        {
            Hide();
        }

        private void Load(UnityAction callback, UnityAction<string> error)
        {
            SingletonNotMono<LtextureResourePool>.Instance.Get(url, page_id, new LResourceArgs<Texture2D>(texture =>
            {
                draw_rawImage.texture = texture;
                callback?.Invoke();
            }, x => error?.Invoke(x)));
        }
    }
}
