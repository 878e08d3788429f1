/*
 * Tracks the review pages built so far and which one is on screen. Recover builds a page from a
 * model under the Pages transform, appends it and makes it current. OpenUI switches to an existing
 * page by id and hides the previous one. The delete and clear methods tear pages down and leave no
 * current page. Text boxes register with current_pageObject when they finish loading, so the
 * current page has to be set before its elements load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


namespace BELREDOR.PB
{
    public class LReviewPageManage : SingletonNotMono<LReviewPageManage>
    {
        public LReviewPageGameObject current_pageObject;
        private Transform parentTranform;

        /// <summary>
        /// 所有页
        /// </summary>
        public List<LReviewPageGameObject> all_page_Object_list = new List<LReviewPageGameObject>();


        /// <summary>
        /// Returns false and changes nothing when no page has this id; otherwise hides the current
        /// page first, if there is one.
        /// </summary>
        public bool OpenUI(string pageID,UnityAction complete)
        {
            // Find returns the first page with a matching id, so with duplicate ids the earliest
            // page added wins. Reopening the page that is already current hides it and then shows
            // it again.
            LReviewPageGameObject to_opej_page = all_page_Object_list.Find(x => x.page_id.Equals(pageID));
            if (to_opej_page != null)
            {
                current_pageObject?.Hide();
                to_opej_page.Show(complete);
                current_pageObject = to_opej_page;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Init()
        {
            parentTranform = GameObject.Find("PBReview/Canvas/Work Canvas/Works/Pages").transform;
        }
        public Transform ParentTranform
        {
            get
            {
                // The search runs only when Init has not set the field, and it uses a path without
                // the PBReview root.
                if(parentTranform == null)
                {
                    parentTranform = GameObject.Find("Canvas/Work Canvas/Works/Pages").transform;
                }
                return parentTranform;
            }
        }


        /// <summary>
        /// 恢复页
        /// </summary>
        /// <param name="model"></param>
        /// <param name="complete"></param>
        public void Recover(Net.Json.PageModel model,UnityAction complete)
        {
            // The page becomes current before Creat runs, so elements that add themselves to
            // current_pageObject while loading end up on this page.
            current_pageObject = new LReviewPageGameObject(ParentTranform);
            current_pageObject.Creat(model,complete);
            all_page_Object_list.Add(current_pageObject);
        }

        public void HideCurrentPage()
        {
            if(current_pageObject != null)
            {
                current_pageObject.Hide();
            }
        }
        public void DeletePageCurrentPage()
        {
            if (current_pageObject != null)
            {
                current_pageObject.Delete();
            }
            all_page_Object_list.Remove(current_pageObject);
            current_pageObject = null;
        }

        public void Clear()
        {
            foreach (LReviewPageGameObject page in all_page_Object_list)
            {
                page.Delete();
            }
            all_page_Object_list.Clear();
            current_pageObject = null;
        }
    }
}
