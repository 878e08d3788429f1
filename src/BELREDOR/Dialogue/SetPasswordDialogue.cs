/*
 * Drives a two-mode password panel. ShowDetail(0) shows the change form, which uses fields 0–2
 * (old, new, repeat). ShowDetail(1) shows the reset form, which uses fields 3–5 (new, repeat, SMS
 * code) and the current user's phone. FinishClick validates the active mode's fields, calls
 * UserServices, reports errors through the UserRecommend dialogue, and calls Operate on success.
 * SetCode requests an SMS code and runs a 60-second countdown on the code button, which a
 * successful reset stops early. On mobile, tapping a field raises the input block, and
 * MoveDownInput lowers it after three distinct fields were tapped.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using BELREDOR.Misc;
using BELREDOR.Service;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class SetPasswordDialogue : Dialogue
    {
        /// <summary>
        /// 修改密码dialogue
        /// </summary>
        public SetPwdState pwdState;

        /// <summary>
        /// Shown only in reset mode, while thirdRect is shown only in change mode.
        /// </summary>
        [SerializeField] private RectTransform fourthRect;

        [SerializeField] private RectTransform thirdRect;

        [SerializeField] private RectTransform finishBtn;

        /// <summary>
        /// 忘记密码按钮
        /// </summary>
        [SerializeField] private Button ForgetBtn;

        /// <summary>
        /// 手机号
        /// </summary>
        [SerializeField] private Text userPhone;

        /// <summary>
        /// 验证码
        /// </summary>
        [SerializeField] private Button codeBtn;

        /// <summary>
        /// pwd输入框
        /// </summary>
        [SerializeField] public InputField[] fields;

        /// <summary>
        /// 清空按钮
        /// </summary>
        [SerializeField] private Button[] buttons;

        /// <summary>
        /// 输入框物体
        /// </summary>
        [SerializeField] private RectTransform inputRect;

        /// <summary>
        /// The finish button's scene Y, captured in Awake, so each mode places the button relative
        /// to it rather than to an earlier shift.
        /// </summary>
        private float finishPosY;

        private CoroutineHandle countDownCor;

        /// <summary>
        /// True while inputRect is raised; set by MoveUpInput and cleared only by MoveDownInput.
        /// </summary>
        private bool isUp = false;
        /// <summary>
        /// Seconds left on the code button; counts down from 60 and is set back to 60 when the
        /// countdown ends or a reset succeeds.
        /// </summary>
        private float loginTime = 60;

        /// <summary>
        /// Distinct fields tapped since the block was raised; the block is lowered only when this
        /// holds exactly three.
        /// </summary>
        private List<InputField> tappedFields = new List<InputField>();

        private void Awake()
        {
            finishPosY = finishBtn.localPosition.y;
            foreach (var field in fields)
            {
                // AddTo ties each click subscription to its field's GameObject, which disposes it
                // when that object is destroyed. Each lambda captures its own loop field.
                field.OnPointerClickAsObservable().Subscribe((_) => { MoveUpInput(field); }).AddTo(field);
            }
        }

        /// <summary>
        /// Overload of the base ShowDetail that takes only the mode and opens the dialogue itself
        /// through base.Show.
        /// </summary>
        public void ShowDetail(int code)
        {
            base.Show();
            var rt = transform as RectTransform;
            rt.SetAnchor(0.0f, 0.0f, 0.0f, 0.0f);
            if (code == 0)
            {
                pwdState = SetPwdState.ChangePwd;
                fourthRect.gameObject.SetActive(false);
                thirdRect.gameObject.SetActive(true);
                ForgetBtn.gameObject.SetActive(true);
                finishBtn.localPosition = new Vector3(finishBtn.localPosition.x, finishPosY, 0);
                fields[0].text = string.Empty;
                fields[1].text = string.Empty;
                fields[2].text = string.Empty;
            }
            else if (code == 1)
            {
                pwdState = SetPwdState.ResetPwd;
                userPhone.text = UserServices.CurrentUser.phone;
                fourthRect.gameObject.SetActive(true);
                thirdRect.gameObject.SetActive(false);
                ForgetBtn.gameObject.SetActive(false);
                // The reset form has one more row, so the button moves down by half its own
                // height. For example, finishPosY -200 with height 80 gives -240.
                finishBtn.localPosition =
                    new Vector3(finishBtn.localPosition.x, finishPosY - finishBtn.rect.height / 2, 0);
                fields[5].text = string.Empty;
                fields[3].text = string.Empty;
                fields[4].text = string.Empty;
            }

            // Pairs buttons[i] with fields[i], so there must be no more buttons than fields.
            // Fields just emptied hide their clear buttons, and others stay visible while they
            // hold text.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (string.IsNullOrEmpty(fields[i].text))
                {
                    buttons[i].gameObject.SetActive(false);
                }
                else
                {
                    buttons[i].gameObject.SetActive(true);
                }
            }
        }

        public void ForgetBtnClick()
        {
            var loginDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
            loginDialogue.forgetpwdType = ForgetpwdType.ChangeSetpwd;
            loginDialogue.SetPwd();
            loginDialogue.phoneNum.text = UserServices.CurrentUser.phone;
        }

        public void FinishClick()
        {
            switch (pwdState)
            {
                case SetPwdState.ChangePwd:
                    // The old password in fields[0] is not checked here; the server result decides
                    // it.
                    if (UserServices.IsPassword(fields[1].text) && UserServices.IsPassword(fields[2].text) &&
                        fields[1].text == fields[2].text)
                    {
                        UserServices.ChangePassword(UserServices.CurrentUser.phone, fields[0].text, fields[1].text,
                            fields[2].text, (code, result) =>
                            {
                                var recommend =
                                    DialogueManager.Instance.GetDialogue(EnumDialogue.UserRecommend) as
                                        UserRecommendDialogue;
                                // Success shows a confirmation and calls Operate; any other code
                                // shows the server's message.
                                if (code == 0)
                                {
                                    recommend.ShowDetail(0, "修改密码成功");
                                    Operate();
                                }
                                else
                                {
                                    recommend.ShowDetail(0, result);
                                }
                            });
                    }
                    else
                    {
                        var pwdRecomDialogue =
                            DialogueManager.Instance.GetDialogue(EnumDialogue.UserRecommend) as UserRecommendDialogue;
                        pwdRecomDialogue.ShowDetail(0, "输入错误");
                    }

                    break;
                case SetPwdState.ResetPwd:
                    // Reset requires a valid SMS code plus two valid, equal passwords.
                    if (UserServices.IsCode(fields[5].text) && UserServices.IsPassword(fields[3].text) &&
                        UserServices.IsPassword(fields[4].text) && fields[3].text == fields[4].text)
                    {
                        UserServices.ResetPassword(UserServices.CurrentUser.phone, fields[3].text, fields[4].text,
                            fields[5].text,
                            (code, result) =>
                            {
                                if (code == 0)
                                {
                                    // A successful reset stops the running countdown and restores
                                    // the code button at once instead of waiting for zero.
                                    Timing.KillCoroutines(countDownCor);
                                    loginTime = 60;
                                    codeBtn.interactable = true;
                                    codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
                                    Operate();
                                }
                                else
                                {
                                    var pwdRecomDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.UserRecommend) as UserRecommendDialogue;
                                    pwdRecomDialogue.ShowDetail(0, result);
                                }
                            });
                    }
                    else
                    {
                        var pwdRecomDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.UserRecommend) as UserRecommendDialogue;
                        pwdRecomDialogue.ShowDetail(0, "修改密码失败");
                    }

                    break;
            }
        }

        public void SetCode()
        {
            UserServices.SendSMSCode(userPhone.text, 3, (code, result) =>
            {
                // The countdown starts whatever code the callback receives.
                countDownCor = Timing.Instance.RunCoroutineOnInstance(SetCountDown());
            });
        }

        /// <summary>
        /// Trace: with loginTime 60, the first pass shows 59 and waits one second. After 60 passes
        /// loginTime is 0, the loop ends and the button is restored. Float steps of 1 from 60 stay
        /// exact, so the zero test matches.
        /// </summary>
        private IEnumerator<float> SetCountDown()
        {
            while (loginTime > 0)
            {
                loginTime -= 1;
                codeBtn.interactable = false;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = loginTime.ToString() + "s后重试";
                yield return Timing.WaitForSeconds(1);
            }

            if (loginTime == 0)
            {
                loginTime = 60;
                codeBtn.interactable = true;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
            }
        }

        /// <summary>
        /// Clearing a field here does not hide its clear button; the matching *Active method sets
        /// that from the field text.
        /// </summary>
        public void DeleteOldpwd()
        {
            fields[0].text = string.Empty;
        }

        public void DeleteNewpwd()
        {
            fields[1].text = string.Empty;
        }

        public void DeleteReNewpwd()
        {
            fields[2].text = string.Empty;
        }

        public void DeleteSetpwd()
        {
            fields[3].text = string.Empty;
        }

        public void DeleteReSetpwd()
        {
            fields[4].text = string.Empty;
        }

        /// <summary>
        /// Each *Active method shows the clear button for its field only while that field has text.
        /// </summary>
        public void OldpwdActive()
        {
            if (string.IsNullOrEmpty(fields[0].text))
            {
                buttons[0].gameObject.SetActive(false);
            }
            else
            {
                buttons[0].gameObject.SetActive(true);
            }
        }

        public void NewpwdActive()
        {
            if (string.IsNullOrEmpty(fields[1].text))
            {
                buttons[1].gameObject.SetActive(false);
            }
            else
            {
                buttons[1].gameObject.SetActive(true);
            }
        }

        public void ReNewpwdActive()
        {
            if (string.IsNullOrEmpty(fields[2].text))
            {
                buttons[2].gameObject.SetActive(false);
            }
            else
            {
                buttons[2].gameObject.SetActive(true);
            }
        }

        public void PwdActive()
        {
            if (string.IsNullOrEmpty(fields[3].text))
            {
                buttons[3].gameObject.SetActive(false);
            }
            else
            {
                buttons[3].gameObject.SetActive(true);
            }
        }

        public void RePwdActive()
        {
            if (string.IsNullOrEmpty(fields[4].text))
            {
                buttons[4].gameObject.SetActive(false);
            }
            else
            {
                buttons[4].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Only Android and iOS move the block. It is lowered only while raised, after exactly
        /// three distinct taps, and when it is not already at y 0. Lowering also empties the tap
        /// list.
        /// </summary>
        public void MoveDownInput()
        {
            switch (Config.Platform)
            {
                case EnumPlatform.Android:
                case EnumPlatform.IOS:
                    if (tappedFields.Count == 3 && isUp)
                    {
                        if (inputRect.localPosition.y != 0)
                        {
                            isUp = false;
                            tappedFields.Clear();
                            inputRect.DOLocalMoveY(0, 0.2f);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the block to local y 384 once per raise; isUp prevents repeated tweens, while
        /// later taps only record new fields.
        /// </summary>
        public void MoveUpInput(InputField input)
        {
            switch (Config.Platform)
            {
                case EnumPlatform.Android:
                case EnumPlatform.IOS:
                    if (!isUp)
                    {
                        if (inputRect.localPosition.y != 384)
                        {
                            inputRect.DOLocalMoveY(384, 0.2f);
                            isUp = true;
                        }
                    }
                    if (!tappedFields.Contains(input))
                    {
                        tappedFields.Add(input);
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Close()
        {
            base.Close();
            // Emptying the tap list lets the next opening count taps from zero.
            tappedFields.Clear();
        }
    }
}
