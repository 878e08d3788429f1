using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.Utils
{
    /// <summary>
    /// The page-note field that LScroll moves as a ticker. It is as wide as its text, and never
    /// narrower than at start (OriginalWidth). Selecting it while the ticker plays (isPlay) stops
    /// the ticker, so the note is edited as a single copy.
    /// </summary>
    public class LScrollInput : InputField
    {
        public bool isPlay;

        public float OriginalWidth { get; private set; }

        public new Graphic m_Placeholder
        {
            get { return placeholder; }
        }

        protected override void Awake()
        {
            base.Awake();
            OriginalWidth = ((RectTransform)transform).rect.width;
            onValueChanged.AddListener(value => ChanaeWidth());
        }

        public void ChanaeWidth()
        {
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(OriginalWidth, preferredWidth));
        }

        public void Init()
        {
            isPlay = false;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, OriginalWidth);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (isPlay)
            {
                LScroll.Instance.StopPlay();
            }
            base.OnSelect(eventData);
        }
    }
}
