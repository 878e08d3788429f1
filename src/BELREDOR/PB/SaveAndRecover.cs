/*
 * Restores an opened courseware into the main scene and reports the outcome through a UniRx
 * subject. Init creates the subject and hooks RecoverBook onto
 * CoursewareManager.OnOpenedCourseware; Release unhooks it and completes the subject. RecoverBook
 * loads all page textures, switches to the Main scene and runs RecoverBookAysnc, which rebuilds
 * thumbnails, the current page, effects, filter, music and elements. Its last step calls OnNext,
 * which the Init subscription turns into OnCoursewareSuccess. An empty page list calls OnError,
 * which reports the failure instead, and both paths clear IsCreateOrOpeningCM.
 */
using MEC;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
namespace BELREDOR.PB
{
    internal class SaveAndRecover : SingletonNotMono<SaveAndRecover>
    {
        public UniRx.Subject<string> onCoursewareCompleted;

        public void Init()
        {
            onCoursewareCompleted = new Subject<string>();
            CoursewareManager.OnOpenedCourseware += RecoverBook;
            onCoursewareCompleted.Subscribe((_) =>
            {
                OnCoursewareSuccess();
                CoursewareManager.IsCreateOrOpeningCM = false;
            }, (Exception err) =>
            {
                CoursewareManager.OnOpenCoursewareFailed(err.Message);
                CoursewareManager.IsCreateOrOpeningCM = false;
            });
        }

        public void Release()
        {
            CoursewareManager.OnOpenedCourseware -= RecoverBook;
            if (onCoursewareCompleted != null)
            {
                onCoursewareCompleted.OnCompleted();
            }
        }

        void RecoverBook(CoursewareModel cm, PageModel pm)
        {
            // A missing or empty page list fails the open through OnError, and nothing is loaded.
            if (cm.page_list == null || cm.page_list.data.Count == 0)
            {
                if (onCoursewareCompleted != null)
                {
                    onCoursewareCompleted.OnError(new Exception("Data is Null"));
                }
                return;
            }
            Timing.RunCoroutine(SingletonNotMono<LoadTexture>.Instance.LoadAllPageTexture(cm, pm,
                () =>
                {
                    // Scene loading and recovery start only after every page texture has finished
                    // loading.
                    OMScenesManager.LoadScene(EnumSceneType.Main, LoadSceneMode.Single);
                    Timing.RunCoroutine(RecoverBookAysnc(cm, pm));
                }));
        }

        IEnumerator<float> RecoverBookAysnc(CoursewareModel cm, PageModel pm)
        {
            // Polls each frame until the Main scene is current, because the scene load started in
            // RecoverBook may not have finished yet.
            while (OMScenesManager.CurrentScene != EnumSceneType.Main)
            {
                yield return 0;
            }
            Application.targetFrameRate = 60;
            DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Show();
            yield return 0;
            int index = 0;


            // Thumbnails are rebuilt in page_ids order, one per frame, and ids with no matching
            // page model are skipped. index grows inside the callback, so each thumbnail takes the
            // next position in the order its callback runs.
            for (int i = 0; i < cm.page_ids.Count; i++)
            {
                string tmpPageId = cm.page_ids[i];
                PageModel page = cm.page_list.data.Find(x => x.page_id.Equals(tmpPageId));
                if (page == null)
                {
                    continue;
                }
                yield return 0;
                SingletonNotMono<LThumManage>.Instance.Recover(page, (tran) =>
                {
                    LeftPageLayoutMenu.Instance.AddChild(tran, index, true);
                    index++;
                });
            }
            yield return 0;
            SingletonNotMono<LPageManage>.Instance.Recover(pm, () =>
              {
                  SingletonNotMono<LThumManage>.Instance.ActiveThum(pm);
                  CommandManager.Instance.SetCurrentComment(pm.page_id);
                  if (!string.IsNullOrEmpty(pm.effect_ids))
                  {
                      EffectServices.InitializeEffect((int code, string str) =>
                      {
                          EffectServices.SetEffect(pm.effect_ids);
                      });
                  }

                  LeftPageMenu.Instance.UnableAddBtn();

                  Singleton<LScroll>.Instance.OpenUI();

                  if (pm.sound_id != 0)
                  {
                      // The thumbnail's "Music" child is shown only when the page's sound id is
                      // not 0.
                      SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform.Find("Music").gameObject.SetActive(true);
                  }
                  else
                  {
                      SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform.Find("Music").gameObject.SetActive(false);
                  }

                  if (!string.IsNullOrEmpty(pm.filter))
                  {
                      // filter holds "name:value": "blur:0.5" takes FilterMenu's "blur" material
                      // and sets the value to 0.5, and an unparsable value gives 0. The material
                      // is copied, so the shared one from FilterMenu is left unchanged.
                      string[] strs = pm.filter.Split(":".ToCharArray());
                      Material material = FilterMenu.Instance.GetMaterial(strs[0]);
                      Material tmpMat = new Material(material);
                      FilterCamera filterCamere = GameObject.FindObjectOfType<FilterCamera>();
                      filterCamere.materal = tmpMat;
                      float value = 0;
                      float.TryParse(strs[1], out value);
                      filterCamere.SetFilerValue(value);
                  }
                  else
                  {
                      FilterCamera filterCamere = GameObject.FindObjectOfType<FilterCamera>();
                      // Without a filter, the camera gets a fresh material on the default UI
                      // shader.
                      filterCamere.materal = new Material(Shader.Find("BELREDOR/UI/Default"));
                  }
                  // The last argument is the result of is_play == 0, so a page with is_play 0
                  // passes true.
                  Singleton<CoursewareMusic>.Instance.ResetMusic(pm.sound_id, pm.sound_url, pm.volume, pm.is_play == 0);


                  // Completion is signalled only after the elements are recovered; OnNext then
                  // runs OnCoursewareSuccess through the Init subscription.
                  UnityAction callback = () =>
                  {
                      if (onCoursewareCompleted != null)
                      {
                          onCoursewareCompleted.OnNext("OK");
                      }
                  };
                  Timing.RunCoroutine(SingletonNotMono<LElementManage>.Instance.RecoverElement(pm, callback));
              });
        }

        static Action<Exception> coursewareFailed;

        static UnityAction showWithAnim;
        static UnityAction hideWithAnim;
        private void OnCoursewareSuccess()
        {
            LoadingScene loading = (DialogueManager.Instance.GetDialogue(EnumDialogue.LoadingScene) as LoadingScene);
            // Ends the loading animation towards the page rect's position with a 2048 by 1152
            // size. The first callback turns Bottom and LScroll out and the second turns them back
            // in, after which the loading and mask dialogues are hidden.
            loading.EndMove(Singleton<LpageCtrl>.Instance.PageRect.position, new Vector2(2048, 1152), () =>
            {
                Bottom.Instance.TurnNewOut();
                Singleton<LScroll>.Instance.TrunOut();

            }, () =>
            {
                Bottom.Instance.TurnIn();
                Singleton<LScroll>.Instance.TrunIn();

            });
            DialogueManager.Instance.HideDialogue(EnumDialogue.Loading);
            DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Hide();
            DialogueManager.CloseMask();
        }


    }
}
