/*
 * Fills the user's home space with four rows of content: picture books, courses, videos and
 * collected items. The rows are built from one recommendation request for the current user. Start
 * fills the rows once and then subscribes to user changes. Logging in refills the rows, and
 * logging out empties them. OnDestroy removes both handlers that Start added. A failed request
 * offers a retry dialogue that runs the whole fill again. Each row is a GridAndLoop whose children
 * are item prefabs, and each row has a "more" button that is shown only when that row has more
 * than four items.
 */
using UnityEngine;
using UnityEngine.UI;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using BELREDOR.Misc;
using BELREDOR.Dialogue;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeUserContent : MonoBehaviour
    {
        public GridAndLoop userPB;
        public GridAndLoop userCW;
        public GridAndLoop userVideos;
        public GridAndLoop userCollect;

        public GameObject pbMoreBtn, cwMoreBtn, videosMoreBtn, collectMoreBtn;


        public UnityEngine.UI.ScrollRect userSpaceScroll;

        void Start()
        {
            // The first fill runs before the subscriptions, so a user change raised during Start's
            // own call is not handled here.
            UserSpaceInit();
            UserServices.OnUserChanged += OnUserChange;
            // HomeServices is subscribed to the same event from here, so its handler only runs
            // while this component exists.
            UserServices.OnUserChanged += HomeServices.OnUserChange;
        }

        private void OnDestroy()
        {
            UserServices.OnUserChanged -= OnUserChange;
            UserServices.OnUserChanged -= HomeServices.OnUserChange;
        }

        public void OnUserChange(bool isLogin)
        {
            if (isLogin)
            {
                UserSpaceInit();
            }
            else
            {
                UserSpaceClear();
            }
        }


        /// <summary>
        /// A repeat call clears the rows first instead of adding duplicates, whichever of them
        /// were filled.
        /// </summary>
        public void UserSpaceInit()
        {
            if (userPB.transform.childCount + userCW.transform.childCount + userVideos.transform.childCount + userCollect.transform.childCount > 0)
            {
                UserSpaceClear();
            }
            // The rows are filled later, in the callback, so this method returns before any item
            // exists; the error callback replaces the rows with a retry dialogue.
            HomeServices.UserRecommend(UserServices.UserId, model =>
            {
                if (model.book != null)
                {
                    // Each entry gets its own prefab instance under the row. The instance is
                    // initialised with the ScrollRect enclosing that row and the outer
                    // userSpaceScroll.
                    for (int i = 0; i < model.book.Count; i++)
                    {
                        GameObject obj = Instantiate(Resources.Load<GameObject>(@"Prefabs/HomeManager/PBItemPrefab"), userPB.transform);
                        obj.GetComponent<RHomeItemTrigger>().Intialize(userPB.GetComponentInParent<ScrollRect>(), userSpaceScroll, model.book[i], true);
                    }
                    // maxIndex tells the GridAndLoop how many items the row holds.
                    userPB.maxIndex = model.book.Count;
                    userPB.enabled = true;
                    userPB.gameObject.SetActive(true);
                    // The button is shown only for five or more items, so a row of 4 hides it and
                    // a row of 5 shows it.
                    if (model.book.Count > 4)
                    {
                        pbMoreBtn.SetActive(true);
                    }
                    else
                    {
                        pbMoreBtn.SetActive(false);
                    }
                }
                else
                {
                    // A null list only hides the button and leaves the row's existing children and
                    // active state as they were.
                    pbMoreBtn.SetActive(false);
                }
                if (model.course != null)
                {
                    for (int i = 0; i < model.course.Count; i++)
                    {
                        GameObject obj = Instantiate(Resources.Load<GameObject>(@"Prefabs/HomeManager/PBItemPrefab"), userCW.transform);
                        obj.GetComponent<RHomeItemTrigger>().Intialize(userCW.GetComponentInParent<ScrollRect>(), userSpaceScroll, model.course[i], true);
                    }
                    userCW.maxIndex = model.course.Count;
                    userCW.enabled = true;
                    userCW.gameObject.SetActive(true);
                    if (model.course.Count > 4)
                    {
                        cwMoreBtn.SetActive(true);
                    }
                    else
                    {
                        cwMoreBtn.SetActive(false);
                    }
                }
                else
                {
                    cwMoreBtn.SetActive(false);
                }
                if (model.videos != null)
                {
                    for (int i = 0; i < model.videos.Count; i++)
                    {
                        GameObject obj = Instantiate(Resources.Load<GameObject>(@"Prefabs/HomeManager/PBItemPrefab"), userVideos.transform);
                        // Video items use the Intialize call without the trailing true that the
                        // other three rows pass.
                        obj.GetComponent<RHomeItemTrigger>().Intialize(userVideos.GetComponentInParent<ScrollRect>(), userSpaceScroll, model.videos[i]);
                    }
                    userVideos.maxIndex = model.videos.Count;
                    userVideos.enabled = true;
                    userVideos.gameObject.SetActive(true);
                    if (model.videos.Count > 4)
                    {
                        videosMoreBtn.SetActive(true);
                    }
                    else
                    {
                        videosMoreBtn.SetActive(false);
                    }
                }
                else
                {
                    videosMoreBtn.SetActive(false);
                }
                if (model.selected != null)
                {
                    for (int i = 0; i < model.selected.Count; i++)
                    {
                        GameObject obj = Instantiate(Resources.Load<GameObject>(@"Prefabs/HomeManager/PBItemPrefab"), userCollect.transform);
                        obj.GetComponent<RHomeItemTrigger>().Intialize(userCollect.GetComponentInParent<ScrollRect>(), userSpaceScroll, model.selected[i], true);
                    }
                    userCollect.maxIndex = model.selected.Count;
                    userCollect.enabled = true;
                    userCollect.gameObject.SetActive(true);
                    if (model.selected.Count > 4)
                    {
                        collectMoreBtn.SetActive(true);
                    }
                    else
                    {
                        collectMoreBtn.SetActive(false);
                    }
                }
                else
                {
                    collectMoreBtn.SetActive(false);
                }
            }, (error) =>
            {
                // Choosing the Operate result calls UserSpaceInit again, which first clears any
                // rows that were partly filled.
                DialogueManager.Instance.OpenDialogue(EnumDialogue.UserDelete, result =>
                {
                    if (result == EnumDialogueResult.Operate)
                    {
                        UserSpaceInit();
                    }
                });
                // The dialogue's detail at index -1 is set to the failure message shown to the
                // user.
                DialogueManager.Instance.ShowDetail(EnumDialogue.UserDelete, -1, "用户课件请求失败，请重试");
            }, true);

        }

        /// <summary>
        /// Only the children and maxIndex of each row are reset. Row visibility and the "more"
        /// buttons keep their state until the next fill.
        /// </summary>
        private void UserSpaceClear()
        {
            // The count is read once because childCount drops after each DestroyImmediate, so
            // index 0 is always the next child to remove.
            int count = userPB.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                DestroyImmediate(userPB.transform.GetChild(0).gameObject);
            }
            userPB.maxIndex = 0;

            count = userCW.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                DestroyImmediate(userCW.transform.GetChild(0).gameObject);
            }
            userCW.maxIndex = 0;

            count = userVideos.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                DestroyImmediate(userVideos.transform.GetChild(0).gameObject);
            }
            userVideos.maxIndex = 0;

            count = userCollect.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                DestroyImmediate(userCollect.transform.GetChild(0).gameObject);
            }
            userCollect.maxIndex = 0;
        }
    }
}
