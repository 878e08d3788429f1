using BELREDOR.Courseware;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{

    /// <summary>
    /// 保存类型
    /// </summary>
    public class SelectedTypeDialogue : Dialogue
    {
        /// <summary>
        /// 绘本
        /// </summary>
        private const float PicPosX = -105;

        /// <summary>
        /// 课件
        /// </summary>
        private const float CouPosX = 305;

        /// <summary>
        /// 定位旗子
        /// </summary>
        public RectTransform flagRT;

        public override void Show()
        {
            base.Show();
            var rt = transform as RectTransform;
            // Zero offsets make the dialogue fill its anchors again after it was parented to the
            // canvas.
            rt.SetAnchor(0.0f, 0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// 0 课件 1 绘本
        /// </summary>
        public void OnTypeButtonClick(int type)
        {
            CoursewareManager.CoursewareType = type;
            // Types other than 0 and 1 are still stored in CoursewareType but leave the flag where
            // it is.
            if (type == 0)
            {
                flagRT.anchoredPosition = new Vector2(CouPosX, -30);
            }
            else if (type == 1)
            {
                flagRT.anchoredPosition = new Vector2(PicPosX, -30);
            }
        }

        public override void Operate()
        {
            base.Operate();
            // Confirming moves the flag back to the picture-book spot, 15 units lower than where a
            // click puts it.
            flagRT.anchoredPosition = new Vector2(PicPosX, -45);
        }
    }
}
