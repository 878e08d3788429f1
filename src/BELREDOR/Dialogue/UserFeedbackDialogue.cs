/*
 * Feedback form: Start wires input validation and the anonymous toggle, and each edit re-checks
 * whether the submit button may be enabled. Named feedback needs content, a name and a valid phone
 * number; anonymous feedback needs only content and leaves out the contact fields. Toggling
 * anonymity hides the contact block and animates the submit button and the form height between two
 * layouts. Submitting sends the model, shows a success view and hides the panel one second later
 * without waiting for a reply.
 */
using DG.Tweening;
using BELREDOR.PB;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    // 用户反馈面板
    public class UserFeedbackDialogue : Dialogue
    {
        public Toggle anonymousToggle;
        public Toggle[] toggles;
        public RawImage[] togglesImage;
        public Texture selectTex;
        public Texture unSelectTex;
        /// <summary>
        /// Holds the starting y of userDataRect (index 0) and submitRect (index 1), captured in
        /// Start; the anonymous toggle moves submitRect between them.
        /// </summary>
        private float[] anchPosY;

        public RectTransform userDataRect;
        public RectTransform submitRect;
        public RectTransform feedbackRect;

        public GameObject sucessObj;
        public GameObject opitonsObj;

        public InputField feedBackContent;
        public InputField userName;
        public InputField userPhone;
        public InputField userEmail;
        
        private int type;
        private bool anonymous;

        private void Start()
        {
            RectTransform panel = transform as RectTransform;
            panel.SetAnchor(0, 0, 0, 0);
            // Content and name edits only re-check the submit button; the phone and email handlers
            // validate first.
            feedBackContent.onEndEdit.AddListener(str => { submitBtnInterCheck(); });
            userName.onEndEdit.AddListener(str => { submitBtnInterCheck(); });
            userPhone.onEndEdit.AddListener(str =>
            {
                // An invalid phone is cleared and reported through the Recommend dialogue with
                // code 1 and is not re-checked; an empty phone is neither reported nor re-checked.
                if (!string.IsNullOrEmpty(str))
                {
                    if (!UserServices.IsTelephone(str))
                    {                        
                        userPhone.text = string.Empty;
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.Recommend);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.Recommend, 1, "请输入正确的手机号码");
                    }
                    else
                    {
                        submitBtnInterCheck();
                    }
                }

            });
            userEmail.onEndEdit.AddListener(str =>
            {
                // Email is optional: only a non-empty invalid address is cleared and reported, and
                // email never affects whether submit is enabled.
                if (!string.IsNullOrEmpty(str) && !UserServices.IsEmail(str))
                {                    
                    userEmail.text = string.Empty;
                    DialogueManager.Instance.OpenDialogue(EnumDialogue.Recommend);
                    DialogueManager.Instance.ShowDetail(EnumDialogue.Recommend, 1, "请输入正确的邮箱格式");                    
                }
                    
            });
            // Since anonymous starts false, these are the named layout's positions; going
            // anonymous moves the submit button up into the contact block's slot.
            anchPosY = new float[] { userDataRect.anchoredPosition.y, submitRect.anchoredPosition.y };
            anonymousToggle.onValueChanged.AddListener(on => { OnAnonymousToggleClick(); });
        }

        public override void Show()
        {
            base.Show();
            // Each Show disables submit and clears the content, but keeps the contact fields, type
            // and anonymity from the last use.
            submitRect.GetComponent<Button>().interactable = false;
            feedBackContent.text = string.Empty;
            if(!opitonsObj.activeSelf)
            {
                opitonsObj.SetActive(true);
            }
        }

        public void OnFeedTypeToggleClick(int index)
        {
            // Each type toggle updates its own icon; type changes only when a toggle turns on, so
            // turning one off keeps the last chosen index.
            togglesImage[index].texture = toggles[index].isOn ? selectTex : unSelectTex;
            if (toggles[index].isOn)
            {
                type = index;
            }
        }

        public void OnBlankClick()
        {
            // Also the target of the delayed Invoke after submit, which both hides the panel and
            // resets the success view.
            Hide();
            if(sucessObj.activeSelf)
            {
                sucessObj.SetActive(false);
            }
        }

        public void OnSubmitBtnClick()
        {
            FeedbackModel feedbackModel = new FeedbackModel();
            feedbackModel.content = feedBackContent.text;
            feedbackModel.user_id = BELREDOR.Service.UserServices.UserId;
            // Contact fields are copied only when not anonymous; user_id is sent in both cases.
            if (!anonymous)
            {                
                feedbackModel.mobile = userPhone.text;
                feedbackModel.user_name = userName.text;                
                feedbackModel.email = userEmail.text;
            }
            feedbackModel.type = type;
            // The reply callback is empty, so the success view appears whatever the result.
            SystemServices.Feedback(feedbackModel, (int code, string str) => {});
            sucessObj.SetActive(true);
            opitonsObj.SetActive(false);
            // Invoke looks the method up by name, so renaming OnBlankClick stops this call from
            // finding it.
            Invoke("OnBlankClick",1);
        }

        public void OnAnonymousToggleClick()
        {
            // Flips a local flag instead of reading the toggle's isOn, so it relies on each value
            // change arriving here exactly once.
            anonymous = !anonymous;
            anonymousToggle.GetComponentInChildren<RawImage>().texture = anonymous ? selectTex : unSelectTex;
            userDataRect.gameObject.SetActive(!anonymous);
            float offetY;
            float sizeY;
            // Example: with a form 600 high and a contact block 200 high, going anonymous targets
            // a height of 400, and going back adds 200 to the current height for 600.
            if (anonymous)
            {
                offetY = anchPosY[0];                
                sizeY = feedbackRect.rect.height - userDataRect.rect.height;
            }
            else
            {
                offetY = anchPosY[1];
                sizeY = feedbackRect.rect.height + userDataRect.rect.height;
            }
            submitRect.DOAnchorPosY(offetY, 0.2f);
            feedbackRect.DOSizeDelta(new Vector2(feedbackRect.sizeDelta.x, sizeY), 0.2f);
            submitBtnInterCheck();
        }

        private void submitBtnInterCheck()
        {
            bool canSubmit= !string.IsNullOrEmpty(feedBackContent.text);
            if (!anonymous)
            {
                // IsTelephone checks the phone text as it stands, so an empty phone blocks submit
                // when not anonymous.
                canSubmit &= !string.IsNullOrEmpty(userName.text) && UserServices.IsTelephone(userPhone.text);
            }
            submitRect.GetComponent<Button>().interactable = canSubmit;
        }
    }
}
