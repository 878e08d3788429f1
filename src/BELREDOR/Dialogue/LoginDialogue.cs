/*
 * Drives one phone-number dialogue that is reconfigured into five screens: SMS-code login,
 * password login, the two steps of password recovery, and a change-password code step. Each public
 * entry (CodeLogin, PwdLogin, FindPwdFirst, FindPwdSed, SetPwd) calls SetLoginType to relabel the
 * two shared input fields and the buttons, and SetLoginType then calls Show. FinishBtn enables the
 * finish button from field validation, and Operate submits through UserServices according to
 * loginType. Two 60-second resend countdowns (loginTime with isLogin, setpwdTime with isSetpwd)
 * run as MEC coroutines and keep counting while the dialogue switches screens, so reopening a
 * screen shows the remaining seconds. Recovery keeps the step-one phone and code in forgetPhone
 * and forgetCode for step two, and a successful login refreshes the avatar list or home header and
 * resets everything through ClearText.
 */
using DG.Tweening;
using MEC;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class LoginDialogue : Dialogue
    {
        [SerializeField]
        public InputField phoneNum;//手机号
        [SerializeField]
        private InputField codeNum;//验证码
        [SerializeField]
        private Text title;//标题;
        [SerializeField]
        private Text firstText;//第一个输入框显示的文字
        [SerializeField]
        private Text sedText;//第二个输入框显示的文字
        [SerializeField]
        private Button returnBtn;//返回按钮
        [SerializeField]
        private Button forgetBtn;//忘记密码按钮
        [SerializeField]
        private Button codeBtn;//获取验证码按钮
        [SerializeField]
        private Button finishBtn;//完成按钮
        [SerializeField]
        private Button switchBtn;//切换按钮
        [SerializeField]
        private Button[] deleteBtn;
        /// <summary>
        /// Selects which screen the shared fields currently represent; Show, CodeBtnClick, Operate,
        /// FinishBtn, CodeDeleteActive and the return and switch handlers all branch on it.
        /// </summary>
        public LoginType loginType;
        /// <summary>
        /// Decides what follows a successful recovery: LoginSetpwd refreshes the shown user,
        /// ChangeSetpwd closes the SetPassword dialogue; ReturnBtnClick also branches on it.
        /// ForgetBtnClick sets LoginSetpwd.
        /// </summary>
        public ForgetpwdType forgetpwdType;
        /// <summary>
        /// Phone number captured when recovery step one finishes; step two sends it to
        /// ResetPassword and the follow-up login instead of the phone field, which by then holds a
        /// password.
        /// </summary>
        private string forgetPhone;
        /// <summary>
        /// SMS code captured with forgetPhone; it is sent with the reset and put back into the code
        /// field by SetLoginType while the recovery countdown is still running.
        /// </summary>
        private string forgetCode;
        private CoroutineHandle loginCor;
        /// <summary>
        /// Seconds left before another login code may be requested; exactly 60 means no countdown
        /// is running, which is what Show tests. LoginCountDown lowers it and restores 60 at the
        /// end.
        /// </summary>
        private float loginTime = 60;
        /// <summary>
        /// Same as loginTime but for the recovery code; SetLoginType also reads it to decide
        /// whether forgetCode is still shown.
        /// </summary>
        private float setpwdTime = 60;
        private CoroutineHandle setpwdCor;
        [SerializeField]
        private RawImage bgImage;
        [SerializeField]
        private Color bgColor;
        [SerializeField]
        private RectTransform inputRect;
        /// <summary>
        /// True while LoginCountDown is counting; CodeLogin uses it to relabel the code button with
        /// the remaining seconds.
        /// </summary>
        private bool isLogin;
        /// <summary>
        /// True while SetCountDown is counting; FindPwdFirst uses it the same way.
        /// </summary>
        private bool isSetpwd;
        /// <summary>
        /// Scratch flag for RefreshUserName, set while scanning the avatar list.
        /// </summary>
        private bool isSamePhone;
        /// <summary>
        /// Whether inputRect has been raised; it stops repeated taps from starting repeated tweens.
        /// </summary>
        private bool isUp;
        /// <summary>
        /// Raises the input panel whenever either field is tapped; AddTo ties both subscriptions to
        /// this component's lifetime.
        /// </summary>
        private void Start()
        {
            phoneNum.OnPointerClickAsObservable().Subscribe(a => { MoveUpInput(); }).AddTo(this);
            codeNum.OnPointerClickAsObservable().Subscribe(a => { MoveUpInput(); }).AddTo(this);
        }
        /// <summary>
        /// 设置登录类型
        /// </summary>
        /// <param name="loginType"></param>
        public void SetLoginType(InputField.ContentType phonetype,InputField.ContentType codetype, LoginType loginType,string title,string first,string sed, bool isReturn,string returnText,
            bool isForget,bool isCode, string finishText, bool isSwitch,string switchText)
        {
            // The screens share the same controls, so content types, labels and button visibility
            // are all overwritten here; the code button's label is left to Show and the callers.
            phoneNum.contentType = phonetype;
            codeNum.contentType = codetype;
            this.loginType = loginType;
            this.title.text = title;
            firstText.text = first;
            sedText.text = sed;
            returnBtn.gameObject.SetActive(isReturn);
            returnBtn.transform.GetChild(0).GetComponent<Text>().text= returnText;
            forgetBtn.gameObject.SetActive(isForget);
            codeBtn.gameObject.SetActive(isCode);
            finishBtn.transform.GetChild(0).GetComponent<Text>().text = finishText;
            switchBtn.gameObject.SetActive(isSwitch);
            switchBtn.transform.GetChild(0).GetComponent<Text>().text = switchText;
            // The second clear button starts hidden on every screen and only CodeDeleteActive can
            // reveal it; the first follows whether the phone field already has text.
            deleteBtn[1].gameObject.SetActive(false);
            if (string.IsNullOrEmpty(phoneNum.text))
            {
                deleteBtn[0].gameObject.SetActive(false);
            }
            else
            {
                deleteBtn[0].gameObject.SetActive(true);
            }
            // Finish stays disabled until FinishBtn validates the current field contents.
            finishBtn.interactable = false;
            // The recovery code is restored only while its countdown runs (setpwdTime below 60);
            // e.g. returning to step one at 42 seconds refills the code, while after the countdown
            // ends the field starts empty.
            if (loginType == LoginType.FindPwdFirst && !string.IsNullOrEmpty(forgetCode)&&setpwdTime<60)
            {
                codeNum.text = forgetCode;
            }else
            {
                codeNum.text = string.Empty;
            }
            // Step two reuses the phone field for the new password, so any number in it is
            // removed.
            if (loginType == LoginType.FindPwdSed)
            {
                phoneNum.text = string.Empty;
            }
            // Show runs before the background colour is set, so the SetPwd override to a clear
            // background afterwards wins.
            Show();
            bgImage.color = bgColor;
        }
        /// <summary>
        /// 验证码登录
        /// </summary>
        public void CodeLogin()
        {
            SetLoginType(InputField.ContentType.IntegerNumber, InputField.ContentType.IntegerNumber, LoginType.CodeLogin, "验证码登录", "请输入手机号", "请输入验证码", false, string.Empty, false, true, "登录", true, "密码登录");
            // Show only resets the button when loginTime is 60; during a countdown the button is
            // disabled here and labelled with the remaining time, e.g. 37 gives "37s后重试".
            if (isLogin)
            {
                codeBtn.interactable = false;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = loginTime.ToString() + "s后重试";
            }
        }
        /// <summary>
        /// 密码登录
        /// </summary>
        public void PwdLogin()
        {
            SetLoginType(InputField.ContentType.IntegerNumber, InputField.ContentType.Password, LoginType.PasswordLogin, "密码登录", "请输入手机号", "请输入密码(8-15位字母、数字组合)", false, string.Empty, true, false, "登录", true, "验证码登录");
            // Masks the password field and limits it to letters and digits.
            InputEncrypt(codeNum);
        }
        /// <summary>
        /// 找回密码第一步
        /// </summary>
        public void FindPwdFirst()
        {
            SetLoginType(InputField.ContentType.IntegerNumber, InputField.ContentType.IntegerNumber, LoginType.FindPwdFirst, "找回密码", "请输入手机号", "请输入验证码", true, "密码登录", false, true, "下一步", false, string.Empty);
            if (isSetpwd)
            {
                codeBtn.interactable = false;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = setpwdTime.ToString() + "s后重试";
            }
        }
        /// <summary>
        /// 找回密码第二步
        /// </summary>
        public void FindPwdSed()
        {
            // Both fields hold passwords here: the first the new password, the second its
            // confirmation.
            SetLoginType(InputField.ContentType.Password, InputField.ContentType.Password, LoginType.FindPwdSed, "找回密码", "请输入新密码(8-15位字母、数字组合)", "请再次输入新密码(8-15位字母、数字组合)", true, "上一步", false, false, "完成", false, string.Empty);
            InputEncrypt(phoneNum);
            InputEncrypt(codeNum);
        }
        /// <summary>
        /// 修改密码输入验证码
        /// </summary>
        public void SetPwd()
        {
            // Same layout as recovery step one but without a return button and with a clear
            // background; it keeps LoginType.FindPwdFirst, so the recovery countdown and the
            // step-one path of Operate apply.
            SetLoginType(InputField.ContentType.IntegerNumber, InputField.ContentType.IntegerNumber, LoginType.FindPwdFirst, "找回密码", "请输入手机号", "请输入验证码", false, string.Empty, false, true, "下一步", false, string.Empty);
            bgImage.color = Color.clear;
        }

        /// <summary>
        /// Makes a field a single-line masked entry restricted to alphanumeric characters; callers
        /// run it after SetLoginType so these settings are the last written to the field.
        /// </summary>
        public void InputEncrypt(InputField input)
        {
            input.lineType = InputField.LineType.SingleLine;
            input.inputType = InputField.InputType.Password;
            input.keyboardType = TouchScreenKeyboardType.Default;
            input.characterValidation = InputField.CharacterValidation.Alphanumeric;
        }

        /// <summary>
        /// Resets the code button to its idle label only when the matching countdown is at 60;
        /// while a countdown runs the button keeps the state the coroutine gave it, and other login
        /// types leave the button untouched.
        /// </summary>
        public override void Show()
        {
            base.Show();
            (transform as RectTransform).SetAnchor(0, 0, 0, 0);
            switch (loginType)
            {
                case LoginType.CodeLogin:
                    if (loginTime==60)
                    {
                        codeBtn.interactable = true;
                        codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
                    }
                    break;
                case LoginType.FindPwdFirst:
                    if (setpwdTime == 60)
                    {
                        codeBtn.interactable = true;
                        codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
                    }
                    break;
            }
        }
        /// <summary>
        /// 获取验证码按钮的点击
        /// </summary>
        public void CodeBtnClick()
        {
            // Only a phone number accepted by IsTelephone triggers an SMS request, and the
            // countdown starts only after the server answers 0, so a failed send leaves the button
            // usable. Answer 1003 shows the server text; any other answer is only logged.
            if (UserServices.IsTelephone(phoneNum.text))
            {
                switch (loginType)
                {
                    case LoginType.CodeLogin:
                        UserServices.SendSMSCode(phoneNum.text, 2, (code, result) =>
                        { Debug.Log("pwd:" + result);
                            switch (code)
                            {
                                case 0:
                                    // The handle is kept so ClearText can stop this countdown
                                    // after a successful login.
                                    loginCor = Timing.Instance.RunCoroutineOnInstance(LoginCountDown());
                                    break;
                                case 1003:
                                    DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                                    DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, result);
                                        break;
                            }
                        });
                        break;

                    case LoginType.FindPwdFirst:
                        UserServices.SendSMSCode(phoneNum.text, 3, (code, result) =>
                        {
                            Debug.Log("pwd:" + result);
                            switch (code)
                            {
                                case 0:
                                    setpwdCor = Timing.Instance.RunCoroutineOnInstance(SetCountDown());
                                    break;
                                case 1003:
                                    DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                                    DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, result);
                                    break;
                            }
                        });
                        break;
                }
            }
            else
            {
                // An invalid number gets one of two messages: empty field or malformed number.
                DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                if (string.IsNullOrEmpty(phoneNum.text))
                {
                    DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, "手机号为空");
                }
                else
                {

                    DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, "手机号格式不正确");
                }
            }
        }
        /// <summary>
        /// 获取验证码倒计时
        /// </summary>
        private IEnumerator<float> LoginCountDown()
        {

            // Decrements before relabelling, so the first tick shows 59 and the last shows 0, one
            // second apart; the label is written only while the code-login screen is active, but
            // the counter keeps running on other screens.
            while (loginTime > 0)
            {
                loginTime--;
                if (loginType == LoginType.CodeLogin)
                {
                    codeBtn.interactable = false;
                    codeBtn.transform.GetChild(0).GetComponent<Text>().text = loginTime.ToString() + "s后重试";
                }
                isLogin = true;
                yield return Timing.WaitForSeconds(1);
            }
            // After 60 ticks loginTime reaches 0, so the timer returns to its idle value and the
            // button is re-enabled whichever screen is showing.
            if (loginTime == 0)
            {

                loginTime = 60;
                isLogin = false;
                codeBtn.interactable = true;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
            }
        }
        /// <summary>
        /// 找回验证码倒计时
        /// </summary>
        private IEnumerator<float> SetCountDown()
        {

            // Mirrors LoginCountDown for the recovery code; the label is written only while
            // loginType is FindPwdFirst, which the SetPwd screen also uses.
            while (setpwdTime > 0)
            {
                setpwdTime--;
                if (loginType == LoginType.FindPwdFirst)
                {
                    codeBtn.interactable = false;
                    codeBtn.transform.GetChild(0).GetComponent<Text>().text = setpwdTime.ToString() + "s后重试";
                }
                isSetpwd = true;
                yield return Timing.WaitForSeconds(1);
            }
            if (setpwdTime == 0)
            {
                setpwdTime = 60;
                isSetpwd = false;
                codeBtn.interactable = true;
                codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
            }
        }
        /// <summary>
        /// 手机号删除
        /// </summary>
        public void PhoneDelete()
        {
            phoneNum.text = string.Empty;
        }
        /// <summary>
        /// 验证码删除
        /// </summary>
        public void CodeDelete()
        {
            codeNum.text = string.Empty;
        }

        /// <summary>
        /// Called after a successful login: empties both fields, stops both countdown coroutines
        /// and returns both timers to 60 so the next opening starts idle.
        /// </summary>
        private void ClearText()
        {
            phoneNum.text = string.Empty;
            codeNum.text = string.Empty;
            loginTime = 60;
            setpwdTime = 60;
            codeBtn.interactable = true;
            codeBtn.transform.GetChild(0).GetComponent<Text>().text = "获取验证码";
            Timing.KillCoroutines(setpwdCor);
            Timing.KillCoroutines(loginCor);
            isSetpwd = false;
            isLogin = false;
        }

        /// <summary>
        /// For both login modes, base.Operate and ClearText run only in the success callback; a
        /// failure shows the error in the UserRecommend dialogue and leaves the typed values for
        /// correction.
        /// </summary>
        public override void Operate()
        {
            switch (loginType)
            {
                case LoginType.CodeLogin:
                    UserServices.SMSLogin(phoneNum.text, codeNum.text,  ( result) =>
                    {
                        RefreshUserName();
                        base.Operate();
                        ClearText();
                           Debug.Log("验证码登录成功");
                    }, error =>
                    {
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, error);
                    });
                    break;
                case LoginType.PasswordLogin:
                    UserServices.PassLogin(phoneNum.text, codeNum.text, ( result) =>
                      {
                          RefreshUserName();
                          base.Operate();
                          ClearText();
                          Debug.Log("密码登录成功");
                      }, error =>
                      {
                          DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, error);
                    });
                    break;
                case LoginType.FindPwdFirst:
                    // Step one makes no request: it stores phone and code, closes, and opens step
                    // two on the dialogue registered as EnumDialogue.Login; the code is checked
                    // only when ResetPassword runs in step two.
                    forgetPhone = phoneNum.text;
                    forgetCode = codeNum.text;
                    Close();
                    LoginDialogue loginDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                    loginDialogue.FindPwdSed();
                    break;
                case LoginType.FindPwdSed:
                    // The two entries must match exactly; e.g. "abc12345" against "abc12346" shows
                    // "两次输入密码不同" without any request.
                    if (phoneNum.text.Equals(codeNum.text))
                    {
                        // Sends the step-one phone, the new password twice and the step-one code;
                        // on answer 0 it signs in with the new password, so recovery ends with the
                        // user logged in.
                        UserServices.ResetPassword(forgetPhone, phoneNum.text, codeNum.text,forgetCode, (code, result) => {
                            if (code == 0)
                            {
                                Debug.Log("找回密码成功，自动登录" + forgetPhone);
                                UserServices.PassLogin(forgetPhone, codeNum.text, (userInfo) =>
                                {
                                    // The post-login action depends on where recovery started;
                                    // base.Operate and ClearText then run for either case.
                                    switch (forgetpwdType)
                                    {
                                        case ForgetpwdType.LoginSetpwd:
                                            RefreshUserName();
                                            break;
                                        case ForgetpwdType.ChangeSetpwd:
                                            SetPasswordDialogue setPwd = DialogueManager.Instance.GetDialogue(EnumDialogue.SetPassword) as SetPasswordDialogue;
                                            setPwd.Close();
                                            break;
                                    }
                                    base.Operate();
                                    ClearText();
                                    Debug.Log("找回密码登录成功");
                                }, error =>
                                  {
                                      DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                                      DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, error);
                                  }) ;
                            }
                            else
                            {
                                DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                                DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, result);
                            }
                        });
                    }else
                    {
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, 0, "两次输入密码不同");
                    }
                    break;
            }
        }

        /// <summary>
        /// When the SetPerson dialogue is open it updates SetPersonDialogue.userAvatars; otherwise,
        /// on the Home scene, it updates HomeManager's name and avatar; in any other state nothing
        /// changes.
        /// </summary>
        private void RefreshUserName()
        {
            SetPersonDialogue setPerson = DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson) as SetPersonDialogue;
            if (setPerson.gameObject.activeSelf)
            {
                foreach (YUserHead yUserHead in SetPersonDialogue.userAvatars)
                {
                    // Uses a substring match on the signed-in phone number (in recovery step two
                    // phoneNum holds the new password); isSamePhone is a field and is reset at the
                    // end of this branch.
                    if (yUserHead.userModel.phone.Contains(UserServices.CurrentUser.phone))
                    {
                        isSamePhone = true;
                    }
                }
                // An avatar already matching this phone is switched to the logged-in state in
                // place, so no duplicate head is added.
                if (isSamePhone)
                {
                    foreach (YUserHead yUserHead in SetPersonDialogue.userAvatars)
                    {
                        if (yUserHead.userModel.phone.Contains(UserServices.CurrentUser.phone))
                        {
                            yUserHead.IniteItem(yUserHead.userModel, UserState.Login);
                            yUserHead.Inite();
                        }
                    }
                }
                else
                {
                    // A new head comes from the object pool and is parented under userContent; the
                    // add button is then moved back to the last sibling so it stays at the end of
                    // the list.
                    GameObject headObject = LGameobjectPool.Instance.Get(ObjectType.UserHead);
                    headObject.transform.SetParent(setPerson.userContent);
                    setPerson.addBtnRect.SetAsLastSibling();
                    YUserHead yUserHead = headObject.GetComment<YUserHead>();
                    yUserHead.IniteItem(UserServices.CurrentUser, UserState.Login);
                    yUserHead.Inite();                 
                    SetPersonDialogue.userAvatars.Add(yUserHead);
                    // Only the newly added head remains Login; every other head in the Login state
                    // is switched to UnLogin and redrawn.
                    foreach (YUserHead head in SetPersonDialogue.userAvatars)
                    {
                        if (head.userModel.user_id != yUserHead.userModel.user_id&&head.userState==UserState.Login)
                        {
                            head.userState =UserState.UnLogin;
                            head.Inite();
                        }
                    }
                }
                isSamePhone = false;
            } else if (OMScenesManager.CurrentScene == EnumSceneType.Home)
            {
                Singleton<HomeManager>.Instance.userName.text = UserServices.CurrentUser.username;
                string avatarUrl = UserServices.CurrentUser.avatar;
                // An invalid avatar URL is replaced by a fixed default image URL, and a failed
                // download falls back to ConstValues.DefaultTexture; both paths set the colour to
                // white so the texture shows.
                if (!NetUtil.CheckURLValid(avatarUrl))
                {
                    avatarUrl = "http://cdn.example/init/courseware_default_log.jpg";
                }
                HttpHelper.LoadTexture(avatarUrl, tex =>
                {
                    Singleton<HomeManager>.Instance.userAvatar.texture = tex;
                    Singleton<HomeManager>.Instance.userAvatar.color = Color.white;
                }, err =>
                {
                    Debug.LogWarning("图片加载失败！");
                    Singleton<HomeManager>.Instance.userAvatar.texture = ConstValues.DefaultTexture;
                    Singleton<HomeManager>.Instance.userAvatar.color = Color.white;
                });
            }
        }

        /// <summary>
        /// Code screens need a valid phone and a value passing IsCode, password login a valid phone
        /// and any non-empty password, step two two values passing IsPassword; whether the two
        /// passwords match is checked only in Operate.
        /// </summary>
        public void FinishBtn()
        {
            switch (loginType)
            {
                case LoginType.CodeLogin:
                case LoginType.FindPwdFirst:
                    if (UserServices.IsTelephone(phoneNum.text) && UserServices.IsCode(codeNum.text))
                    {
                        finishBtn.interactable = true;
                    }
                    else
                    {
                        finishBtn.interactable = false;
                    }
                    break;
                case LoginType.PasswordLogin:
                    if (UserServices.IsTelephone(phoneNum.text) && !string.IsNullOrEmpty(codeNum.text))
                    {
                        finishBtn.interactable = true;
                    }
                    else
                    {
                        finishBtn.interactable = false;
                    }
                    break;
                case LoginType.FindPwdSed:
                    if (UserServices.IsPassword(phoneNum.text) && UserServices.IsPassword(codeNum.text))
                    {
                        finishBtn.interactable = true;
                    }
                    else
                    {
                        finishBtn.interactable = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// 切换方式的按钮
        /// </summary>
        public void SwitchClick()
        {
            // Closes this screen and reopens the Login dialogue in the other login mode; the
            // recovery screens have no switch button.
            Close();
            switch (loginType)
            {
                case LoginType.CodeLogin:
                    LoginDialogue codePanel = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                    codePanel.PwdLogin();
                    break;
                case LoginType.PasswordLogin:
                    LoginDialogue pwdPanel = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                    pwdPanel.CodeLogin();
                    break;
            }
        }
        /// <summary>
        /// 忘记密码按钮
        /// </summary>
        public void ForgetBtnClick()
        {
            // Marks the recovery as started from login, so a successful reset ends by refreshing
            // the shown user.
            Close();
            LoginDialogue loginDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
            loginDialogue.forgetpwdType = ForgetpwdType.LoginSetpwd;
            loginDialogue.FindPwdFirst();
        }
        public void ReturnBtnClick()
        {
            // Step one returns to password login; step two goes back to step one, or to the SetPwd
            // screen with the current user's phone when recovery started from changing the
            // password.
            Close();
            switch (loginType)
            {
                case LoginType.FindPwdFirst:
                    LoginDialogue loginDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                    loginDialogue.PwdLogin();
                    break;
                case LoginType.FindPwdSed:
                    switch (forgetpwdType)
                    {
                        case  ForgetpwdType.LoginSetpwd:
                            // The stored phone and code are put back before FindPwdFirst, but
                            // SetLoginType keeps the code only while the recovery countdown runs
                            // and empties it otherwise.
                            phoneNum.text = forgetPhone;
                            codeNum.text = forgetCode;
                            LoginDialogue findPwdDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                            findPwdDialogue.FindPwdFirst();
                            break;
                        case ForgetpwdType.ChangeSetpwd:
                            LoginDialogue setPwdDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
                            setPwdDialogue.SetPwd();
                            phoneNum.text = UserServices.CurrentUser.phone;
                            break;
                    }
                          
                    break;
            }
        }
        /// <summary>
        /// Shows the phone clear button only when the field has text.
        /// </summary>
        public void PhoneDeleteActive()
        {
            if (string.IsNullOrEmpty(phoneNum.text))
            {
                deleteBtn[0].gameObject.SetActive(false);
            }
            else
            {
                deleteBtn[0].gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Only password screens get a clear button for the second field; on code screens it stays
        /// hidden as SetLoginType left it.
        /// </summary>
        public void CodeDeleteActive()
        {
            if (loginType == LoginType.PasswordLogin ||loginType== LoginType.FindPwdSed)
            {
                if (string.IsNullOrEmpty(codeNum.text))
                {
                    deleteBtn[1].gameObject.SetActive(false);
                }
                else
                {
                    deleteBtn[1].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Android and iOS only: slides the input panel back to local y 0 over 0.2 s; isUp and the
        /// position check prevent a second tween.
        /// </summary>
        public void MoveDownInput()
        {
            switch (Config.Platform)
            {
                case EnumPlatform.Android:
                case EnumPlatform.IOS:
                    if (isUp)
                    {
                        if (inputRect.localPosition.y != 0)
                        {
                            isUp = false;
                            inputRect.DOLocalMoveY(0, 0.2f);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Android and iOS only: slides the input panel up to local y 384 over 0.2 s; on other
        /// platforms the panel never moves.
        /// </summary>
        public void MoveUpInput()
        {
            switch (Config.Platform)
            {
                case EnumPlatform.Android:
                case EnumPlatform.IOS:
                    if (!isUp)
                    {
                        if (inputRect.localPosition.y != 384)
                        {
                            isUp = true;
                            inputRect.DOLocalMoveY(384, 0.2f);
                        }
                    }
                    break;
            }
        }
    }
}
