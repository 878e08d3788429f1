/*
 * Tests the password sign-in and the registration calls of UserServices against the test backend.
 * The SMS code each step needs is read back with Backend.LastSmsCode. Both tests first call
 * UseBackend and take a new phone from NewPhone.
 */
using BELREDOR.Net.Json;
using BELREDOR.Service;
using Xunit;

namespace PictureBooks.Tests
{
    public class UserServiceTests : ServiceTest
    {
        /// <summary>
        /// Returns only the status code of the answer: 0 when a code is sent, and 1003 when the
        /// registration code is refused below.
        /// </summary>
        private static int SendSms(string phone, int type)
        {
            return Call<int, string>(cb => UserServices.SendSMSCode(phone, type, cb)).Item1;
        }

        /// <summary>Gives a signed-in phone the password through the forgotten-password steps.</summary>
        private static void ResetPassword(string phone, string pwd)
        {
            // Type 3 is the code this reset step asks for.
            Assert.Equal(0, SendSms(phone, 3));
            Assert.Equal(0, Call<int, string>(cb => UserServices.ResetPassword(phone, pwd, pwd, Backend.LastSmsCode(phone), cb)).Item1);
        }

        private static UserBaseModel PassLogin(string phone, string pwd)
        {
            return Ok<UserBaseModel>((ok, err) => UserServices.PassLogin(phone, pwd, ok, err));
        }

        /// <summary>A2: the password signs in and is kept for the account, encrypted; a wrong one is refused.</summary>
        [Fact]
        public void A2_PasswordSignsIn()
        {
            UseBackend();
            string phone = NewPhone();
            SignIn(phone);
            ResetPassword(phone, "abc12345");
            // Signed out, so the refused login and IsLogin start from no user.
            UserServices.SignOut();

            Assert.Equal("手机号或密码错误", Error<UserBaseModel>((ok, err) => UserServices.PassLogin(phone, "abc99999", ok, err)));
            Assert.False(UserServices.IsLogin);
            UserBaseModel user = PassLogin(phone, "abc12345");
            Assert.Equal(user.user_id, UserServices.UserId);
            // The account keeps the password in its Encrypt form, not as typed.
            Assert.Equal(UserServices.Encrypt("abc12345"), UserServices.GetUserPwd(user.user_id));
        }

        /// <summary>A3: a code for type 1 registers the phone with its name and password, once.</summary>
        [Fact]
        public void A3_RegisterOnce()
        {
            UseBackend();
            string phone = NewPhone();
            Assert.Equal(0, SendSms(phone, 1));
            Assert.Equal(0, Call<int, string>(cb => UserServices.Register(phone, "小明", "abc12345", "abc12345", Backend.LastSmsCode(phone), cb)).Item1);
            // The store is locked while it is read, as the backend also uses it.
            lock (Backend.Store)
            {
                Assert.Equal("小明", Backend.Store.FindUserByPhone(phone).Username);
            }
            // Asking again for a type 1 code on a registered phone is refused with 1003.
            Assert.Equal(1003, SendSms(phone, 1));
            // The password given at registration signs the phone in.
            Assert.Equal(phone, PassLogin(phone, "abc12345").phone);
        }
    }
}
