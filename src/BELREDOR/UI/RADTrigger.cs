/*
 * Drives one banner of the home carousel. A horizontal swipe on the banner moves the parent
 * RHomeADControl left or right, and a click opens the banner's link. Initlize finds the control,
 * picks the link for this platform and loads the banner image.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.UI
{
    public class RADTrigger : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        float startX;
        RHomeADControl control;
        RawImage rawimage;
        string jumpUrl;

        public void OnBeginDrag(PointerEventData eventData)
        {
            startX = eventData.position.x;
        }

        /// <summary>
        /// This empty handler is kept because Unity sends begin-drag and end-drag events only to
        /// objects that also implement IDragHandler.
        /// </summary>
        public void OnDrag(PointerEventData eventData) { }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Swipes are ignored while the carousel is still moving.
            if (!control.IsMove)
            {
                // Ending to the right of the start calls MoveRight, for example a drag from x 100
                // to x 250.
                if (eventData.position.x > startX)
                {
                    control.MoveRight();
                }
                else
                {
                    control.MoveLeft();
                }
            }
            startX = 0f;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(jumpUrl))
            {
                Application.OpenURL(jumpUrl);
            }
        }

        public void Initlize(BannerModel model)
        {
            control = transform.parent.GetComponent<RHomeADControl>();
            if (rawimage == null)
            {
                rawimage = GetComponent<RawImage>();
            }
            jumpUrl = GetUrl(model);
            // Only type 1 banners load an image. If the load fails, the default texture is shown
            // instead.
            if (model.type == 1)
            {
                //LoadTexture
                HttpHelper.LoadTexture(model.url, tex =>
                {
                    if (rawimage != null)
                    {
                        rawimage.texture = tex;
                    }
                }, err =>
                {
                    if (rawimage != null)
                    {
                        rawimage.texture = ConstValues.DefaultTexture;
                    }
                }, 0);
            }
        }

        /// <summary>
        /// The content is split on '|' with empty entries dropped. A single entry is used on every
        /// platform. Otherwise the entry at the platform value minus 2 is used, so "a|b|c" with
        /// platform value 3 gives "b". When that index is past the end, the result is null and a
        /// click does nothing.
        /// </summary>
        string GetUrl(BannerModel model)
        {
            if (!string.IsNullOrEmpty(model.content))
            {
                string[] ads = model.content.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (ads.Length == 1)
                {
                    return ads[0];
                }
                else
                {
                    int index = (int)Config.Platform - 2;
                    if (ads.Length > index)
                    {
                        return ads[index];
                    }
                }
            }
            return null;
        }
    }
}
