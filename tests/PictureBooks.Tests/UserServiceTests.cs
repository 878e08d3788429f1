using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace PictureBooks.Tests
{
    public class UserServiceTests : ServiceTest
    {
        private static int SendSms(string phone, int type)
        {
            return Call<int, string>(cb => UserServices.SendSMSCode(phone, type, cb)).Item1;
        }

        /// <summary>Gives a signed-in phone the password through the forgotten-password steps.</summary>
        private static void ResetPassword(string phone, string pwd)
        {
            Assert.Equal(0, SendSms(phone, 3));
            Assert.Equal(0, Call<int, string>(cb => UserServices.ResetPassword(phone, pwd, pwd, Backend.LastSmsCode(phone), cb)).Item1);
        }

        private static UserBaseModel PassLogin(string phone, string pwd)
        {
            return Ok<UserBaseModel>((ok, err) => UserServices.PassLogin(phone, pwd, ok, err));
        }

        /// <summary>A1: the SMS code signs the phone in and tells the listeners; a wrong code is refused.</summary>
        [Fact]
        public void A1_SmsCodeSignsIn()
        {
            UseBackend();
            string phone = NewPhone();
            bool? changed = null;
            UnityAction<bool> onChanged = login => changed = login;
            UserServices.OnUserChanged += onChanged;
            try
            {
                Assert.Equal(0, SendSms(phone, 2));
                string code = Backend.LastSmsCode(phone);
                string wrong = ((int.Parse(code) + 1) % 1000000).ToString("D6");
                Assert.Equal("验证码错误", Error<UserBaseModel>((ok, err) => UserServices.SMSLogin(phone, wrong, ok, err)));
                Assert.Null(changed);

                UserBaseModel user = Ok<UserBaseModel>((ok, err) => UserServices.SMSLogin(phone, code, ok, err));
                Assert.Equal(phone, user.phone);
                Assert.Equal(user.user_id, UserServices.UserId);
                Assert.Equal(user.user_id.ToString(), PlayerPrefs.GetString("OMRECENTUSER"));
                Assert.True(changed);
            }
            finally
            {
                UserServices.OnUserChanged -= onChanged;
            }
        }

        /// <summary>A2: the password signs in and is kept for the account; a wrong one is refused.</summary>
        [Fact]
        public void A2_PasswordSignsIn()
        {
            UseBackend();
            string phone = NewPhone();
            SignIn(phone);
            ResetPassword(phone, "abc12345");
            UserServices.SignOut();

            Assert.Equal("手机号或密码错误", Error<UserBaseModel>((ok, err) => UserServices.PassLogin(phone, "abc99999", ok, err)));
            Assert.False(UserServices.IsLogin);
            UserBaseModel user = PassLogin(phone, "abc12345");
            Assert.Equal(user.user_id, UserServices.UserId);
            Assert.Equal("abc12345", UserServices.GetUserPwd(user.user_id));
        }

        /// <summary>A3: a code for type 1 registers the phone with its name and password, once.</summary>
        [Fact]
        public void A3_RegisterOnce()
        {
            UseBackend();
            string phone = NewPhone();
            Assert.Equal(0, SendSms(phone, 1));
            Assert.Equal(0, Call<int, string>(cb => UserServices.Register(phone, "小明", "abc12345", "abc12345", Backend.LastSmsCode(phone), cb)).Item1);
            lock (Backend.Store)
            {
                Assert.Equal("小明", Backend.Store.FindUserByPhone(phone).Username);
            }
            Assert.Equal(1003, SendSms(phone, 1));
            Assert.Equal(phone, PassLogin(phone, "abc12345").phone);
        }

        /// <summary>A4: a forgotten password is reset by SMS code in two steps, then signs in.</summary>
        [Fact]
        public void A4_ForgottenPasswordIsResetThenSignsIn()
        {
            UseBackend();
            Assert.Equal(1003, SendSms(NewPhone(), 3));
            string phone = NewPhone();
            SignIn(phone);
            UserServices.SignOut();

            ResetPassword(phone, "new12345");
            Assert.Equal("new12345", UserServices.GetUserPwd(phone));
            Assert.Equal(phone, PassLogin(phone, "new12345").phone);
        }

        /// <summary>A5: the old password changes the password; a wrong old one is refused.</summary>
        [Fact]
        public void A5_ChangePasswordWithTheOldOne()
        {
            UseBackend();
            string phone = NewPhone();
            SignIn(phone);
            ResetPassword(phone, "old12345");

            Assert.Equal(1004, Call<int, string>(cb => UserServices.ChangePassword(phone, "bad12345", "new12345", "new12345", cb)).Item1);
            Assert.Equal(0, Call<int, string>(cb => UserServices.ChangePassword(phone, "old12345", "new12345", "new12345", cb)).Item1);
            Assert.Equal("new12345", UserServices.GetUserPwd(phone));
            Assert.Equal(phone, PassLogin(phone, "new12345").phone);
        }

        /// <summary>A6: remembered users come back at start; switch, sign out (dropping the kept password) and delete.</summary>
        [Fact]
        public void A6_RememberedUsers()
        {
            UseBackend();
            string phoneA = NewPhone();
            UserBaseModel a = SignIn(phoneA);
            ResetPassword(phoneA, "abc12345");
            UserBaseModel b = SignIn();

            UserServices.InitializeUsers();
            Assert.Equal(b.user_id, UserServices.UserId);
            Assert.Equal(new[] { a.user_id, b.user_id }, UserServices.Users.Keys);
            Assert.Equal("abc12345", UserServices.GetUserPwd(a.user_id));

            Assert.True(UserServices.ChangeUser(a.user_id));
            Assert.Equal(a.user_id.ToString(), PlayerPrefs.GetString("OMRECENTUSER"));
            Assert.True(UserServices.SignOut());
            Assert.False(UserServices.IsLogin);
            Assert.Null(UserServices.GetUserPwd(phoneA));

            Assert.True(UserServices.DeleteUser(b.user_id));
            UserServices.InitializeUsers();
            Assert.Equal(new[] { a.user_id }, UserServices.Users.Keys);
            Assert.False(UserServices.IsLogin);
        }

        /// <summary>A7: name, sex, birthday and profile are changed on the server; the name is kept locally too.</summary>
        [Fact]
        public void A7_EditProfile()
        {
            UseBackend();
            int id = SignIn().user_id;
            var (code, info) = Call<int, UserInfoModel>(cb => UserServices.MidifyUserName(id, "小红", cb));
            Assert.Equal((0, "小红"), (code, info.username));
            Assert.Equal("小红", UserServices.CurrentUser.username);
            Assert.Equal("小红", JsonUtil.JsonToObject<UserBaseModel>(PlayerPrefs.GetString(id + "base")).username);
            Assert.Equal(2, Call<int, UserInfoModel>(cb => UserServices.MidifyUserSex(id, 2, cb)).Item2.sex);
            Assert.Equal(0, Call<int, UserInfoModel>(cb => UserServices.MidfyUserBirthday(id, "2019-05-01", cb)).Item1);
            Assert.Equal(0, Call<int, UserInfoModel>(cb => UserServices.MidifyUserProfile(id, "爱画画", cb)).Item1);
            Assert.Equal(-1, Call<int, UserInfoModel>(cb => UserServices.MidifyUserSex(-5, 1, cb)).Item1);

            Assert.Equal(0, Call<int, string>(cb => UserServices.GetUserInfo(id, cb)).Item1);
            UserInfoModel kept = UserServices.CurrentUserInfo;
            Assert.Equal(("小红", 2, "2019-05-01", "爱画画"), (kept.username, kept.sex, kept.birthday, kept.personal_profile));
        }
    }
}
