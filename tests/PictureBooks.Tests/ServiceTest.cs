using System;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine.Events;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>
    /// Base of the service tests: start a call, run frames until its callback has answered, and
    /// sign in fresh users against the backend stand-in.
    /// </summary>
    public abstract class ServiceTest : AppTest
    {
        private static readonly Random Rng = new Random();

        protected static T Call<T>(Action<UnityAction<T>> start)
        {
            bool done = false;
            T value = default;
            start(v => { value = v; done = true; });
            RunUntil(() => done);
            return value;
        }

        protected static (T1, T2) Call<T1, T2>(Action<UnityAction<T1, T2>> start)
        {
            return Call<(T1, T2)>(cb => start((a, b) => cb((a, b))));
        }

        /// <summary>The value of a call with a success and an error callback; fails on the error.</summary>
        protected static T Ok<T>(Action<UnityAction<T>, UnityAction<string>> start)
        {
            string error = null;
            T value = Call<T>(cb => start(cb, e => { error = e ?? "error"; cb(default); }));
            Assert.True(error == null, error);
            return value;
        }

        /// <summary>The error of a call with a success and an error callback; fails on success.</summary>
        protected static string Error<T>(Action<UnityAction<T>, UnityAction<string>> start)
        {
            string error = Call<string>(cb => start(v => cb(null), e => cb(e ?? "error")));
            Assert.NotNull(error);
            return error;
        }

        protected static string NewPhone()
        {
            lock (Rng)
            {
                return "13" + Rng.Next(100000000, 999999999);
            }
        }

        /// <summary>Signs in (and so registers) a new phone by SMS code; it becomes the current user.</summary>
        protected static UserBaseModel SignIn(string phone = null)
        {
            phone ??= NewPhone();
            Assert.Equal(0, Call<int, string>(cb => UserServices.SendSMSCode(phone, 2, cb)).Item1);
            return Ok<UserBaseModel>((ok, err) => UserServices.SMSLogin(phone, Backend.LastSmsCode(phone), ok, err));
        }
    }
}
