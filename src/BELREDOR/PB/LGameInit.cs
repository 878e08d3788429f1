/*
 * Creates a persistent object when the game starts, initialises the sound manager, and from its
 * Update drives LFram's frame-position sync on every frame. When Unity reports low memory, it
 * calls the texture pool's ClearMemery, destroys idle pooled objects and calls
 * CommandManager.Clear. The old region holds a save-on-low-memory dialogue: ShowLowMemoryUI saves
 * the page and the courseware and reports the result. OnHandleUI, called with the user's choice,
 * retries the save, stops listening or quits, going by the save result kept in Code.
 */
using BELREDOR.Misc;
using BELREDOR.Service;
using UnityEngine;

namespace BELREDOR.PB
{
    public class LGameInit : MonoBehaviour
    {
        /// <summary>
        /// Without arguments this attribute runs Run once, after the first scene has loaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Run()
        {
            GameObject gameObj = new GameObject("LGameObejct");
            LGameInit init = gameObj.GetComment<LGameInit>();
            init.Init();
            Singleton<SoundManager>.Instance.Intial();
        }

        private void Init()
        {
            // Passing the component keeps its whole GameObject across scene loads, so this Update
            // keeps running.
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            // Subscribed in Start, so a low-memory warning that arrives before the first frame is
            // not handled here.
            Application.lowMemory += LowMemory;
        }

        private void Update()
        {
            // With a 0.01 s interval, at 60 fps each frame adds about 0.0167 s and passes it, so
            // frames move every frame; some frames are skipped only above 100 fps.
            SingletonNotMono<LFram>.Instance.Update(Time.deltaTime, 0.01f);
        }

        /// <summary>
        /// 低内存
        /// </summary>
        private void LowMemory()
        {
            Debug.LogError("运行内存不足");
            SingletonNotMono<LtextureResourePool>.Instance.ClearMemery();
            // Only idle objects held in the pool are destroyed; objects currently in use, such as
            // live frames, stay.
            LGameobjectPool.Instance.Clear();//清理页面内存
            CommandManager.Instance.Clear();//清理命令
        }

        #region old
        /// <summary>
        /// Result code of the last save; -1 means the save failed.
        /// </summary>
        private int Code;

        /// <summary>
        /// 显示 自动保存 
        /// </summary>
        private void ShowLowMemoryUI()
        {
            BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(BELREDOR.Dialogue.EnumDialogue.LowMemory, OnHandleUI);
            BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(BELREDOR.Dialogue.EnumDialogue.LowMemory, 0, "内存占用过高，开始自动保存！");
            Singleton<LpageCtrl>.Instance.Save();
            BELREDOR.Courseware.CoursewareManager.SaveCoursewareWithPage((int _code, string msg) =>
            {
                Code = _code;
                if (Code != -1)
                {
                    BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(BELREDOR.Dialogue.EnumDialogue.LowMemory, 0, "自动保存完成，退出程序或忽略提示！");
                }
                else
                {
                    BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(BELREDOR.Dialogue.EnumDialogue.LowMemory, -1, "自动保存失败，退出程序或重试！");
                }
            });
        }

        /// <summary>
        /// 对保存后的处理
        /// </summary>
        /// <param name="enumDialogueResult"></param>
        private void OnHandleUI(BELREDOR.Dialogue.EnumDialogueResult enumDialogueResult)
        {
            switch (enumDialogueResult)
            {
                case BELREDOR.Dialogue.EnumDialogueResult.Hide:
                    // After a successful save, hiding the dialogue stops listening for low-memory
                    // warnings; after a failed one, it retries the save.
                    if (Code != -1)
                    {
                        //忽略
                        Application.lowMemory -= LowMemory;
                    }
                    else
                    {
                        BELREDOR.Courseware.CoursewareManager.SaveCoursewareWithPage((int code, string msg) =>
                        {
                            Code = code;
                            if (Code != -1)
                            {
                                BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(BELREDOR.Dialogue.EnumDialogue.LowMemory, 0, "自动保存完成，退出程序或忽略提示！");
                            }
                            else
                            {
                                // The dialogue is reopened with this same handler, so the user can
                                // retry again or quit.
                                BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(BELREDOR.Dialogue.EnumDialogue.LowMemory, OnHandleUI);
                                BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(BELREDOR.Dialogue.EnumDialogue.LowMemory, -1, "自动保存失败，退出程序或重试！");
                            }
                        });
                    }
                    break;
                case BELREDOR.Dialogue.EnumDialogueResult.Operate:
                    Application.Quit();
                    break;
                case BELREDOR.Dialogue.EnumDialogueResult.Close:
                    Application.Quit();
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
