/*
 * Obtains and keeps an OAuth access token for one service through three HTTP POST steps. PullOAuth
 * asks the authorize URL for a code, GetToken trades that code for a token, and RefreshToken later
 * trades the refresh token for a new one. Each success stores the parsed TokenModel in m_token,
 * reports (0, access token) through onFinish and restarts a System.Threading.Timer that calls
 * RefreshToken before expiry; each failed step reports -1 with a message. The constructor starts
 * the chain at once, so onFinish has to be assigned before the first response arrives.
 * StopOAuthToken drops the timer and the token, and PullOAuthToken starts the chain again.
 */
using BestHTTP;
using LitJson;
using BELREDOR.Net.Json;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Net.Http
{
    public class OAuthToken
    {

        /// <summary>
        /// Gets (0, access token) after each token or refresh success and (-1, error text) after
        /// any failed step; nothing tells the receiver which step finished.
        /// </summary>
        public UnityAction<int,string> onFinish;

        readonly string pullOAuthUrl = string.Empty;
        readonly string getTokenUrl = string.Empty;
        readonly string refreshTokenUrl = string.Empty;

        protected const string client_id = "YOUR_CLIENT_ID";
        protected const string client_secret = "YOUR_CLIENT_SECRET";
        string provision_key;

        /// <summary>
        /// Calls RefreshToken periodically; it is replaced after each success and disposed by
        /// StopOAuthToken.
        /// </summary>
        Timer timer = null;

        /// <summary>
        /// Null before the first token arrives and after StopOAuthToken, and AccessToken then
        /// yields null.
        /// </summary>
        TokenModel m_token = null;

        public string AccessToken
        {
            get
            {
                if (m_token != null)
                {
                    lock (lockObj)
                    {
                        return m_token.access_token;
                    }
                }
                return null;
            }
        }

        public OAuthToken(string pullUrl, string getUrl, string refreshUrl, string provisionKey)
        {
            this.pullOAuthUrl = pullUrl;
            this.getTokenUrl = getUrl;
            this.refreshTokenUrl = refreshUrl;
            this.provision_key = provisionKey;
            // The request is asynchronous, so the constructor returns before any token exists.
            PullOAuth();
        }

        /// <summary>重新获取token</summary>
        public void PullOAuthToken()
        {
            // Stops the refresh timer of the old token before a fresh pull replaces it.
            if (m_token != null)
            {
                StopOAuthToken();
            }
            PullOAuth();
        }

        public void StopOAuthToken()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            if (m_token != null)
            {
                m_token = null;
            }
        }

        /// <summary>刷新Token</summary>
        public void RefreshOAuthToken()
        {
            // With a token held, only the refresh round trip is made; without one, the full
            // authorize-and-token chain runs instead.
            if (m_token != null)
            {
                RefreshToken();
            }
            else//无m_token，则重新拉取
            {
                PullOAuth();
            }
        }

        /// <summary>
        /// 获取授权码
        /// </summary>
        void PullOAuth()
        {
            List<KeyValuePair<string, string>> listParam = new List<KeyValuePair<string, string>>();
            listParam.Add(new KeyValuePair<string, string>("client_id", client_id));
            listParam.Add(new KeyValuePair<string, string>("client_secret", client_secret));
            listParam.Add(new KeyValuePair<string, string>("response_type", "code"));
            listParam.Add(new KeyValuePair<string, string>("scope", "phone"));
            listParam.Add(new KeyValuePair<string, string>("provision_key", provision_key));
            listParam.Add(new KeyValuePair<string, string>("authenticated_userid", "0"));
            // On success the code is the text after the first '=' of redirect_uri: cb?code=abc
            // splits into cb?code and abc, and index 1 gives abc, while cb?code=abc&state=x gives
            // abc&state. Bad JSON, or a value with no '=', throws and is reported as the convert
            // failure.
            HttpHelper.SendRequest(pullOAuthUrl, listParam,
              (string json) =>
              {
                  if (!string.IsNullOrEmpty(json))
                  {
                      try
                      {
                          JsonData jd = JsonMapper.ToObject(json);
                          var code = jd["redirect_uri"].ToString().Split(new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries)[1];
                          GetToken(code);
                      }
                      catch (System.Exception)
                      {
                          Debug.LogError("Json convert failed!");
                          onFinish?.Invoke(-1, "Json convert failed!");
                      }
                  }
                  else
                  {
                      Debug.LogError("Json is Null");
                      onFinish?.Invoke(-1, "Json is Null");
                  }
              }
              ,
              (string error) =>
              {
                  Debug.LogError("拉取失败：" + pullOAuthUrl + " : " + error);
                  onFinish?.Invoke(-1, error);
              }
              , HTTPMethods.Post);
        }

        void GetToken(string code)
        {
            List<KeyValuePair<string, string>> listParam = new List<KeyValuePair<string, string>>();
            listParam.Add(new KeyValuePair<string, string>("client_id", client_id));
            listParam.Add(new KeyValuePair<string, string>("client_secret", client_secret));
            listParam.Add(new KeyValuePair<string, string>("provision_key", "function"));
            listParam.Add(new KeyValuePair<string, string>("code", code));
            listParam.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
            HttpHelper.SendRequest(getTokenUrl, listParam,
              (string json) =>
              {
                  if (!string.IsNullOrEmpty(json))
                  {
                      // The whole token object is replaced, so AccessToken returns the new token
                      // as soon as this assignment is made.
                      m_token = JsonMapper.ToObject<TokenModel>(json);
                      onFinish?.Invoke(0, m_token.access_token);
                      // expires_in is used as seconds; StartTimer schedules the refresh 200
                      // seconds before it ends.
                      StartTimer(m_token.expires_in);
                  }
                  else
                  {
                      Debug.LogError("Json is Null");
                      onFinish?.Invoke(-1, "Json is Null");
                  }
              }
              ,
              (string error) =>
              {
                  Debug.LogError("获取token失败：" + getTokenUrl + " : " + error);
                  onFinish?.Invoke(-1, error);

              }
              , HTTPMethods.Post);
        }

        /// <summary>
        /// 刷新Token
        /// </summary>
        void RefreshToken()
        {
            // m_token must be non-null here; callers arrive only through RefreshOAuthToken's check
            // or through the timer, which exists only after a token was stored.
            lock (this)
            {
                List<KeyValuePair<string, string>> listParam = new List<KeyValuePair<string, string>>();
                listParam.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
                listParam.Add(new KeyValuePair<string, string>("client_id", client_id));
                listParam.Add(new KeyValuePair<string, string>("client_secret", client_secret));
                listParam.Add(new KeyValuePair<string, string>("refresh_token", m_token.refresh_token));
                HttpHelper.SendRequest(refreshTokenUrl, listParam,
                  (string json) =>
                  {
                      if (!string.IsNullOrEmpty(json))
                      {
                          // A successful refresh restarts the timer with the new expiry, so the
                          // refresh cycle keeps going.
                          m_token = JsonMapper.ToObject<TokenModel>(json);
                          onFinish?.Invoke(0, m_token.access_token);
                          StartTimer(m_token.expires_in);
                      }
                      else
                      {
                          Debug.LogError("Json is Null");
                          onFinish?.Invoke(-1, "Json is Null");
                      }
                  }
                  ,
                  (string error) =>
                  {
                      Debug.Log("刷新token错误：" + refreshTokenUrl + " : " + error);
                      onFinish?.Invoke(-1, error);
                  }, HTTPMethods.Post);
            }
        }

        /// <summary>刷新token 定时器</summary>
        void StartTimer(int perTime)
        {
            // Disposing the old timer keeps a single refresh schedule alive.
            if (timer != null)
            {
                timer.Dispose();
            }
            RefreshInfo info = new RefreshInfo();
            TimerCallback timerCallback = new TimerCallback(OnUpdateTimer);
            // Due time and period are both expires_in minus 200 seconds, in milliseconds:
            // expires_in 7200 gives 7,000,000 ms. expires_in must exceed 200, because the Timer
            // constructor rejects a negative time.
            int total = (perTime - 200) * 1000;
            timer = new Timer(timerCallback, info, total, total);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not on Unity's main thread; the state object is ignored.
        /// </summary>
        void OnUpdateTimer(object obj)
        {
            RefreshToken();
        }

        /// <summary>
        /// Static, so it is shared by every instance; only the AccessToken getter locks on it.
        /// </summary>
        static readonly object lockObj = new object();
        /// <summary>
        /// Passed as the timer state; OnUpdateTimer never reads its count.
        /// </summary>
        private sealed class RefreshInfo
        {
            public int refreshCount;

            public RefreshInfo()
            {
                refreshCount = 0;
            }
        }
    }
}
