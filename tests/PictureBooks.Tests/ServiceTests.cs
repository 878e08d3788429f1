/*
 * Tests the service layer against `Backend`: typed HTTP requests and their error paths, per-module
 * token sign-in and renewal, the version check, crash-reporter setup with an MQTT push, and the
 * pay calls. Most tests call `UseBackend` first and then wait on callbacks through `Call`, `Ok`
 * and `Error`. Tests that change shared state — the API state, the stored version or the site urls
 * — put it back in `finally`, and reads or writes of `Backend.Store` are made under its lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using BELREDOR.Tools;
using MEC;
using UnityEngine;
using Xunit;

namespace PictureBooks.Tests
{
    public class ServiceTests : ServiceTest
    {
        /// <summary>D4: typed calls fill the reply's model, list and page, and the tag comes back.</summary>
        [Fact]
        public void D4_TypedRequestsParseTheirReplies()
        {
            UseBackend();
            // This deck id is expected to have two pages, and `page_list` must list them in the
            // same order as `page_ids`.
            CoursewareModel cm = Ok<JsonModel<CoursewareModel>>((ok, err) => HttpHelper.SendRequest<CoursewareModel>(Config.Url(Config.API.coursewareInfo) + "/2024seeddeck0001", ok, err)).result;
            Assert.Equal(new[] { "2024seedpage0001", "2024seedpage0002" }, cm.page_ids);
            Assert.Equal(cm.page_ids, cm.page_list.data.Select(p => p.page_id));

            List<CategoryAssetModel> dynamics = Ok<JsonModelList<CategoryAssetModel>>((ok, err) => HttpHelper.SendRequestList<CategoryAssetModel>(Config.Url(Config.API.dynamicList), ok, err)).result;
            Assert.Contains(dynamics, d => d.task_id == 501 && d.asset_type == 2);

            int userId = SignIn().user_id;
            object tag = new object();
            // On error the callback receives null and the error text, so the tag and user checks
            // that follow would fail rather than hang.
            var (user, back) = Call<JsonModel<UserInfoModel>, object>(cb => HttpHelper.SendRequest<UserInfoModel>(Config.Url(Config.API.userInfo) + "/" + userId, tag, cb, e => cb(null, e)));
            Assert.Same(tag, back);
            Assert.Equal(userId, user.result.user_id);
        }

        /// <summary>D4: an HTTP error, a reply that is no JSON and an empty url reach the error callback.</summary>
        [Fact]
        public void D4_HttpErrorAndUnparsableReplyReachTheErrorCallback()
        {
            UseBackend();
            // An unknown path reaches the error callback with text starting with the status code.
            Assert.StartsWith("404", Error<JsonModel<CoursewareModel>>((ok, err) => HttpHelper.SendRequest<CoursewareModel>(Config.Url("api/v2/nowhere"), ok, err)));
            // The share url answers with something that is not JSON, so parsing reports `Json
            // Error`; the list overload with a tag behaves the same way.
            Assert.StartsWith("Json Error", Error<JsonModel<CoursewareModel>>((ok, err) => HttpHelper.SendRequest<CoursewareModel>(Config.ShareCM("2024seeddeck0001"), ok, err)));
            Assert.StartsWith("Json Error", Error<JsonModelList<CoverModel>>((ok, err) => HttpHelper.SendRequestList<CoverModel>(Config.ShareVideo("x"), new object(), (m, t) => ok(m), err)));
            // A null url only has to produce some error, whatever its text.
            Assert.NotNull(Error<JsonModel<CoursewareModel>>((ok, err) => HttpHelper.SendRequest<CoursewareModel>(null, ok, err)));
        }

        /// <summary>S4: online, each API module gets its own token, which rides on its urls and renews.</summary>
        [Fact]
        public void S4_OnlineModulesSignInAndRenewTokens()
        {
            UseBackend();
            // The ABTest state makes the token manager sign in online; `finally` sets it back to
            // `Local` for the other tests.
            Config.API.apiState = APIState.ABTest;
            try
            {
                bool? signedIn = null;
                OAuthTokenManager.onTokenCompleted = ok => signedIn = ok;
                Timing.RunCoroutine(OAuthTokenManager.Initialize());
                RunUntil(() => signedIn.HasValue);
                Assert.True(signedIn.Value);
                // The store is read under its lock because the backend fills it from its own
                // threads.
                lock (Backend.Store)
                {
                    Assert.Equal("user2", Backend.Store.AccessTokens[OAuthTokenManager.UserToken]);
                    Assert.Equal("courseware2", Backend.Store.AccessTokens[OAuthTokenManager.CMToken]);
                    Assert.Equal("activity", Backend.Store.AccessTokens[OAuthTokenManager.ActivityToken]);
                    Assert.Equal("elmetor2", Backend.Store.AccessTokens[OAuthTokenManager.ElmeTorToken]);
                }
                string url = Config.Url(Config.API.homeCoursewareList) + "?page=1";
                OAuthTokenManager.CheckToken(ref url);
                // The url already has a query, so the token is joined with `&`.
                Assert.EndsWith("?page=1&access_token=" + OAuthTokenManager.CMToken, url);

                string old = OAuthTokenManager.CMToken;
                OAuthTokenManager.RefreshToken(url);
                // Renewal is asynchronous; the wait ends when the module's token changes, and the
                // new token must still belong to the same module.
                RunUntil(() => OAuthTokenManager.CMToken != old);
                lock (Backend.Store)
                {
                    Assert.Equal("courseware2", Backend.Store.AccessTokens[OAuthTokenManager.CMToken]);
                }
                OAuthTokenManager.StopToken();
                // `StopToken` clears the tokens; it runs again in `finally` so a failed assertion
                // does not leave tokens or the callback set.
                Assert.Null(OAuthTokenManager.CMToken);
            }
            finally
            {
                OAuthTokenManager.StopToken();
                OAuthTokenManager.onTokenCompleted = null;
                Config.API.apiState = APIState.Local;
            }
        }

        /// <summary>Y6: the check reports no update for the installed version and the package url for a newer one.</summary>
        [Fact]
        public void Y6_VersionCheckFindsANewerVersion()
        {
            UseBackend();
            Assert.Equal(Application.version, VersionChecker.Version);
            // With the stored version equal to the installed one, the check answers 0 and no url.
            Assert.Equal((0, (string)null), Call<int, string>(cb => { VersionChecker.OnCompleted = cb; VersionChecker.Checker(); }));
            lock (Backend.Store)
            {
                // A higher version is stored so the check finds an update; `finally` restores the
                // stored value because later tests share the store.
                Backend.Store.Version["version"] = "1.10.0";
            }
            try
            {
                Assert.Equal((0, Backend.AssetsUrl + "/app/PictureBooks-1.0.0.apk"), Call<int, string>(cb => { VersionChecker.OnCompleted = cb; VersionChecker.Checker(); }));
            }
            finally
            {
                lock (Backend.Store)
                {
                    Backend.Store.Version["version"] = "1.0.0";
                }
            }
        }

        /// <summary>Y7: crash reporting is set up, and a push reaches the broker without holding the frame loop.</summary>
        [Fact]
        public void Y7_CrashReportingAndMqttPush()
        {
            // Passing true turns on debug mode, and the crash agent must then have its exception
            // handler on and the app id it was configured with.
            BuglyInit.InitBuglySetting(true);
            Assert.True(BuglyAgent.DebugMode);
            Assert.True(BuglyAgent.ExceptionHandlerEnabled);
            Assert.Equal("YOUR_ANDROID_BUGLY_APP_ID", BuglyAgent.AppId);

            UseBackend();
            string message = "start " + NewPhone();
            // The push must return without blocking frames; the wait then runs frames until the
            // broker has received this exact text, which is unique through the random phone
            // number.
            MqttManager.MqttPush(message);
            RunUntil(() => Backend.MqttMessages.Any(m => m.Text == message));
            // The last message with this text must be on the topic the test expects.
            Assert.Equal("app/2001", Backend.MqttMessages.Last(m => m.Text == message).Topic);
        }

        /// <summary>D5: an order is created; the Alipay, its result check and WeChat Pay answer unpaid.</summary>
        [Fact]
        public void D5_OrderIsCreatedAndPaymentAnswersUnpaid()
        {
            UseBackend();
            int userId = SignIn().user_id;
            // The order must belong to the user who placed it.
            OrderModel order = Ok<OrderModel>((ok, err) => OMPayServices.Order(userId, 7, "9.90", 1, OMPayType.AliPay, ok, err));
            Assert.Equal(userId, order.user_id);
            // Both the Alipay order and its result check are expected to answer 0 with "unpaid".
            Assert.Equal((0, "unpaid"), Call<int, string>(cb => OMPayServices.OMPayOrderWithAliPay(order.order_number, "book", "a book", "9.90", cb)));
            Assert.Equal((0, "unpaid"), Call<int, string>(cb => OMPayServices.OMPayCallbackWithAliPay("resultStatus=6001", cb)));
            // The WeChat Pay order is expected to answer with this code.
            Assert.Equal(1001, Call<int, string>(cb => OMPayServices.OMPayOrderWithWXPay(order.order_number, "a book", "9.90", "APP", cb)).Item1);
        }

        /// <summary>A5, D5: an empty reply still answers the caller of ChangePassword and of the WeChat Pay order.</summary>
        [Fact]
        public void A5_D5_EmptyReplyStillAnswersTheCaller()
        {
            UseBackend();
            // Binding port 0 and stopping again yields a free local port for the listener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Every request is answered by closing the response with no body, so callers get an
            // empty reply.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    (await listener.GetContextAsync()).Response.Close();
                }
            });
            // Both the main site and the pay site are pointed at the empty-reply listener.
            Config.API.localWebSite = Config.API.payWebSite = "http://127.0.0.1:" + port + "/";
            try
            {
                // An empty reply must still reach the caller, with -1 and "Data is Null" for the
                // password change and -2 for the WeChat Pay order.
                Assert.Equal((-1, "Data is Null"), Call<int, string>(cb => UserServices.ChangePassword(NewPhone(), "old", "new", "new", cb)));
                Assert.Equal(-2, Call<int, string>(cb => OMPayServices.OMPayOrderWithWXPay("1", "a book", "9.90", "APP", cb)).Item1);
            }
            finally
            {
                // `UseBackend` is called again so later tests run against `Backend` instead of the
                // empty-reply listener.
                UseBackend();
            }
        }
    }
}
