/*
 * Prompt whose ShowDetail ignores the code, opens the mask, activates itself and shows msg as its
 * title.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class UserDeleteDialogue : Dialogue
    {
        [SerializeField]
        private Text title;

        public override void ShowDetail(int code, string msg)
        {
            DialogueManager.OpenMask();
            gameObject.SetActive(true);
            title.text = msg;
        }

    }
}
