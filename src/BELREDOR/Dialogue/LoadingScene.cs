/*
 * Zooms an image from a given screen rectangle up to full screen before a load, then shrinks it
 * back. SetDetail places the image and starts StartMove, which chains two tweens. The first
 * centres the image and the second grows it to the screen size in canvas units. After that, the
 * loading object is shown and startAction runs. EndMove reverses the zoom.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class LoadingScene : Dialogue
    {
        [SerializeField] private RawImage rawImage;
        [SerializeField] private RectTransform rect;
        [SerializeField] private GameObject longIng;
        [SerializeField] private RectTransform selfRectTransform;
        Canvas DialogueCanvas;
        /// <summary>
        /// Set by SetDetail; EndMove plays its animation only after SetDetail has run.
        /// </summary>
        bool isStart = false;

        /// <summary>
        /// 从小到大显示
        /// </summary>
        /// <param name="pos">屏幕中间坐标</param>
        /// <param name="size">大小</param>
        /// <param name="t2d">图片</param>
        /// <param name="startAction">启动加载</param>
        public void SetDetail(Vector3 pos, Vector2 size, Texture t2d, UnityAction startAction)
        {
            isStart = true;
            // Last among the dialog canvas's children, so the zoom covers the other dialogs.
            transform.SetAsLastSibling();
            transform.localScale = Vector3.one;
            selfRectTransform.SetAnchor(0, 0, 0, 0);

            // On an overlay canvas, the world position equals screen pixel coordinates.
            rect.position = pos;
            rect.sizeDelta = size;
            rawImage.texture = t2d;
            gameObject.SetActive(true);
            StartMove(startAction);

            // The canvas is found by the name DialogueManager gives it. It is read only inside
            // StartMove's delayed tween callback, so assigning it after StartMove still comes
            // before it is used.
            DialogueCanvas = GameObject.Find("Dialogue Canvas").GetComponent<Canvas>();
        }

        void StartMove(UnityAction action)
        {
            rect.DOAnchorPos(Vector3.zero, 0.3f).OnComplete(
                () =>
                {
                    // Screen pixels divided by the canvas scale factor give canvas units; a
                    // 1024x768 screen at scale factor 0.5 gives a target size of 2048x1536.
                    rect.DOSizeDelta(new Vector2(Screen.width / DialogueCanvas.scaleFactor, Screen.height / DialogueCanvas.scaleFactor), 0.5f).OnComplete(
                        () =>
                        {
                            longIng.SetActive(true);
                            if (action != null)
                            {
                                action();
                            }
                        });
                });
        }

        /// <summary>
        /// 从大到小隐藏
        /// </summary>
        public void EndMove(Vector3 pos, Vector2 size, UnityAction Startcallback, UnityAction callback)
        {
            // The move and shrink both take 0.5 seconds and run together. Startcallback fires at
            // once, while callback runs only after the shrink ends and the object is deactivated.
            // Without a prior SetDetail, the object is just hidden and neither callback runs.
            if (isStart)
            {
                rect.DOMove(pos, 0.5f);
                longIng.SetActive(false);
                if (Startcallback != null)
                {
                    Startcallback();
                }
                rect.DOSizeDelta(size, 0.5f).OnComplete(
                    () =>
                    {
                        gameObject.SetActive(false);
                        if (callback != null)
                        {
                            callback();
                        }
                    });
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
