/*
 * Shows a short message panel: ShowDetail sets the text, fades text and background in and shakes
 * the panel, then either hides it after a delay (code 0) or waits for the close button (code 1).
 * Both hide paths fade the background out and call Hide only once that fade completes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 请求完毕对话框
    /// </summary>
    public class RecommendDialogue : Dialogue
    {
        /// <summary>
        /// 推荐语句
        /// </summary>
        [SerializeField]
        private Text recommendText;

        [SerializeField] private RawImage dialogueBg;

        [SerializeField] private GameObject closeBtn;

        private void Start()
        {
            // Zero offsets make the dialogue fill its anchors again after it was parented to the
            // canvas.
            var rt = transform as RectTransform;
            rt.SetAnchor(0.0f, 0.0f, 0.0f, 0.0f);
        }

        public override void ShowDetail(int code, string msg)
        {
            recommendText.text = msg;
            recommendText.DOFade(1.0f, 0.2f);
            dialogueBg.DOFade(1.0f, 0.2f);
            transform.DOShakePosition(0.5f, 10, 10, 90, false, true);
            // Codes other than 0 and 1 leave the panel shown with no timer and no close button.
            switch (code)
            {
                case 0:
                    StartCoroutine(IEHide());
                    break;
                case 1:
                    closeBtn.SetActive(true);
                    break;
            }
        }

        private IEnumerator IEHide()
        {
            yield return new WaitForSeconds(2.0f);
            // The text is cleared at once and only the background fades; OnCloseBtnClick instead
            // fades the text as well and clears it after the fade.
            recommendText.text = string.Empty;
            dialogueBg.DOFade(0.0f, 0.2f).OnComplete(() => { Hide(); });
        }

        /// <summary>
        /// 手动点击隐藏
        /// </summary>
        public void OnCloseBtnClick()
        {
            closeBtn.SetActive(false);
            recommendText.DOFade(0.0f, 0.2f);
            dialogueBg.DOFade(0.0f, 0.2f).OnComplete(() =>
            {
                recommendText.text = string.Empty;
                Hide();
            });
        }
    }
}
