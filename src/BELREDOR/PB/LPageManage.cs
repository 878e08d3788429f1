using System.Collections.Generic;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    /// <summary>
    /// The editor's pages built so far and the one being edited. A page once built stays, hidden,
    /// until it is deleted or the editor is cleared.
    /// </summary>
    public class LPageManage : SingletonNotMono<LPageManage>
    {
        public LPageGameObject current_pageObject;
        public List<LPageGameObject> all_page_Object_list = new List<LPageGameObject>();
        private Transform parentTranform;

        public Transform ParentTranform
        {
            get
            {
                if (parentTranform == null)
                {
                    parentTranform = GameObject.Find("Canvas/Work Canvas/Works/Pages").transform;
                }
                return parentTranform;
            }
        }

        /// <summary>
        /// Builds a new page for a model just loaded and makes it current; its elements are
        /// restored afterwards by LElementManage.RecoverElement.
        /// </summary>
        public void Recover(PageModel model, UnityAction complete)
        {
            current_pageObject = new LPageGameObject(ParentTranform);
            all_page_Object_list.Add(current_pageObject);
            current_pageObject.Creat(model, complete);
        }

        /// <summary>
        /// Opens a page already in memory: the current page is hidden and the page shown again,
        /// or built empty when it is new; its thumbnail becomes the current one, made when the
        /// page is new.
        /// </summary>
        public void Creat(PageModel model, UnityAction complete)
        {
            SingletonNotMono<LThumManage>.Instance.Creat(model);
            HideCurrentPage();
            LPageGameObject page = all_page_Object_list.Find(x => x.page_id == model.page_id);
            if (page == null)
            {
                Recover(model, complete);
                return;
            }
            current_pageObject = page;
            page.Show(complete);
        }

        public void HideCurrentPage()
        {
            if (current_pageObject != null)
            {
                current_pageObject.Hide();
            }
        }

        public void SaveCurrentPage()
        {
            if (current_pageObject != null)
            {
                current_pageObject.Save();
            }
        }

        public void DeletePageCurrentPage()
        {
            if (current_pageObject != null)
            {
                current_pageObject.Delete();
                all_page_Object_list.Remove(current_pageObject);
            }
            current_pageObject = null;
        }

        public void Clear()
        {
            foreach (LPageGameObject page in all_page_Object_list)
            {
                page.Delete();
            }
            all_page_Object_list.Clear();
            current_pageObject = null;
        }
    }
}
