/*
 * Shows the progress and outcome of a save. Show puts the panel in its busy state, with the
 * spinner object shown and both result objects hidden, and starts an endless rotation tween that
 * is kept in tweener. ShowDetail is called when the save finishes. It hides the spinner and kills
 * the tween, then shows the failure object for code -1, or the success object and a message naming
 * the destination for code 1.
 */
using DG.Tweening;
using BELREDOR.Courseware;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 保存状态对话框
    /// </summary>
    public class SaveDialogue : Dialogue
    {
        /// <summary>
        /// 读取特效物体
        /// </summary>
        public GameObject effectGo;

        /// <summary>
        /// 保存成功物体
        /// </summary>
        public GameObject successfulGo;

        /// <summary>
        /// 保存失败物体
        /// </summary>
        public GameObject failureGo;

        /// <summary>
        /// 保存状态文本
        /// </summary>
        public Text stateText;

        /// <summary>
        /// 转动效果
        /// </summary>
        public RectTransform effectRT;

        private Tweener tweener;

        /// <summary>
        /// 显示
        /// </summary>
        public override void Show()
        {
            base.Show();
            effectGo.gameObject.SetActive(true);
            if (successfulGo.activeInHierarchy)
            {
                successfulGo.SetActive(false);
            }

            if (failureGo.activeInHierarchy)
            {
                failureGo.SetActive(false);
            }

            effectRT.localRotation = Quaternion.identity;
            // Rotation is reset to identity first so every loop of the endless tween starts from
            // angle 0 and turns to -180.
            tweener = effectRT.DORotate(new Vector3(0, 0, -180), 1).SetLoops(-1);
        }


        public override void ShowDetail(int code, string msg)
        {
            if (effectGo.activeInHierarchy)
            {
                effectGo.SetActive(false);
            }

            // Killing and clearing the looping tween stops the spinner; the null check makes a
            // second ShowDetail call harmless.
            if (tweener != null)
            {
                tweener.Kill();
                tweener = null;
            }

            // Any other code, including 0, only stops the spinner and leaves both result objects
            // as Show set them.
            switch (code)
            {
                case -1:
                    if (successfulGo.activeInHierarchy)
                    {
                        successfulGo.SetActive(false);
                    }

                    if (!failureGo.activeInHierarchy)
                    {
                        failureGo.SetActive(true);
                    }

                    break;
                case 1:
                    if (!successfulGo.activeInHierarchy)
                    {
                        successfulGo.SetActive(true);
                    }

                    if (failureGo.activeInHierarchy)
                    {
                        failureGo.SetActive(false);
                    }

                    //保存到课件或绘本
                    stateText.text = $"已经保存到我的{(CoursewareManager.CoursewareType == 0 ? "课件" : "绘本")}";
                    break;
            }
        }
    }
}
