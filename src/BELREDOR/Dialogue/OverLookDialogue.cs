/*
 * Exceeded-limit dialogue; Operate does not close it but opens the parental lock with operType
 * OverLook, and a correct answer there turns off the time lock and closes this dialogue.
 */
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 超出消费限制
    /// </summary>
    public class OverLookDialogue : Dialogue
    {
        public override void Show()
        {
            base.Show();
            (transform as RectTransform).SetAnchor(0, 0, 0, 0);
        }

        public override void Operate()
        {
            ParentalLockDialogue parentalLock= DialogueManager.Instance.GetDialogue(EnumDialogue.ParentalLock) as ParentalLockDialogue;
            parentalLock.operType=LockOperType.OverLook;
            parentalLock.Show();
        }
    }
}
