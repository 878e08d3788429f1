using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// A pooled tile of an asset list. A material tile shows the asset's thumbnail and, tapped or
    /// dragged onto the page through its ItemIconTrigger, adds the asset there; a picture tile
    /// (an animated figure's action) only shows its texture.
    /// </summary>
    public class AssetItem : MonoBehaviour
    {
        private CategoryAssetModel model;

        public void OnSpawn(RectTransform parent)
        {
            transform.SetParent(parent, false);
            transform.SetAsLastSibling();
        }

        public void Initialize(CategoryAssetModel model, ScrollRect scrollRect)
        {
            this.model = model;
            RawImage image = GetComponent<RawImage>();
            image.texture = null;
            HttpHelper.LoadTexture(model.thum_url, tex =>
            {
                if (this.model == model)
                {
                    image.texture = tex;
                }
            }, err =>
            {
                if (this.model == model)
                {
                    image.texture = ConstValues.DefaultTexture;
                }
            });
            gameObject.GetComment<ItemIconTrigger>().Intialize(scrollRect, OnSelected);
        }

        public void Initialize(Texture texture, ScrollRect scrollRect)
        {
            model = null;
            GetComponent<RawImage>().texture = texture;
            gameObject.GetComment<ItemIconTrigger>().Intialize(scrollRect, OnSelected);
        }

        private void OnSelected(Vector3 pos, Texture texture)
        {
            if (model != null)
            {
                SingletonNotMono<LElementManage>.Instance.AddElement(model, pos, texture);
            }
        }
    }
}
