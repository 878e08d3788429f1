/*
 * Holds four OAuthToken instances, one per backend module, and uses them to add access tokens to
 * request URLs. Initialize creates all four with the module's authorize and token paths prefixed
 * by Config.API.tokenWebSite. Each instance reports into OnOAuthComplete, which counts the reports
 * and fires onTokenCompleted once four have arrived. CheckToken and RefreshToken pick the instance
 * by a substring of the request URL. Below the ABTest API state, Initialize reports success
 * without creating tokens, and CheckToken, RefreshToken and StopToken do nothing.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using BELREDOR.Misc;
namespace BELREDOR.Net.Http
{
    public static class OAuthTokenManager
    {
        #region Courseware
        [Header("Courseware")]
        const string URL_CM_PullOAuth = "/courseware2/oauth2/authorize";
        const string URL_CM_GetToken = "/courseware2/oauth2/token";
        /// <summary>
        /// The token and refresh steps share one path; the grant_type parameter tells the requests
        /// apart.
        /// </summary>
        const string URL_CM_RefreshToken = "/courseware2/oauth2/token";
        const string coursewareProKey = "YOUR_COURSEWARE_PROVISION_KEY";

        #endregion
        #region Activity
        [Header("Activity")]
        const string URL_Activity_PullOAuth = "/activity/oauth2/authorize";
        const string URL_Activity_GetToken = "/activity/oauth2/token";
        const string URL_Activity_RefreshToken = "/activity/oauth2/token";
        const string activityProKey = "YOUR_ACTIVITY_PROVISION_KEY";
        #endregion
        #region User
        [Header("User")]
        const string URL_User_PullOAuth = "/user2/oauth2/authorize";
        const string URL_User_GetToken = "/user2/oauth2/token";
        const string URL_User_RefreshToken = "/user2/oauth2/token";
        const string userProKey = "YOUR_USER_PROVISION_KEY";
        #endregion

        #region ElmeTor
        [Header("ElmeTor")]
        const string URL_Common_PullOAuth = "/elmetor2/oauth2/authorize";
        const string URL_Common_GetToken = "/elmetor2/oauth2/token";
        const string URL_Common_RefreshToken = "/elmetor2/oauth2/token";
        const string commonProKey = "YOUR_COMMON_PROVISION_KEY";
        #endregion


        /// <summary>
        /// Null until Initialize has created the instance, and while that instance holds no token.
        /// </summary>
        public static string CMToken
        {
            get
            {
                if (coursewareToken != null)
                    return coursewareToken.AccessToken;
                return null;
            }
        }

        public static string ActivityToken
        {
            get
            {
                if (activityToken != null)
                    return activityToken.AccessToken;
                return null;
            }
        }

        public static string UserToken
        {
            get
            {
                if (OAuthTokenManager.userToken != null)
                    return userToken.AccessToken;
                return null;
            }
        }

        public static string ElmeTorToken
        {
            get
            {
                if (OAuthTokenManager.elmetorToken!= null)
                    return elmetorToken.AccessToken;
                return null;
            }
        }

        static OAuthToken coursewareToken = null;
        static OAuthToken activityToken = null;
        static OAuthToken userToken = null;
        static OAuthToken elmetorToken = null;

        /// <summary>
        /// count tallies every onFinish report, while tokenCount tallies only the successes (code
        /// 0).
        /// </summary>
        static int count = 0;
        static int tokenCount = 0;
        /// <summary>
        /// One report is expected from each instance at start-up.
        /// </summary>
        const int MaxTokenCount = 4;

        public static UnityAction<bool> onTokenCompleted;

        /// <summary>
        /// Yields once, right after starting the four requests, which finish asynchronously later;
        /// completion is signalled only through onTokenCompleted.
        /// </summary>
        public static IEnumerator<float> Initialize()
        {
            if (Config.API.apiState >= APIState.ABTest)
            {
                // Each constructor sends its authorize request at once, so all four chains run at
                // the same time.
                elmetorToken = InitOAuthToken(URL_Common_PullOAuth, URL_Common_GetToken, URL_Common_RefreshToken, commonProKey);
                coursewareToken = InitOAuthToken(URL_CM_PullOAuth, URL_CM_GetToken, URL_CM_RefreshToken, coursewareProKey);
                activityToken = InitOAuthToken(URL_Activity_PullOAuth, URL_Activity_GetToken, URL_Activity_RefreshToken, activityProKey);
                userToken = InitOAuthToken(URL_User_PullOAuth, URL_User_GetToken, URL_User_RefreshToken, userProKey);
                yield return 0f;
            }
            else
            {
                Debug.LogWarning("非正式环境，无须认证!");
                onTokenCompleted?.Invoke(true);
            }
        }

        /// <summary>
        /// orgUrl is replaced in place. The tests run in order and the first matching module wins;
        /// a URL matching none of them is left unchanged, as is one whose token is still null.
        /// Example: .../api/v2/user/info?id=1 with user token T becomes
        /// .../api/v2/user/info?id=1&amp;access_token=T, and a URL with no '?' gets ?access_token=T
        /// instead.
        /// </summary>
        public static void CheckToken(ref string orgUrl)
        {
            if (Config.API.apiState >= APIState.ABTest)
            {
                string token=string.Empty;
                if (orgUrl.Contains("api/v2/activity"))//活动2.0
                    token = ActivityToken;
                else if(orgUrl.Contains("api/v2/user"))//用户2.0
                    token = UserToken;
                else if(orgUrl.Contains("api/v2/elmetor"))//公用模块2.0
                    token = ElmeTorToken;
                else if(orgUrl.Contains("api/v2/courseware"))//课件2.0
                    token = CMToken;
                if (!string.IsNullOrEmpty(token))
                {
                    orgUrl = orgUrl + (orgUrl.Contains("?") ? "&" : "?") + "access_token=" + token;
                }
            }
        }

        /// <summary>
        /// Routes a refresh by the same substrings as CheckToken, and an instance with no token
        /// pulls a fresh one. The instances must already exist, so Initialize has to have run in
        /// the ABTest state.
        /// </summary>
        public static void RefreshToken(string url)
        {
            if (Config.API.apiState >= APIState.ABTest)
            {
                if (url.Contains("api/v2/activity"))//活动模块2.0
                    activityToken.RefreshOAuthToken();
                else if (url.Contains("api/v2/user"))//用户模块2.0
                    userToken.RefreshOAuthToken();
                else if (url.Contains("api/v2/elmetor"))//公用模块2.0
                    elmetorToken.RefreshOAuthToken();
                else if (url.Contains("api/v2/courseware"))//课件2.0
                    coursewareToken.RefreshOAuthToken();
            }
        }

        /// <summary>
        /// Only stops the timers and drops the tokens; the instances stay, so RefreshToken can
        /// later pull new tokens through them.
        /// </summary>
        public static void StopToken()
        {
            if (Config.API.apiState >= APIState.ABTest)
            {
                if (activityToken != null) activityToken.StopOAuthToken();
                if (userToken != null) userToken.StopOAuthToken();
                if (elmetorToken != null) elmetorToken.StopOAuthToken();
                if (coursewareToken != null) coursewareToken.StopOAuthToken();
            }
        }

        static OAuthToken InitOAuthToken(string pullUrl, string getUrl, string refreshUrl, string provisionKey)
        {
            string prefix = Config.API.tokenWebSite;
            OAuthToken oAuthToken = new OAuthToken(prefix + pullUrl, prefix + getUrl, prefix + refreshUrl, provisionKey);
            oAuthToken.onFinish = OnOAuthComplete;
            return oAuthToken;
        }

        /// <summary>
        /// Refresh results arrive here too, so after start-up every later refresh or re-pull counts
        /// toward a new batch of four, and onTokenCompleted fires again after four more reports.
        /// Example: 3 successes and 1 failure give count 4 and tokenCount 3, so false is reported
        /// and both counters reset to 0.
        /// </summary>
        static void OnOAuthComplete(int code, string result)
        {
            count++;
            if (code == 0)
            {
                tokenCount++;
            }
            if (count == MaxTokenCount)
            {
                onTokenCompleted?.Invoke(tokenCount == MaxTokenCount);
                count = 0;
                tokenCount = 0;
            }

        }

    }

}
