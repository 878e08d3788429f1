/*
 * Opens a courseware in the PBReview scene when CoursewareManager raises OnReviewCourseware. It
 * first loads all page textures. It then loads the scene and, once that scene is current, shows a
 * mask, registers each page's thumbnail in page_ids order, builds the thumbnails, and restores the
 * page and then its elements. OnCoursewareCompleted ends each attempt: it clears the opening flag
 * and either reports failure or hides the mask and loading dialogues.
 */
using BELREDOR.Courseware;
using BELREDOR.Net.Json;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using BELREDOR.Misc;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace BELREDOR.PB
{
    class RecoverReview : SingletonNotMono<RecoverReview>
    {
        public RecoverReview()
        {
        }

        /// <summary>
        /// This Init hides the base Init instead of overriding it, so the singleton constructor
        /// does not run it. Callers must call Init to subscribe and Release to unsubscribe, and
        /// each extra call to Init adds another subscription.
        /// </summary>
        public void Init()
        {
            CoursewareManager.OnReviewCourseware += RecoverBook;
        }

        public void Release()
        {
            CoursewareManager.OnReviewCourseware -= RecoverBook;
        }

        private void RecoverBook(CoursewareModel cm, PageModel pm)
        {
            // A missing or empty page list ends the attempt at once with code -1.
            if (cm.page_list == null || cm.page_list.data.Count == 0)
            {
                OnCoursewareCompleted(-1, "Data is Null");
                return;
            }
            Timing.RunCoroutine(SingletonNotMono<LoadTexture>.Instance.LoadAllPageTexture(cm, pm, delegate
            {
                OMScenesManager.LoadScene(EnumSceneType.PBReview, LoadSceneMode.Single);
                // Started right after the scene load is requested; the coroutine polls until the
                // scene is reported as current.
                Timing.RunCoroutine(RecoverBookAysnc(cm, pm));
            }));
        }

        private IEnumerator<float> RecoverBookAysnc(CoursewareModel cm, PageModel pm)
        {
            while (OMScenesManager.CurrentScene != EnumSceneType.PBReview)
            {
                yield return 0f;
            }
            BELREDOR.Dialogue.DialogueManager.Instance.GetDialogue(BELREDOR.Dialogue.EnumDialogue.MaskDialogue).Show();
            yield return 0f;
            for (int i = 0; i < cm.page_ids.Count; i++)
            {
                string tmpPageId = cm.page_ids[i];
                // Each id takes the first page model that has that id; ids with no match are
                // skipped.
                PageModel tmpPageModel = cm.page_list.data.Find((PageModel x) => { return x.page_id.Equals(tmpPageId); });
                if (tmpPageModel != null)
                {
                    // One frame is yielded before each thumbnail, which spreads the work over
                    // frames.
                    yield return 0f;
                    SingletonNotMono<LReviewThumManage>.Instance.AddDicTexture(tmpPageModel.page_id, tmpPageModel.icon_url);
                }
            }
            yield return 0f;
            SingletonNotMono<LReviewThumManage>.Instance.AddGameObject();
            SingletonNotMono<LReviewPageManage>.Instance.Recover(pm, delegate
            {
                Singleton<LReviewpageCtrl>.Instance.EveryAfterOpenUI(pm);
                // Effects are set in their own callback; completion comes from element recovery
                // and does not wait for the effects.
                BELREDOR.Service.EffectServices.InitializeEffect((int code, string str) =>
                {
                    BELREDOR.Service.EffectServices.SetEffect(pm.effect_ids);
                });
                Timing.RunCoroutine(SingletonNotMono<LReviewElementManage>.Instance.RecoverElement(pm, delegate
                {
                    OnCoursewareCompleted(1, "OK");
                }));
            });
        }

        /// <summary>
        /// Yields each frame until both the image recovery and the text box recovery have called
        /// back once.
        /// </summary>
        private IEnumerator<float> RecoverBookElementAysnc(PageModel pm)
        {
            int n = 0;
            SingletonNotMono<LElementManage>.Instance.RecoverImage(pm.image_list, delegate
            {
                n++;
            });
            SingletonNotMono<LElementManage>.Instance.RecoverTextbox(pm.textbox_list, delegate
            {
                n++;
            });
            while (n < 2)
            {
                yield return 0f;
            }
        }

        private void OnCoursewareCompleted(int code, string msg)
        {
            CoursewareManager.IsCreateOrOpeningCM = false;
            // Codes other than -1, 0 and 1 only clear the flag.
            switch (code)
            {
                case -1:
                    CoursewareManager.OnOpenCoursewareFailed(msg);
                    break;
                case 0:
                case 1:
                    BELREDOR.Dialogue.DialogueManager.Instance.GetDialogue(BELREDOR.Dialogue.EnumDialogue.MaskDialogue).Hide();
                    BELREDOR.Dialogue.DialogueManager.Instance.HideDialogue(BELREDOR.Dialogue.EnumDialogue.Loading);
                    break;
            }
        }
    }
}
