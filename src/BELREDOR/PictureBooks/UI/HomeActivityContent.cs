/*
 * Builds the activity tab of the home screen. ActivitySpaceInit requests the current user's
 * activity model and instantiates item prefabs into three grids (templates, works, videos). It
 * wires the title button to the activity link and then selects the saved tab. A null model or a
 * failed request hides the activity tab and falls back to everyday. On user change,
 * OnUserChangeActivity reloads the model, reuses existing child items, and spins the refresh icon;
 * isRefeshing drops events that arrive during the spin.
 */
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using BELREDOR.PB;
using BELREDOR.Dialogue;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeActivityContent : MonoBehaviour
    {
        public GridAndLoop templatePB;
        public GridAndLoop activityPB;
        public GridAndLoop videoPB;
        public ScrollRect templateScroll;
        public ScrollRect activityScroll;
        public ScrollRect videoScroll;
        public GridAndLoop activityMorePB;
        /// <summary>
        /// 父类scroll，用来全部禁用
        /// </summary>
        public ScrollRect spaceScroll;
        public GameObject activityBtn;
        public GameObject activitySpace;
        public GameObject everydayBtn;
        public GameObject userBtn;
        public GameObject moreBtn;
        public GameObject videoMoreBtn;
        public Button titleBtn;
        public Transform refeshBtn;
        /// <summary>
        /// True while the refresh icon's three-second spin plays. This is tied to the tween, not to
        /// the request finishing.
        /// </summary>
        private bool isRefeshing;

        /// <summary>
        /// 活动页面初始化
        /// </summary>
        public void ActivitySpaceInit()
        {
            // Only fires the video request; both parts of the result are ignored here.
            ActivityServices.LoadActivityVideo(0, (state, count) =>
            {
            });
            // Added on every call to ActivitySpaceInit, while OnDestroy removes it once.
            UserServices.OnUserChanged += OnUserChangeActivity;

            // LoadHomeSpace runs in every outcome, so the tab is selected only after it is known
            // whether the activity tab exists.
            ActivityServices.LoadActivity(UserServices.UserId, model =>
            {
                if (model != null)
                {
                    LoadHomeSpace();
                    // Templates are fetched only when an activity model came back. Each one
                    // becomes a TemplatePBPrefab in templatePB, scrolled by templateScroll.
                    HomeServices.LoadTemplate(list =>
                    {
                        if (list != null)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/TemplatePBPrefab"), templatePB.transform);
                                go.GetComponent<RHomeItemTrigger>().Intialize(templateScroll, spaceScroll, list[i]);
                            }
                            templatePB.maxIndex = list.Count;
                            templatePB.gameObject.SetActive(true);
                        }

                    }, err =>
                    {
                    });

                    // The listener captures this model, so its link stays fixed;
                    // OnUserChangeActivity never rewires titleBtn. An empty activity_info makes
                    // the click do nothing.
                    titleBtn.onClick.AddListener(() =>
                    {
                        if (!string.IsNullOrEmpty(model.activity_info))
                        {
                            Application.OpenURL(model.activity_info);
                        }
                    });

                    if (model.work != null)
                    {
                        for (int i = 0; i < model.work.Count; i++)
                        {
                            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/ActivityPBPrefab"), activityPB.transform);
                            go.GetComponent<RHomeItemTrigger>().Intialize(activityScroll, spaceScroll, model.work[i]);
                        }

                        // "More" appears only past three items; for example, four works show it
                        // and three do not.
                        if (model.work.Count > 3)
                        {
                            moreBtn.SetActive(true);
                        }
                        // Tells the grid how many items it holds.
                        activityPB.maxIndex = model.work.Count;
                        activityPB.gameObject.SetActive(true);
                    }

                    if (model.video != null)
                    {
                        for (int i = 0; i < model.video.Count; i++)
                        {
                            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/ActivityPBPrefab"), videoPB.transform);
                            go.GetComponent<RHomeItemTrigger>().Intialize(videoScroll, spaceScroll, model.video[i]);
                        }

                        if (model.video.Count > 3)
                        {
                            videoMoreBtn.SetActive(true);
                        }
                        videoPB.maxIndex = model.video.Count;
                        videoPB.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // A saved Activity tab cannot be shown once the model is missing, so the saved
                    // tab switches to EveryDay before LoadHomeSpace selects it.
                    if (HomeServices.EnumHomeSpace == EnumHomeSpace.Activity)
                    {
                        HomeServices.EnumHomeSpace = EnumHomeSpace.EveryDay;
                    }
                    LoadHomeSpace();
                    activityBtn.SetActive(false);
                    activitySpace.SetActive(false);
                }

            }, err =>
            {
                // Same fallback as a null model, for a failed request.
                if (HomeServices.EnumHomeSpace == EnumHomeSpace.Activity)
                {
                    HomeServices.EnumHomeSpace = EnumHomeSpace.EveryDay;
                }
                LoadHomeSpace();
                activityBtn.SetActive(false);
                activitySpace.SetActive(false);
            });
        }

        private void OnDestroy()
        {
            UserServices.OnUserChanged -= OnUserChangeActivity;
        }

        public void OnUserChangeActivity(bool isLogin)
        {
            // Ignores user-change events while the previous refresh spin is still running.
            if (isRefeshing)
            {
                return;
            }
            isRefeshing = true;
            // Turns the icon −360° relative to its current angle over 1 s, three times, which
            // takes 3 s. The completion callback reopens refreshing.
            refeshBtn.DORotate(new Vector3(0, 0, -360), 1).SetRelative().SetLoops(3).OnComplete(() =>
            {
                isRefeshing = false;
            });
            ActivityServices.LoadActivity(UserServices.UserId, model =>
            {
                if (model != null)
                {
                    if (model.work != null)
                    {
                        // Creates only the shortfall. For example, with 2 existing children and 5
                        // works, 3 prefabs are added and then all 5 are initialised. New children
                        // are appended, so index i matches the i-th trigger.
                        if (model.work.Count > activityPB.transform.childCount)
                        {
                            int addCount = model.work.Count - activityPB.transform.childCount;
                            for (int i = 0; i < addCount; i++)
                            {
                                Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/ActivityPBPrefab"), activityPB.transform);
                            }
                        }
                        RHomeItemTrigger[] triggers = activityPB.transform.GetComponentsInChildren<RHomeItemTrigger>();
                        //如果减少则覆盖
                        for (int i = 0; i < model.work.Count; i++)
                        {
                            triggers[i].Intialize(activityScroll, spaceScroll, model.work[i]);
                        }
                        if (model.work.Count > 3)
                        {
                            moreBtn.SetActive(true);
                        }
                        activityPB.maxIndex = model.work.Count;
                        activityPB.enabled = true;
                    }

                    // Video rows follow the same reuse-and-append rule as the works above.
                    if (model.video != null)
                    {
                        if (model.video.Count > videoPB.transform.childCount)
                        {
                            int addCount = model.video.Count - videoPB.transform.childCount;
                            for (int i = 0; i < addCount; i++)
                            {
                                Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/ActivityPBPrefab"), videoPB.transform);
                            }
                        }
                        RHomeItemTrigger[] triggers = videoPB.transform.GetComponentsInChildren<RHomeItemTrigger>();
                        //如果减少则覆盖
                        for (int i = 0; i < model.video.Count; i++)
                        {
                            triggers[i].Intialize(videoScroll, spaceScroll, model.video[i]);
                        }

                        if (model.video.Count > 3)
                        {
                            videoMoreBtn.SetActive(true);
                        }
                        videoPB.maxIndex = model.video.Count;
                        videoPB.gameObject.SetActive(true);
                    }
                }
            }, err =>
            {
            });
        }


        /// <summary>
        /// Makes the saved tab's button visible and turns its toggle on. KindergartenSpace and
        /// other values change nothing.
        /// </summary>
        private void LoadHomeSpace()
        {
            switch (HomeServices.EnumHomeSpace)
            {
                case EnumHomeSpace.None:
                case EnumHomeSpace.EveryDay:
                    everydayBtn.SetActive(true);
                    everydayBtn.GetComponent<Toggle>().isOn = true;
                    break;
                case EnumHomeSpace.UserSpace:
                    userBtn.SetActive(true);
                    userBtn.GetComponent<Toggle>().isOn = true;
                    break;
                case EnumHomeSpace.Activity:
                    activityBtn.SetActive(true);
                    activityBtn.GetComponent<Toggle>().isOn = true;
                    break;
            }
        }
    }
}
