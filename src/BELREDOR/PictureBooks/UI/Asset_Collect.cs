using BELREDOR.PB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The pop-up of a tile (collect, un-collect or delete). ShowUI makes it the asset panel's
    /// current pop-up, hiding the one shown before, and a tap on it runs OnClick.
    /// </summary>
    public class Asset_Collect : MonoBehaviour, IPointerClickHandler
    {
        public RawImage rawImage;
        public Text titleText;
        public UnityAction OnClick;

        public void ShowUI()
        {
            MiddleManage manage = MiddleManage.Instance;
            if (manage != null)
            {
                if (manage.Current_Asset_Collect != null && manage.Current_Asset_Collect != this)
                {
                    manage.Current_Asset_Collect.HideUI();
                }
                manage.Current_Asset_Collect = this;
            }
            gameObject.SetActive(true);
        }

        public void HideUI()
        {
            gameObject.SetActive(false);
            if (MiddleManage.Instance != null && MiddleManage.Instance.Current_Asset_Collect == this)
            {
                MiddleManage.Instance.Current_Asset_Collect = null;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }
    }
}
