/*
 * Keeps every page thumbnail in a list and marks one as current, finding the list's parent and
 * scroll view by their scene path, either in Init or lazily on first use. Creat hides the current
 * thumbnail and then shows the one for the given page, making it through Recover if none exists.
 * Save sorts the list into on-screen order and writes it to CoursewareManager as the page order.
 * DeleteCurrent removes the current thumbnail and picks the neighbouring page to show next.
 */
using System;
using System.Collections.Generic;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LThumManage : SingletonNotMono<LThumManage>
    {
        /// <summary>
        /// The thumbnail of the open page; null after DeleteCurrent or Clear until another page is
        /// shown.
        /// </summary>
        public LThumGameObject current_page_thum_gameObect;
        /// <summary>
        /// Lookups by page_id take the first matching entry.
        /// </summary>
        public List<LThumGameObject> all_page_thum_gameObject_list = new List<LThumGameObject>();
        public Transform _parentTranform;
        private ScrollRect _scroll;
        public LThumManage()
        {
            
        }

        /// <summary>
        /// Found by scene path on first use if Init has not run.
        /// </summary>
        public Transform ParentTranform
        {
            get
            {
                if (_parentTranform == null)
                {
                    _parentTranform = GameObject.Find("Left/Background/Scroll Pages/Content").transform;
                }

                return _parentTranform;
            }
        }

        private ScrollRect Scroll
        {
            get
            {
                if (_scroll == null)
                {
                    var scrollView = GameObject.Find("Left/Background/Scroll Pages");
                    _scroll = LUtil.GetComment<ScrollRect>(scrollView);
                }

                return _scroll;
            }
        }

        /// <summary>
        /// 缩略图数量
        /// </summary>
        public int ThumObjectCount
        {
            get { return all_page_thum_gameObject_list.Count; }
        }

        public override void Init()
        {
            _parentTranform = GameObject.Find("Left/Background/Scroll Pages/Content").transform;
            var scrollView = GameObject.Find("Left/Background/Scroll Pages");
            _scroll = LUtil.GetComment<ScrollRect>(scrollView);
        }

        public void Creat(PageModel model, UnityAction<Transform> callback = null)
        {
            if (current_page_thum_gameObect != null)
            {
                current_page_thum_gameObect.Hide();
            }

            // An unknown page is built through Recover, which appends it, so ActiveThum then finds
            // and shows it; callback is only called for a new thumbnail.
            LThumGameObject find_gameObj =
                all_page_thum_gameObject_list.Find((LThumGameObject x) => { return x.page_id.Equals(model.page_id); });
            if (find_gameObj == null)
            {
                Recover(model, callback);
                ActiveThum(model);
            }
            else
            {
                current_page_thum_gameObect = find_gameObj;
                current_page_thum_gameObect.Show();
            }
        }

        public void Recover(PageModel model, UnityAction<Transform> callback = null)
        {
            // Becomes current at once; callback receives its RectTransform before it is added to
            // the list.
            current_page_thum_gameObect = new LThumGameObject(ParentTranform);
            current_page_thum_gameObect.Creat(model);
            if (callback != null)
            {
                callback.Invoke(current_page_thum_gameObect.page_thum_rectTransform);
            }

            all_page_thum_gameObject_list.Add(current_page_thum_gameObect);
        }

        public void HideCurrentThum()
        {
            if (current_page_thum_gameObect != null)
            {
                current_page_thum_gameObect.Hide();
            }
        }

        public void ActiveThum(PageModel model)
        {
            LThumGameObject find_gameObj =
                all_page_thum_gameObject_list.Find((LThumGameObject x) => { return x.page_id.Equals(model.page_id); });
            if (find_gameObj == null)
            {
                Debug.LogError("显示的页不存在");
            }
            else
            {
                current_page_thum_gameObect = find_gameObj;
                current_page_thum_gameObect.Show();
            }
        }

        /// <summary>
        /// Unlike the other overload, also moves the thumbnail to position order among its
        /// siblings; the previous current thumbnail is not hidden here.
        /// </summary>
        public void ActiveThum(string pageId, int order)
        {
            LThumGameObject find_gameObj =
                all_page_thum_gameObject_list.Find((LThumGameObject x) => { return x.page_id.Equals(pageId); });
            if (find_gameObj == null)
            {
                Debug.LogError("显示的页不存在");
            }
            else
            {
                current_page_thum_gameObect = find_gameObj;
                ChageCurrentLayer(order);
            }
        }

        public void ChageCurrentLayer(int order)
        {
            if (current_page_thum_gameObect != null)
            {
                current_page_thum_gameObect.Show();
                // order is a sibling index under the list's parent.
                current_page_thum_gameObect.page_thum_rectTransform.SetSiblingIndex(order);
            }
        }

        /// <summary>
        /// 保存当前页排序
        /// </summary>
        public void Save()
        {
            // Sorting by sibling index makes the list match the on-screen order: thumbnails at
            // indexes 2, 0, 1 come out as 0, 1, 2.
            all_page_thum_gameObject_list.Sort(
                (LThumGameObject a, LThumGameObject b) =>
                {
                    return a.page_thum_rectTransform.GetSiblingIndex()
                        .CompareTo(b.page_thum_rectTransform.GetSiblingIndex());
                });
            List<string> pageIds = new List<string>();
            foreach (var thum in all_page_thum_gameObject_list)
            {
                pageIds.Add(thum.page_id);
            }

            CoursewareManager.PageIdList = pageIds;
            pageIds = null;
        }

        public LThumGameObject GetThumGameObject(GameObject gameObject)
        {
            return all_page_thum_gameObject_list.Find((LThumGameObject
                    x) => { return x.page_thum_gameObect.Equals(gameObject); });
        }

        public string DeleteCurrent()
        {
            // Taken before the delete, so the neighbour indexes below refer to the list with the
            // current page still in it.
            var index = all_page_thum_gameObject_list.IndexOf(current_page_thum_gameObect);
            string id = String.Empty;
            // id is set inside the callback, so a page id is returned only if DeleChild calls it
            // before returning; otherwise the empty string comes back.
            LeftPageLayoutMenu.Instance.DeleChild(
                current_page_thum_gameObect.page_thum_rectTransform.GetSiblingIndex(),
                () =>
                {
                    // Takes the next page, or the one before if the deleted page was last; with a
                    // single page there is none and the id stays empty.
                    index++;
                    if (index == all_page_thum_gameObject_list.Count)
                    {
                        // With three pages, deleting the last one (index 2) gives 3, which equals
                        // the count, so index 1 is taken; with one page the result is -1.
                        index -= 2;
                    }

                    if (index >= 0)
                        id = all_page_thum_gameObject_list[index].page_id;
                    if (current_page_thum_gameObect != null)
                    {
                        current_page_thum_gameObect.Delete();
                    }

                    all_page_thum_gameObject_list.Remove(current_page_thum_gameObect);
                    current_page_thum_gameObect = null;
                });

            return id;
        }

        public void Clear()
        {
            // Each thumbnail frees its texture and object before the list is emptied.
            foreach (var thum in all_page_thum_gameObject_list)
            {
                thum.Delete();
            }

            all_page_thum_gameObject_list.Clear();
            current_page_thum_gameObect = null;
        }
    }
}
