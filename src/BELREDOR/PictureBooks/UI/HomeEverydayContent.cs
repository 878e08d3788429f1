/*
 * Fills the everyday tab once, on first enable. A single recommend request returns books, courses
 * and videos. Each non-null list becomes PBItemPrefab items in its own grid, and each item is
 * linked to its row's ScrollRect and the page's vertical scroll. The error callback is empty, and
 * isinit is set regardless, so nothing retries.
 */
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeEverydayContent : MonoBehaviour
    {
        public GridAndLoop everydayPB;
        public GridAndLoop everydayCW;
        public GridAndLoop everydayVideos;
        public ScrollRect everdaySpaceScroll;
        private bool isinit;

        private void OnEnable()
        {
            if (!isinit)
            {
                EverydaySpaceInit();
                isinit = true;
            }
        }

        //初始化指定Space主页
        private void EverydaySpaceInit()
        {
            HomeServices.EveryDayRecommend(model =>
            {
                // Only a non-null list activates its grid.
                if (model.book != null)
                {
                    for (int i = 0; i < model.book.Count; i++)
                    {
                        var go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/PBItemPrefab"), everydayPB.transform);
                        // Each row's horizontal ScrollRect is taken from the grid's parent. Books
                        // and courses pass false as the fourth argument, while videos use the
                        // three-argument call.
                        go.GetComponent<RHomeItemTrigger>().Intialize(everydayPB.GetComponentInParent<ScrollRect>(), everdaySpaceScroll, model.book[i], false);
                    }
                    // maxIndex gives the grid its item count.
                    everydayPB.maxIndex = model.book.Count;
                    everydayPB.gameObject.SetActive(true);
                }

                if (model.course != null)
                {
                    for (int i = 0; i < model.course.Count; i++)
                    {
                        var go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/PBItemPrefab"), everydayCW.transform);
                        go.GetComponent<RHomeItemTrigger>().Intialize(everydayCW.GetComponentInParent<ScrollRect>(), everdaySpaceScroll, model.course[i], false);
                    }
                    everydayCW.maxIndex = model.course.Count;
                    everydayCW.gameObject.SetActive(true);
                }

                if (model.videos != null)
                {
                    for (int i = 0; i < model.videos.Count; i++)
                    {
                        var go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/PBItemPrefab"), everydayVideos.transform);
                        go.GetComponent<RHomeItemTrigger>().Intialize(everydayVideos.GetComponentInParent<ScrollRect>(), everdaySpaceScroll, model.videos[i]);
                    }
                    everydayVideos.maxIndex = model.videos.Count;
                    everydayVideos.gameObject.SetActive(true);
                }
            }, error =>
            {
            });
        }
    }
}
