using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// 活动视频的投票按钮：显示票数，允许投票时点击投一票并通知调用方
    /// </summary>
    public class RItemVoteTrigger : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Text voteNumText;

        private ActivityVideoModel model;
        private bool canVote;
        private UnityAction onVote;

        public void InitVoteBtn(ActivityVideoModel model, bool canVote, UnityAction onVote)
        {
            this.model = model;
            this.canVote = canVote;
            this.onVote = onVote;
            OnVoteUIChange();
        }

        /// <summary>
        /// Shows the vote count of the model this button was set up with.
        /// </summary>
        public void OnVoteUIChange()
        {
            voteNumText.text = model.vote_num.ToString();
        }

        /// <summary>
        /// One vote per setup: the button stops counting after it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (canVote)
            {
                canVote = false;
                model.vote_num++;
                OnVoteUIChange();
                onVote?.Invoke();
            }
        }
    }
}
