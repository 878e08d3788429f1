using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// One cover in the cover picker. A still cover (type 1) shows its picture, an animated one its
    /// GIF; a tap saves the cover for the book being browsed and, once the server accepts it, puts
    /// it on the book's cover.
    /// </summary>
    public class RCoverItemTrigger : MonoBehaviour, IPointerClickHandler
    {
        private CoverModel model;
        private HomeCoverContent coverContent;

        public void Intialize(CoverModel model, HomeCoverContent coverContent)
        {
            this.model = model;
            this.coverContent = coverContent;
            if (model.cover_type == 1)
            {
                HttpHelper.LoadTexture(model.cover_url, tex => GetComponent<RawImage>().texture = tex,
                    err => GetComponent<RawImage>().texture = ConstValues.DefaultTexture);
            }
            else if (GetComponent<UniGifImage>() != null)
            {
                GetComponent<UniGifImage>().SetGifFromUrl(model.cover_url);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (HomeServices.CurrentCM == null)
            {
                return;
            }
            HomeServices.EditCoverImg(HomeServices.CurrentCM.courseware_id, model.cover_type, model.cover_url, (code, msg) =>
            {
                if (code != 0)
                {
                    Debug.LogWarning("封面更改失败" + msg);
                }
                else if (model.cover_type == 1)
                {
                    coverContent.ChangeStaticCover(GetComponent<RawImage>().texture);
                }
                else
                {
                    coverContent.ChangeUnStaticCover(model.cover_url);
                }
            });
        }
    }
}
