/*
 * Toast-style notice: ShowDetail ignores the code, shows msg, fades the text and background in
 * over 0.2 s and shakes the panel. IEHide then waits two seconds and fades both out. When the
 * background fade completes, it clears the text and hides the dialogue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELREDOR.Dialogue
{
    public class UserRecommendDialogue : Dialogue
    {
        [SerializeField]
        private Texture userTexture;

        [SerializeField]
        private Text recommendText;

        [SerializeField]
        private RawImage dialogueBg;

        public override void ShowDetail(int code, string msg)
        {
            Show();
            dialogueBg.texture = userTexture;
            recommendText.text = msg;
            recommendText.DOFade(1, 0.2f);
            dialogueBg.DOFade(1, 0.2f);
            transform.DOShakePosition(0.5f, 10, 10, 90, false, true);
            StartCoroutine(IEHide());
        }

        private IEnumerator IEHide()
        {
            yield return new WaitForSeconds(2);
            recommendText.DOFade(0, 0.2f);
            dialogueBg.DOFade(0, 0.2f).OnComplete(() =>
            {
                recommendText.text = string.Empty;
                Hide();
            });
        }
    }
}
