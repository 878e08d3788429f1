/*
 * Singleton that exposes the RectTransform on its own object, looked up on first access and cached
 * for later calls.
 */
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
namespace BELREDOR.PB
{
    public class PageCtrl : Singleton<PageCtrl>
    {
        private RectTransform pageRect;
        public RectTransform PageRect
        {
            get
            {
                if (pageRect == null)
                {
                    pageRect = GetComponent<RectTransform>();
                }

                return pageRect;
            }
        }


    }
}
