/*
 * Error prompt driven by ShowDetail codes: -1 opens the mask, activates the dialogue and shows msg
 * as the title; 0 only relabels the button; other codes do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class ShowErrorDialogue : Dialogue
    {
        [SerializeField]
        private Text title;

        [SerializeField]
        private Text btnText;

        public override void ShowDetail(int code, string msg)
        {
            if (code == -1)
            {
                DialogueManager.OpenMask();
                gameObject.SetActive(true);
                title.text = msg;
            }
            else if (code == 0)
            {
                btnText.text = msg;
            }
        }
    }
}
