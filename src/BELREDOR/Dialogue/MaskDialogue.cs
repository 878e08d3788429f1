/*
 * Mask dialogue whose only behaviour is calling SetAnchor(0, 0, 0, 0) on its RectTransform after
 * the base Show.
 */
using BELREDOR.PB;
using UnityEngine;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 遮罩弹窗
    /// </summary>
    public class MaskDialogue : Dialogue
    {
        public override void Show()
        {
            base.Show();
            (transform as RectTransform).SetAnchor(0, 0, 0, 0);
        }
    }
}
