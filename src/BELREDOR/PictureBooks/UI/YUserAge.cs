/*
 * Opens and closes a birthday picker. Closing writes the date found at list position 1 of each
 * YTimeControl column into userAge as "year/month/day", then asks the SetPerson dialogue to apply
 * it.
 */
using DG.Tweening;
using BELREDOR.Dialogue;
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{
    public class YUserAge : MonoBehaviour
    {
        [SerializeField] private RectTransform ageChange;
        [SerializeField] private Text userAge;
        [SerializeField] private YTimeControl timeControl;
        [SerializeField] private RectTransform mask;
        private bool isOpen = false;

        /// <summary>
        /// Toggles: the first call opens the picker and the next closes it through MaskClick.
        /// </summary>
        public void UserAgeChose()
        {
            if (!isOpen)
            {
                ageChange.DOScaleY(1, 0.2f);
                mask.gameObject.SetActive(true);
                isOpen = true;
            }
            else
            {
                MaskClick();
            }

        }

        public void MaskClick()
        {
            // The guard keeps a close while already closed from rewriting the text or calling the
            // dialogue again.
            if (isOpen)
            {
                ageChange.DOScaleY(0, 0.2f);
                mask.gameObject.SetActive(false);
                userAge.text = timeControl.yearList[1].GetComponent<Text>().text + "/" + timeControl.monthList[1].GetComponent<Text>().text + "/" + timeControl.dayList[1].GetComponent<Text>().text;
                isOpen = false;
                var dialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson) as SetPersonDialogue;
                dialogue.MidifyUserBirthday();
            }

        }
    }
}
