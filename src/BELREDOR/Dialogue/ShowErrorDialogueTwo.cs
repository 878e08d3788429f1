/*
 * Two-button confirm prompt: SetDetail stores the OK and quit callbacks and fills the texts, and
 * each button runs its callback, if any, before hiding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BELREDOR.Dialogue
{
    public class ShowErrorDialogueTwo : Dialogue
    {
        public List<Text> textList;

        private UnityAction OkActive;
        private UnityAction QuitActive;

        public void OkObClik()
        {
            if (OkActive != null)
            {
                OkActive.Invoke();
            }
            Hide();
        }

        public void QuitObClik()
        {
            if (QuitActive != null)
            {
                QuitActive.Invoke();
            }
            Hide();
        }

        public void SetDetail(UnityAction okAction, UnityAction quitAction, params string[] strings)
        {
            // Clearing first means each SetDetail replaces the earlier callbacks rather than
            // adding to them; a null action leaves that button with nothing to invoke.
            OkActive = null;
            QuitActive = null;
            OkActive += okAction;
            QuitActive += quitAction;
            // Strings fill textList in order, so there must be no more strings than Text entries.
            for (int i = 0; i < strings.Length; i++)
            {
                textList[i].text = strings[i];
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

    }
}
