/*
 * Tests of the account dialogs (login, profile, set-password and the user heads) run against a
 * backend in the same process. Every test gets a fresh instance, so the constructor rebuilds each
 * dialog prefab, with the parts the tests reach wired by name, before any test body runs. Tests
 * call the dialogs' handlers directly, then use RunUntil to let frames pass until a reply lands.
 * They check the widgets, UserServices, the locally kept data and the server record in
 * Backend.Store, which is read under a lock. SetPersonDialogue.userAvatars is static, so the heads
 * it lists are checked by phone.
 */
using System;
using System.Linq;
using Backend;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The account dialogs (login, profile, password) over the home screen.</summary>
    public class AccountScreenTests : DialogTest
    {
        /// <summary>
        /// The home screen from OnHome; tests read its header name and avatar after a sign-in, and
        /// its OpenLoginPage is the way into the login dialog.
        /// </summary>
        private readonly HomeManager home;

        /// <summary>
        /// UseBackend comes first so the user reset and every dialog provided after it run against
        /// that backend.
        /// </summary>
        public AccountScreenTests()
        {
            UseBackend();
            // A fresh data folder remembers no users: what the app reads at start.
            UserServices.InitializeUsers();
            home = OnHome();
            ProvideNotice();
            ProvideConfirm();
            ProvideLogin();
            ProvideSetPerson();
            ProvideSetPassword();
            ProvideUserHead();
        }

        /// <summary>
        /// Wires every login part the tests or the dialog reach by name, including the five buttons
        /// whose handlers the tests call.
        /// </summary>
        private static void ProvideLogin()
        {
            var login = NewPrefab<LoginDialogue>();
            Wire<InputField>(login, "phoneNum");
            Wire<InputField>(login, "codeNum");
            foreach (string text in new[] { "title", "firstText", "sedText" })
            {
                Wire<Text>(login, text);
            }
            foreach (string button in new[] { "returnBtn", "forgetBtn", "codeBtn", "finishBtn", "switchBtn" })
            {
                WireButton(login, button);
            }
            // deleteBtn is an array of two buttons, so it is set as a whole rather than wired one
            // part at a time.
            Set(login, "deleteBtn", new[] { Ui<Button>(login), Ui<Button>(login) });
            Wire<RawImage>(login, "bgImage");
            Wire<RectTransform>(login, "inputRect");
            Provide(EnumDialogue.Login, login);
        }

        /// <summary>The profile panel: the list of heads with its add button, the info fields and the birthday picker.</summary>
        private static void ProvideSetPerson()
        {
            var person = NewPrefab<SetPersonDialogue>();
            // userContent is the parent of the head list; addBtn is made under it, so it starts as
            // the only child and must stay last once heads are added (A6 checks GetChild(2) after
            // two heads).
            person.userContent = Wire<RectTransform>(person, "userContent");
            person.addBtnRect = Ui<RectTransform>(person.userContent, "addBtn");
            Wire<HorizontalLayoutGroup>(person, "group");
            Set(person, "userInfoMask", Ui<RectTransform>(person, "userInfoMask").gameObject);
            Dropdown sex = Wire<Dropdown>(person, "userSex");
            // Option 0 is "男" and option 1 is "女"; A7 traces the mapping: stored Sex 1 shows "男",
            // and picking option 1 and saving stores Sex 0.
            sex.options.AddRange(new[] { new Dropdown.OptionData("男"), new Dropdown.OptionData("女") });
            // The caption text is the part A7 reads to see which sex the profile shows.
            sex.captionText = Ui<Text>(sex, "sexCaption");
            Wire<Button>(person, "userAgeBtn");
            Text age = Wire<Text>(person, "userAge");
            foreach (string part in new[] { "teacher", "common" })
            {
                Wire<RectTransform>(person, part);
            }
            Wire<Text>(person, "userCerName");
            Wire<Text>(person, "userkgName");
            Wire<InputField>(person, "introduce");

            YUserAge picker = Ui<YUserAge>(person, "agePicker");
            RectTransform ageChange = Wire<RectTransform>(picker, "ageChange");
            // The age panel starts with a y scale of 0.
            ageChange.localScale = new Vector3(1, 0, 1);
            Set(picker, "userAge", age);
            // The picker's mask starts hidden; A7 expects UserAgeChose to show it and expects it
            // hidden again once the edits are saved.
            Wire<RectTransform>(picker, "mask").gameObject.SetActive(false);
            YTimeControl control = Ui<YTimeControl>(ageChange, "timeControl");
            control.timeTypes = TimeTypes.SetAge;
            Set(picker, "timeControl", control);
            // One column per date part; A7 drags the "Year" column to change the birthday.
            foreach (string column in new[] { "Year", "Month", "Day" })
            {
                Column(control, column);
            }
            Provide(EnumDialogue.SetPerson, person);
        }

        private static void ProvideSetPassword()
        {
            var pwd = NewPrefab<SetPasswordDialogue>();
            // In this dialog finishBtn is wired as a RectTransform, not as a button.
            foreach (string rect in new[] { "fourthRect", "thirdRect", "finishBtn", "inputRect" })
            {
                Wire<RectTransform>(pwd, rect);
            }
            Wire<Button>(pwd, "ForgetBtn");
            Wire<Text>(pwd, "userPhone");
            WireButton(pwd, "codeBtn");
            // Six fields: 0 to 2 take the old, new and repeated password (used when the account
            // has one, A5); 3 and 4 take the new password twice and 5 the SMS code (used when it
            // has none, A4).
            pwd.fields = Enumerable.Range(0, 6).Select(i => Ui<InputField>(pwd, "field" + i)).ToArray();
            Set(pwd, "buttons", Enumerable.Range(0, 5).Select(i => Ui<Button>(pwd, "clear" + i)).ToArray());
            Provide(EnumDialogue.SetPassword, pwd);
        }

        /// <summary>The user head the object pool hands out (its entry in Page/GameObjectData), in the pool of a fresh process.</summary>
        private static void ProvideUserHead()
        {
            // A bare head template: it gets only the parts the head code and the tests use.
            var go = new GameObject("User Head", typeof(RectTransform));
            YUserHead head = go.AddComponent<YUserHead>();
            LInputField name = Wire<LInputField>(head, "userName");
            name.textComponent = Ui<Text>(name);
            Wire<Button>(head, "editBtn");
            Wire<FilletImage>(head, "filletImage");
            // The delete button starts hidden; A6 shows it with a long press.
            Wire<Button>(head, "deleteBtn").gameObject.SetActive(false);
            Set(head, "loading", Ui<RectTransform>(head, "loading").gameObject);
            // The template is registered both as a resource path and as the UserHead entry of the
            // pool data, so either lookup yields it.
            Resources.Provide("Prefabs/Settings/User Head", go);
            Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList.Find(i => i.prefabType == ObjectType.UserHead).prefab = go;
            // Clearing the pool keeps heads kept from an earlier test from being handed out
            // instead of ones built from this template.
            LGameobjectPool.Instance.Clear();
        }

        /// <summary>
        /// Looked up on each read, so a test always gets the instance the dialog system holds.
        /// </summary>
        private static LoginDialogue Login => Get<LoginDialogue>(EnumDialogue.Login);

        private static SetPersonDialogue Person => Get<SetPersonDialogue>(EnumDialogue.SetPerson);

        private static InputField Code => Part<InputField>(Login, "codeNum");

        /// <summary>
        /// Single throws when a phone has no head or more than one, so every call also asserts
        /// there are no duplicate heads.
        /// </summary>
        private static YUserHead Head(string phone) => SetPersonDialogue.userAvatars.Single(h => h.userModel.phone == phone);

        /// <summary>A head's avatar once its layout has run: 316 for the signed-in account, 180 for the others.</summary>
        private static float AvatarSize(YUserHead head) => Part<FilletImage>(head, "filletImage").rectTransform.sizeDelta.x;

        /// <summary>
        /// The account as the server stores it, read while holding the store's lock; tests compare
        /// it against what the UI saved.
        /// </summary>
        private static User Stored(string phone)
        {
            lock (Backend.Store)
            {
                return Backend.Store.FindUserByPhone(phone);
            }
        }

        /// <summary>
        /// Gives an account a password the way a user recovering one would: an SMS code of type 3,
        /// then a reset with the code the backend last sent; both replies must carry code 0.
        /// </summary>
        private static void GivePassword(string phone, string pwd)
        {
            Assert.Equal(0, Call<int, string>(cb => UserServices.SendSMSCode(phone, 3, cb)).Item1);
            Assert.Equal(0, Call<int, string>(cb => UserServices.ResetPassword(phone, pwd, pwd, Backend.LastSmsCode(phone), cb)).Item1);
        }

        /// <summary>
        /// The set-password dialog opened from the profile of a new account signed in by code, or,
        /// given a password, signed in again with it.
        /// </summary>
        private static SetPasswordDialogue OpenSetPassword(string phone, string pwd = null)
        {
            SignIn(phone);
            if (pwd != null)
            {
                GivePassword(phone, pwd);
                Ok<UserBaseModel>((ok, err) => UserServices.PassLogin(phone, pwd, ok, err));
            }
            Person.Show();
            Person.SetPwd();
            SetPasswordDialogue dialog = Get<SetPasswordDialogue>(EnumDialogue.SetPassword);
            // The dialog opens only after frames run, so it is waited for before it is returned.
            RunUntil(() => dialog.gameObject.activeSelf);
            return dialog;
        }

        /// <summary>Taps "get code" and waits for the countdown's first second on the button.</summary>
        private static void SendCode(Component dialog, Action tap)
        {
            // Tests read Backend.LastSmsCode only after this returns.
            tap();
            RunUntil(() => Label(dialog, "codeBtn") == "59s后重试");
            Assert.False(Part<Button>(dialog, "codeBtn").interactable);
        }

        [Fact]
        public void A1_CodeLoginFromHomeCountsDownSignsInAndShowsTheUserInTheHeader()
        {
            string phone = NewPhone();
            home.OpenLoginPage();
            LoginDialogue login = Login;
            EnumDialogueResult? result = null;
            login.onDialogueCompleted = r => result = r;
            // The dialog opens in code login, with the code button showing its idle label.
            Assert.Equal((true, LoginType.CodeLogin, "获取验证码"), (login.gameObject.activeSelf, login.loginType, Label(login, "codeBtn")));

            login.phoneNum.text = phone;
            SendCode(login, login.CodeBtnClick);
            Code.text = Backend.LastSmsCode(phone);
            // With a full code typed, the finish button becomes tappable; the next test shows a
            // five-digit code leaves it disabled.
            login.FinishBtn();
            Assert.True(Part<Button>(login, "finishBtn").interactable);
            login.Operate();

            // The header avatar is set only once the sign-in reply arrives, so the frames run
            // until it exists.
            RunUntil(() => home.userAvatar.texture != null);
            Assert.Equal(phone, UserServices.CurrentUser.phone);
            Assert.Equal(Stored(phone).Username, home.userName.text);
            Assert.NotSame(ConstValues.DefaultTexture, home.userAvatar.texture);
            Assert.Equal((EnumDialogueResult.Operate, false), (result, login.gameObject.activeSelf));
            // On success the dialog clears both fields and resets the countdown label.
            Assert.Equal(("", "", "获取验证码"), (login.phoneNum.text, Code.text, Label(login, "codeBtn")));
        }

        [Fact]
        public void A1_LoginRefusesABadPhoneAndAWrongCodeWithANotice()
        {
            home.OpenLoginPage();
            LoginDialogue login = Login;
            login.phoneNum.text = "12345";
            // A malformed phone is refused at once with a notice, before any request.
            login.CodeBtnClick();
            Assert.Equal("手机号格式不正确", Notice);

            string phone = NewPhone();
            login.phoneNum.text = phone;
            SendCode(login, login.CodeBtnClick);
            string code = Backend.LastSmsCode(phone);
            // Dropping the first digit leaves five digits, too short to enable finishing.
            Code.text = code.Substring(1);
            login.FinishBtn();
            Assert.False(Part<Button>(login, "finishBtn").interactable);

            // Always six digits and never the sent code: for "999999" this gives "000000", and for
            // "012345" "012346".
            Code.text = ((int.Parse(code) + 1) % 1000000).ToString("D6");
            login.Operate();
            RunUntil(() => Notice == "验证码错误");
            Assert.False(UserServices.IsLogin);
            Assert.True(login.gameObject.activeSelf);
            // A refused code leaves the countdown running, so the code button stays disabled.
            Assert.False(Part<Button>(login, "codeBtn").interactable);
        }

        [Fact]
        public void A2_PasswordLoginAndATapOnARememberedAccountSignIn()
        {
            string phoneA = NewPhone(), phoneB = NewPhone();
            SignIn(phoneA);
            GivePassword(phoneA, "abc12345");
            // After this, A is remembered with a password but nobody is signed in.
            UserServices.SignOut();

            home.OpenLoginPage();
            LoginDialogue login = Login;
            login.SwitchClick();
            // Switching to password login turns the code field into a password input.
            Assert.Equal((LoginType.PasswordLogin, InputField.InputType.Password), (login.loginType, Code.inputType));
            login.phoneNum.text = phoneA;
            Code.text = "abc12345";
            login.Operate();
            RunUntil(() => UserServices.IsLogin);
            Assert.Equal(phoneA, UserServices.CurrentUser.phone);
            // The password is also kept locally in encrypted form.
            Assert.Equal(UserServices.Encrypt("abc12345"), UserServices.GetUserPwd(phoneA));
            RunUntil(() => home.userName.text == Stored(phoneA).Username);
            Assert.False(login.gameObject.activeSelf);

            SignIn(phoneB);
            // B is now remembered too, with no password and nobody signed in.
            UserServices.SignOut();
            Person.Show();
            YUserHead head = Head(phoneA);
            // A has a kept password, so a tap on its head signs in directly, without the login
            // dialog.
            head.OnSingleClick(null);
            // Sizes settle a few frames after the state changes: 316 for the signed-in head, 180
            // for the other.
            RunUntil(() => UserServices.IsLogin && AvatarSize(head) == 316f);
            Assert.Equal((phoneA, UserState.Login), (UserServices.CurrentUser.phone, head.userState));
            Assert.Equal(180f, AvatarSize(Head(phoneB)));
        }

        /// <summary>The recovery is reached from a remembered account's head after signing out; the head is marked again, not added twice.</summary>
        [Fact]
        public void A4_RecoveryInTwoStepsSignsInAndMarksTheRememberedAccount()
        {
            string phone = NewPhone();
            SignIn(phone);
            SetPersonDialogue person = Person;
            person.Show();
            person.SignOut();
            // Signing out asks for confirmation; Operate confirms it.
            Get<UserDeleteDialogue>(EnumDialogue.UserDelete).Operate();
            Assert.False(UserServices.IsLogin);
            // With nobody signed in, the mask over the user info is shown.
            Assert.True(Part<RectTransform>(person, "userInfoMask").gameObject.activeSelf);
            YUserHead head = Head(phone);
            Assert.Equal(UserState.UnLogin, head.userState);

            // Unlike A2, this account has no password, so the tap opens the login dialog filled
            // with its phone.
            head.OnSingleClick(null);
            LoginDialogue login = Login;
            Assert.Equal((LoginType.CodeLogin, phone), (login.loginType, login.phoneNum.text));
            login.SwitchClick();
            login.ForgetBtnClick();
            // The forgot-password step keeps the phone typed in.
            Assert.Equal((LoginType.FindPwdFirst, phone), (login.loginType, login.phoneNum.text));
            SendCode(login, login.CodeBtnClick);
            Code.text = Backend.LastSmsCode(phone);
            login.Operate();
            // The second step clears the phone field and reuses it, with the code field, for the
            // new password typed twice.
            Assert.Equal((LoginType.FindPwdSed, ""), (login.loginType, login.phoneNum.text));

            login.phoneNum.text = Code.text = "new12345";
            login.FinishBtn();
            Assert.True(Part<Button>(login, "finishBtn").interactable);
            login.Operate();
            RunUntil(() => UserServices.IsLogin && !login.gameObject.activeSelf);
            Assert.Equal(phone, UserServices.CurrentUser.phone);
            Assert.Equal(UserServices.Encrypt("new12345"), Stored(phone).Password);
            // Signing in again marks the remembered head rather than adding a second one.
            Assert.Same(head, Assert.Single(SetPersonDialogue.userAvatars));
            Assert.Equal(UserState.Login, head.userState);
            // Two children: that head and the add button.
            Assert.Equal(2, person.userContent.childCount);
        }

        [Fact]
        public void A4_SetPasswordByCodeFromTheProfileOfAnAccountWithoutOne()
        {
            string phone = NewPhone();
            SetPasswordDialogue pwd = OpenSetPassword(phone);
            EnumDialogueResult? result = null;
            pwd.onDialogueCompleted = r => result = r;
            // An account without a password opens the dialog in ResetPwd, showing the phone the
            // code is sent to.
            Assert.Equal((SetPwdState.ResetPwd, phone), (pwd.pwdState, Part<Text>(pwd, "userPhone").text));

            SendCode(pwd, pwd.SetCode);
            string code = Backend.LastSmsCode(phone);
            pwd.fields[3].text = pwd.fields[4].text = "pass1234";
            pwd.fields[5].text = ((int.Parse(code) + 1) % 1000000).ToString("D6");
            pwd.FinishClick();
            // A wrong code keeps the dialog open so the user can retry.
            RunUntil(() => Notice == "验证码错误");
            Assert.True(pwd.gameObject.activeSelf);

            pwd.fields[5].text = code;
            pwd.FinishClick();
            RunUntil(() => result == EnumDialogueResult.Operate);
            Assert.False(pwd.gameObject.activeSelf);
            Assert.Equal(UserServices.Encrypt("pass1234"), Stored(phone).Password);
            // After success the countdown is reset.
            Assert.Equal("获取验证码", Label(pwd, "codeBtn"));
        }

        [Fact]
        public void A4_ForgottenOldPasswordIsResetByCodeAndClosesTheSetPasswordDialog()
        {
            string phone = NewPhone();
            SetPasswordDialogue pwd = OpenSetPassword(phone, "old12345");
            EnumDialogueResult? result = null;
            pwd.onDialogueCompleted = r => result = r;

            pwd.ForgetBtnClick();
            LoginDialogue login = Login;
            // Opened from set-password, the login dialog starts in the recovery's first step,
            // marked ChangeSetpwd and filled with the phone.
            Assert.Equal((LoginType.FindPwdFirst, ForgetpwdType.ChangeSetpwd, phone), (login.loginType, login.forgetpwdType, login.phoneNum.text));
            SendCode(login, login.CodeBtnClick);
            Code.text = Backend.LastSmsCode(phone);
            login.Operate();
            login.phoneNum.text = Code.text = "new12345";
            login.Operate();
            // This path ends with Close, not Operate, and shuts both dialogs.
            RunUntil(() => result == EnumDialogueResult.Close);
            Assert.False(pwd.gameObject.activeSelf);
            Assert.False(login.gameObject.activeSelf);
            // Both the locally kept password and the server's are replaced.
            Assert.Equal(UserServices.Encrypt("new12345"), UserServices.GetUserPwd(phone));
            Assert.Equal(UserServices.Encrypt("new12345"), Stored(phone).Password);
        }

        [Fact]
        public void A5_ChangePasswordWithTheOldOneFromTheProfile()
        {
            string phone = NewPhone();
            SetPasswordDialogue pwd = OpenSetPassword(phone, "old12345");
            EnumDialogueResult? result = null;
            pwd.onDialogueCompleted = r => result = r;
            Assert.Equal(SetPwdState.ChangePwd, pwd.pwdState);

            (pwd.fields[0].text, pwd.fields[1].text, pwd.fields[2].text) = ("old12345", "new12345", "new99999");
            pwd.FinishClick();
            // Mismatched new passwords are refused at once, without a request.
            Assert.Equal("输入错误", Notice);
            (pwd.fields[0].text, pwd.fields[2].text) = ("bad12345", "new12345");
            pwd.FinishClick();
            // A wrong old password is refused only by the server, so the test waits for the
            // notice.
            RunUntil(() => Notice == "原密码错误");
            Assert.True(pwd.gameObject.activeSelf);

            pwd.fields[0].text = "old12345";
            pwd.FinishClick();
            RunUntil(() => result == EnumDialogueResult.Operate);
            Assert.Equal("修改密码成功", Notice);
            Assert.Equal(UserServices.Encrypt("new12345"), Stored(phone).Password);
            Assert.Equal(UserServices.Encrypt("new12345"), UserServices.GetUserPwd(phone));
        }

        /// <summary>A6: the profile lists the remembered accounts; a tap switches, and deleting the signed-in one signs out and drops its kept password.</summary>
        [Fact]
        public void A6_ProfileListsRememberedAccountsSwitchesAndDeletes()
        {
            string phoneA = NewPhone(), phoneB = NewPhone();
            // B signs in last, so B is the signed-in account.
            UserBaseModel a = SignIn(phoneA), b = SignIn(phoneB);
            GivePassword(phoneA, "abc12345");
            // Rereads the remembered accounts, as at app start.
            UserServices.InitializeUsers();
            SetPersonDialogue person = Person;
            person.Show();
            YUserHead headA = Head(phoneA), headB = Head(phoneB);
            RunUntil(() => AvatarSize(headB) == 316f && AvatarSize(headA) == 180f);
            // The add button follows the two heads.
            Assert.Equal(person.addBtnRect, person.userContent.GetChild(2));
            Assert.Equal((UserState.UnLogin, UserState.Login), (headA.userState, headB.userState));
            Assert.Equal(b.username, Part<LInputField>(headB, "userName").text);

            headA.OnSingleClick(null);
            // The user id switches on the tap itself, and the sizes follow in later frames.
            Assert.Equal(a.user_id, UserServices.UserId);
            RunUntil(() => AvatarSize(headA) == 316f && AvatarSize(headB) == 180f);
            headA.OnLongPress(null);
            Assert.True(Part<Button>(headA, "deleteBtn").gameObject.activeSelf);
            headA.DeleteClick();
            Get<UserDeleteDialogue>(EnumDialogue.UserDelete).Operate();
            Assert.False(UserServices.IsLogin);
            // Deleting the account drops its kept password.
            Assert.Null(UserServices.GetUserPwd(phoneA));
            // Only B's head remains, followed by the add button.
            Assert.Equal(new[] { headB }, SetPersonDialogue.userAvatars);
            Assert.Equal(new[] { headB.transform, person.addBtnRect }, person.userContent.Cast<Transform>());

            UserServices.InitializeUsers();
            // A fresh read remembers only B.
            Assert.Equal(new[] { b.user_id }, UserServices.Users.Keys);
            headB.OnSingleClick(null);
            // B has no password, so its tap opens code login filled with its phone.
            Assert.Equal((true, LoginType.CodeLogin, phoneB), (Login.gameObject.activeSelf, Login.loginType, Login.phoneNum.text));
        }

        [Fact]
        public void A6_AnAccountAddedFromTheProfileGetsTheSignedInHeadAndClosingShowsItAtHome()
        {
            string phoneA = NewPhone(), phoneB = NewPhone();
            SignIn(phoneA);
            SetPersonDialogue person = Person;
            person.Show();
            // Adding an account opens an empty code login.
            person.PersonLogin();
            LoginDialogue login = Login;
            Assert.Equal((true, LoginType.CodeLogin, ""), (login.gameObject.activeSelf, login.loginType, login.phoneNum.text));
            login.phoneNum.text = phoneB;
            SendCode(login, login.CodeBtnClick);
            Code.text = Backend.LastSmsCode(phoneB);
            login.Operate();
            // The new head appears only after the sign-in reply, so the frames run until there are
            // two.
            RunUntil(() => SetPersonDialogue.userAvatars.Count == 2);
            YUserHead headA = Head(phoneA), headB = Head(phoneB);
            Assert.Equal((UserState.UnLogin, UserState.Login), (headA.userState, headB.userState));
            // The new head goes after A's and before the add button.
            Assert.Equal(new[] { headA.transform, headB.transform, person.addBtnRect }, person.userContent.Cast<Transform>());
            RunUntil(() => AvatarSize(headA) == 180f && AvatarSize(headB) == 316f);

            person.Close();
            Assert.False(person.gameObject.activeSelf);
            // Closing removes the heads and leaves only the add button.
            Assert.Equal(new[] { person.addBtnRect }, person.userContent.Cast<Transform>());
            // The home header shows the account added last.
            Assert.Equal(Stored(phoneB).Username, home.userName.text);
            RunUntil(() => home.userAvatar.texture != null);
        }

        /// <summary>A7: the profile shows the server's info and saves the edited fields there; the new name is kept locally too.</summary>
        [Fact]
        public void A7_ProfileShowsTheServerInfoAndSavesEditedFields()
        {
            string phone = NewPhone();
            SignIn(phone);
            // The server record is edited before the profile opens, so the values shown must come
            // from the server.
            lock (Backend.Store)
            {
                User stored = Backend.Store.FindUserByPhone(phone);
                (stored.Sex, stored.Birthday, stored.PersonalProfile) = (1, "2015/06/01", "爱画画");
            }
            SetPersonDialogue person = Person;
            person.Show();
            RunUntil(() => Part<Text>(person, "userAge").text == "2015/06/01");
            Assert.Equal(("男", "爱画画"), (Part<Text>(person, "sexCaption").text, Part<InputField>(person, "introduce").text));
            Assert.False(Part<RectTransform>(person, "userInfoMask").gameObject.activeSelf);
            // This account shows the common part, not the teacher part.
            Assert.Equal((true, false), (Part<RectTransform>(person, "common").gameObject.activeSelf, Part<RectTransform>(person, "teacher").gameObject.activeSelf));

            Part<Dropdown>(person, "userSex").value = 1;
            person.MidifyUserSex();
            Part<InputField>(person, "introduce").text = "爱唱歌";
            person.MidifyUserProfile();

            YUserAge age = Part<YUserAge>(person, "agePicker");
            age.UserAgeChose();
            Assert.True(Part<RectTransform>(age, "mask").gameObject.activeSelf);
            DragDown(Part<YTimeMove>(person, "Year"));
            age.MaskClick();
            string birthday = Part<Text>(person, "userAge").text;
            // After the drag, the test expects the year 29 below the current one, with any
            // two-digit month and day.
            Assert.Matches("^" + (DateTime.Now.Year - 29) + @"/\d\d/\d\d$", birthday);

            LInputField name = Part<LInputField>(Head(phone), "userName");
            Head(phone).ChangeName();
            name.text = "小画家";
            // Ending the edit submits the new name.
            name.DeactivateInputField();

            // All four edits reach the server in the background, so the frames run until the
            // record holds them all.
            RunUntil(() =>
            {
                User user = Stored(phone);
                return (user.Sex, user.PersonalProfile, user.Birthday, user.Username) == (0, "爱唱歌", birthday, "小画家");
            });
            Assert.False(Part<RectTransform>(age, "mask").gameObject.activeSelf);
            RunUntil(() => UserServices.CurrentUser.username == "小画家");
            // The name is also kept locally, as JSON under the key of the user id followed by
            // "base".
            Assert.Equal("小画家", JsonUtil.JsonToObject<UserBaseModel>(PlayerPrefs.GetString(UserServices.UserId + "base")).username);
        }
    }
}
