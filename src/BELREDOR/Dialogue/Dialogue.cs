/*
 * Base of the app's dialogs. Show resets the scale, activates the dialog and brings it to the
 * front. Hide, Operate and Close each deactivate it first and then pass their result to one
 * callback field. Only Close also closes the shared mask. Dispose clears that field before
 * destroying the object.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 对话框基类。Results go to onDialogueCompleted after the dialog has been hidden, so a
    /// callback may show it again.
    /// </summary>
    public abstract class Dialogue : MonoBehaviour
    {
        public UnityAction<EnumDialogueResult> onDialogueCompleted;

        /// <summary>
        /// 显示：激活、还原缩放并置于最前
        /// </summary>
        public virtual void Show()
        {
            transform.localScale = Vector3.one;
            gameObject.SetActive(true);
            // Being the last sibling makes it draw above the other children of its parent.
            transform.SetAsLastSibling();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            Report(EnumDialogueResult.Hide);
        }

        /// <summary>
        /// 确认：隐藏并回报 Operate
        /// </summary>
        public virtual void Operate()
        {
            gameObject.SetActive(false);
            Report(EnumDialogueResult.Operate);
        }

        /// <summary>
        /// 关闭：隐藏、关闭遮罩并回报 Close
        /// </summary>
        public virtual void Close()
        {
            gameObject.SetActive(false);
            // Hide and Operate leave the mask as it is, so only this path shuts it.
            DialogueManager.CloseMask();
            Report(EnumDialogueResult.Close);
        }

        /// <summary>
        /// The base ignores code and msg and only shows the dialog.
        /// </summary>
        public virtual void ShowDetail(int code, string msg)
        {
            Show();
        }

        /// <summary>
        /// The base only shows the dialog: msg, btnName and callBack are never used, so callBack is
        /// never called.
        /// </summary>
        public virtual void ShowDetail(string msg, UnityAction<bool> callBack, string btnName = null)
        {
            Show();
        }

        public void Dispose()
        {
            // Clearing the callback first means nothing reaches the old listener while Destroy
            // waits for the end of the frame.
            onDialogueCompleted = null;
            Destroy(gameObject);
        }

        private void Report(EnumDialogueResult result)
        {
            // With no listener set, the result is simply dropped.
            if (onDialogueCompleted != null)
            {
                onDialogueCompleted(result);
            }
        }
    }
}
