/*
 * Wraps BestHTTP requests in callback-style helpers. The untagged SendRequest overloads subscribe
 * to AsyncRequest, which reports through an AsyncSubject observed on the main thread. The tagged
 * overloads go through the tag-carrying Request, which calls back straight from the BestHTTP
 * response handler. API and texture URLs first pass through OAuthTokenManager.CheckToken, and a
 * 401 reply calls RefreshToken before the failure is reported. Typed variants pass the response
 * text to JsonUtil.JsonToObject, which delivers a model or an error message. Other paths stream a
 * file to disk and load textures, caching downloaded images under an MD5 of their final URL.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using BELREDOR.Net.Json;
using System.IO;
using UniRx;
using UnityEngine.Events;
using UnityEngine;


namespace BELREDOR.Net.Http
{

    /// <summary>
    /// Holds no fields; each call builds its own HTTPRequest and, where one is used, its own
    /// subject.
    /// </summary>
    public static class HttpHelper
    {

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="callback">Json回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequest(string url, UnityAction<string> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get)
        {
            // The raw response text is passed on unchanged; an empty url or any non-success reply
            // reaches errorCallback as the message of the exception built in AsyncRequest.
            AsyncRequest(url, null, method).Subscribe(
                 json =>
                 {
                     callback(json);
                 },
                 error =>
                 {
                     errorCallback(error.Message);
                 });
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="fieldList">字段列表</param>
        /// <param name="callback">Json回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequest(string url, List<KeyValuePair<string, string>> fieldList, UnityAction<string> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Post)
        {
            // Post is the default here, unlike the Get default of the url-only overload;
            // AsyncRequest adds each pair as a form field, and an empty list adds none.
            AsyncRequest(url, fieldList, method).Subscribe(
                 json =>
                 {
                     callback(json);
                 },
                 error =>
                 {
                     errorCallback(error.Message);
                 });
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="callback">Json回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequest<T>(string url, UnityAction<JsonModel<T>> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            AsyncRequest(url, null, method).Subscribe(
                               json =>
                               {
                                   // Parsing starts only after the text arrives on the main
                                   // thread, and JsonUtil decides whether callback or
                                   // errorCallback gets the result, so a body it cannot parse can
                                   // still fail after a successful HTTP reply.
                                   JsonUtil.JsonToObject<T>(json, callback, errorCallback);
                               },
                               error =>
                               {
                                   errorCallback(error.Message);
                               });
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="callback">Json回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequestList<T>(string url, UnityAction<JsonModelList<T>> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            AsyncRequest(url, null, method).Subscribe(
                               json =>
                               {
                                   // Same request path as SendRequest<T>; the JsonModelList
                                   // callback type makes C# pick the JsonUtil overload that builds
                                   // a list model.
                                   JsonUtil.JsonToObject<T>(json, callback, errorCallback);
                               },
                               error =>
                               {
                                   errorCallback(error.Message);
                               });
        }

        internal static void SendRequestPageList<T>(string url, UnityAction<JsonModelPageList<T>> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            AsyncRequest(url, null, method).Subscribe(
                               json =>
                               {
                                   // Like the list variant, but the JsonModelPageList callback
                                   // type selects the paged-model overload of
                                   // JsonUtil.JsonToObject.
                                   JsonUtil.JsonToObject<T>(json, callback, errorCallback);
                               },
                               error =>
                               {
                                   errorCallback(error.Message);
                               });
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="tag">标记</param>
        /// <param name="callback">Json与tag回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequest<T>(string url, object tag, UnityAction<JsonModel<T>, object> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            // Uses the callback-based Request instead of AsyncRequest so the tag can travel on
            // HTTPRequest.Tag; the callback therefore runs directly in the BestHTTP handler, not
            // through ObserveOnMainThread.
            Request(url, tag,
                (jsonStr, Tag) =>
                {
                    // Adapts the two-argument callback to the one-argument form this JsonUtil
                    // overload takes, capturing the tag read back from the request.
                    UnityAction<JsonModel<T>> taggedCallback = jsonModel =>
                    {
                        callback(jsonModel, Tag);
                    };
                    JsonUtil.JsonToObject(jsonStr, taggedCallback, errorCallback);
                }, method, null, errorCallback);
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="tag">标记</param>
        /// <param name="callback">Json与tag回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="method">Mothods</param>
        public static void SendRequestList<T>(string url, object tag, UnityAction<JsonModelList<T>, object> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            Request(url, tag,
                (jsonStr, Tag) =>
                {
                    // JsonUtil has an overload that takes the tag itself here, so no wrapping
                    // closure is needed.
                    JsonUtil.JsonToObject<T>(jsonStr, Tag, callback, errorCallback);
                }, method, null, errorCallback);
        }

        internal static void SendRequestPageList<T>(string url, object tag, UnityAction<JsonModelPageList<T>, object> callback, UnityAction<string> errorCallback, HTTPMethods method = HTTPMethods.Get) where T : BaseJson
        {
            Request(url, tag,
                (jsonStr, Tag) =>
                {
                    // Paged counterpart of the tagged list request; the tag is passed through the
                    // same way.
                    JsonUtil.JsonToObject<T>(jsonStr, Tag, callback, errorCallback);
                }, method, null, errorCallback);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url">请求Url</param>
        /// <param name="savePath">存储路径</param>
        /// <returns></returns>
        public static IObservable<Unit> DownloadFleAsObservable(string url, string savePath)
        {
            // AsyncSubject holds back OnNext until OnCompleted, so subscribers see a single Unit
            // only once the whole file has been written.
            AsyncSubject<Unit> subject = new AsyncSubject<Unit>();
            // An empty url fails at once without sending anything; the error is still delivered on
            // the main thread, like a network failure.
            if (string.IsNullOrEmpty(url))
            {
                subject.OnError(new Exception("Url is Null"));
                subject.OnCompleted();
                return subject.ObserveOnMainThread();
            }

            // Captured by the response callback, which BestHTTP invokes repeatedly while
            // streaming, so the flag persists between those calls and records whether the file
            // exists yet.
            bool written = false;
            HTTPRequest request = new HTTPRequest(new Uri(url), (req, resp) =>
            {
                // An error reply (e.g. a 404 page) is reported as a failure and is not written to
                // savePath.
                if (resp == null || !resp.IsSuccess)
                {
                    // With status 404 and message Not Found, for example, the text reads "Download
                    // Failed: 404/Not Found"; with no response at all it is just "Download
                    // Failed".
                    subject.OnError(new Exception("Download Failed" + (resp == null ? "" : ": " + resp.StatusCode + "/" + resp.Message)));
                    subject.OnCompleted();
                    return;
                }
                // Each streaming callback hands over the fragments received since the previous
                // one, which is why later writes append rather than rewrite.
                List<byte[]> fragments = resp.GetStreamedFragments();

                if (fragments != null)
                {
                    // The first write replaces any file already at savePath; each later streaming
                    // callback adds only its own fragments after the bytes written before.
                    using (FileStream fs = new FileStream(savePath, written ? FileMode.Append : FileMode.Create))
                    {
                        foreach (byte[] data in fragments)
                        {
                            fs.Write(data, 0, data.Length);
                        }
                    }
                    // Set only after fragments were actually written, so a callback with no
                    // fragments cannot switch the next write to Append before the file was
                    // created.
                    written = true;
                }

                // The final streaming callback may still carry fragments, so the completion check
                // comes after the write above.
                if (resp.IsStreamingFinished)
                {
                    subject.OnNext(Unit.Default);
                    subject.OnCompleted();
                }
            });
            //Streamiing
            request.UseStreaming = true;
            // Fragment size in bytes (100 KiB); if fragments are cut at this size, a 250000-byte
            // body arrives as 102400, 102400 and 45200 bytes.
            request.StreamFragmentSize = 102400;
            // Keeps BestHTTP from answering from its cache, so the saved bytes come from the
            // server.
            request.DisableCache = true;

            // Send only queues the request; the observable returns at once and the outcome arrives
            // later through the streaming callback.
            request.Send();
            return subject.ObserveOnMainThread();
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="url">图片地址</param>
        /// <param name="callback">回调</param>
        /// <param name="errorCallback">失败回调</param>
        /// <param name="width">宽度 最大2048</param>
        public static void LoadTexture(string url, UnityAction<Texture2D> callback, UnityAction<string> errorCallback, int width = 0)
        {
            // Rejects empty or invalid URLs synchronously, so errorCallback may run before
            // LoadTexture returns.
            if (string.IsNullOrEmpty(url) || !NetUtil.CheckURLValid(url))
            {
                errorCallback("Error URL：" + url);
                return;
            }

            // May rewrite url for the requested width, and CheckToken below may rewrite it again;
            // both changes happen before the cache name is taken.
            NetUtil.ImageURL(ref url, width);

            OAuthTokenManager.CheckToken(ref url);

            // The MD5 is computed from the final url, so the same image requested at two widths,
            // or with a changed token part, is cached as two different files.
            string saveFile = NetUtil.StrToMD5(url);

            //先判断是否存在
            if (NetUtil.CheckFileExists(Misc.Config.ImageDirectory, saveFile))
            {
                //存在就加载显示
                Texture2D texture2D = LoadTexture2D(saveFile);
                // A cache hit reads the file synchronously and calls back before LoadTexture
                // returns; callback gets null if BytesToTexture2D caught an exception.
                callback(texture2D);
            }
            else
            {
                //先下载保存 再加载显示
                DownloadTextureAsObservable(url, saveFile).Subscribe(bytes =>
                {
                    // A failed decode yields a null texture on this path as well.
                    Texture2D texture2D = BytesToTexture2D(bytes);
                    callback(texture2D);
                }, error =>
                {
                    errorCallback(error.Message);
                });
            }

        }

        private static Texture2D LoadTexture2D(string name)
        {
            // The path is the image directory, a "//" separator and the MD5 name computed in
            // LoadTexture.
            byte[] bytes = File.ReadAllBytes(Misc.Config.ImageDirectory + "//" + name);
            return BytesToTexture2D(bytes);
        }

        private static Texture2D BytesToTexture2D(byte[] bytes)
        {
            try
            {
                // The 0x0 texture is a placeholder; LoadImage replaces its size and pixels with
                // those decoded from the PNG or JPG bytes.
                Texture2D texture2D = new Texture2D(0, 0);
                texture2D.LoadImage(bytes);
                return texture2D;
            }
            catch (Exception ex)
            {
                // The exception is only logged, so callers receive null instead of an exception.
                Debug.LogError(ex.Message);
            }
            return null;
        }

        private static IObservable<byte[]> DownloadTextureAsObservable(string url, string saveFile)
        {
            // As in the other helpers, the byte array reaches subscribers only when OnCompleted
            // runs at the end of the handler.
            AsyncSubject<byte[]> subject = new AsyncSubject<byte[]>();

            // Sent as given with no fields; LoadTexture has already passed this url through
            // CheckToken.
            HTTPManager.SendRequest(url, (req, resp) =>
            {
                switch (req.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Initial:
                    case HTTPRequestStates.Queued:
                    case HTTPRequestStates.Processing:
                    case HTTPRequestStates.Finished:
                        if (resp != null && resp.IsSuccess)
                        {
                            // OnNext comes before the file write, but AsyncSubject releases the
                            // value only at OnCompleted below, so the cache file exists by the
                            // time subscribers run and the next LoadTexture for this url takes the
                            // cached branch.
                            subject.OnNext(resp.Data);
                            //下载成功 可以做一些保存等操作
                            NetUtil.CreateFile(Misc.Config.ImageDirectory, saveFile, resp.Data);
                        }
                        else
                        {
                            subject.OnError(new Exception(req.State + " : " + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message)));
                        }
                        break;
                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    default:
                        subject.OnError(new Exception(req.State + " : " + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message)));
                        break;
                }
                // Runs on every path; after OnError it has no effect, since the subject has
                // already terminated.
                subject.OnCompleted();
            });

            return subject.ObserveOnMainThread();
        }

        /// <summary>
        /// Callback counterpart of AsyncRequest: results go straight to onFinished or onFailed from
        /// the BestHTTP handler rather than through a subject.
        /// </summary>
        private static void Request(string url, UnityAction<string> onFinished, HTTPMethods method = HTTPMethods.Get, List<KeyValuePair<string, string>> fieldList = null, UnityAction<string> onFailed = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                // An empty url returns without creating a request, reporting the problem through
                // onFailed when one was given.
                onFailed?.Invoke("Error URL: " + url);
                return;
            }

            OAuthTokenManager.CheckToken(ref url);

            HTTPRequest request = new HTTPRequest(new Uri(url), method, (req, resp) =>
             {
                 switch (req.State)
                 {
                     // The request finished without any problem.
                     case HTTPRequestStates.Initial:
                     case HTTPRequestStates.Queued:
                     case HTTPRequestStates.Processing:
                     case HTTPRequestStates.Finished:
                         if (resp != null)
                         {
                             if (resp.IsSuccess)
                             {
                                 // DataAsText is the body decoded as text; this path passes it on
                                 // without parsing.
                                 onFinished(resp.DataAsText);
                             }
                             else
                             {
                                 // A 401 asks OAuthTokenManager to refresh using the
                                 // token-adjusted url, but this request is not retried, and the
                                 // caller still receives the failure text, such as
                                 // "401:Unauthorized".
                                 if (resp.StatusCode == 401)
                                 {
                                     OAuthTokenManager.RefreshToken(url);
                                 }
                                 onFailed(resp.StatusCode + ":" + resp.Message);
                             }
                         }
                         else
                         {
                             Debug.LogError("Request content is null !");
                             onFailed("Request content is null !");
                         }
                         break;
                     // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                     default:
                         // Reached for request states outside the listed cases, such as an aborted
                         // or timed-out request; the message names the state and, when a response
                         // exists, its status.
                         Debug.LogError("Request failed:" + req.State + ":" + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message));
                         onFailed("Request failed:" + req.State + ":" + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message));
                         break;
                 }
             });
            // Fields are added after the request is built but before Send, in list order.
            if (fieldList != null)
            {
                for (int i = 0; i < fieldList.Count; i++)
                {
                    request.AddField(fieldList[i].Key, fieldList[i].Value);
                }
            }
            request.Send();
        }

        /// <summary>
        /// Same flow as the untagged overload, plus a caller-supplied tag stored on the request and
        /// handed back with the response text.
        /// </summary>
        private static void Request(string url, object Tag, UnityAction<string, object> onFinished, HTTPMethods method = HTTPMethods.Get, List<KeyValuePair<string, string>> fieldList = null, UnityAction<string> onFailed = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                onFailed?.Invoke("Error URL: " + url);
                return;
            }

            OAuthTokenManager.CheckToken(ref url);

            HTTPRequest request = new HTTPRequest(new Uri(url), method, (req, resp) =>
            {
                switch (req.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Initial:
                    case HTTPRequestStates.Queued:
                    case HTTPRequestStates.Processing:
                    case HTTPRequestStates.Finished:
                        if (resp != null)
                        {
                            if (resp.IsSuccess)
                            {
                                // req.Tag is the object assigned before Send, so the caller gets
                                // back the same tag it passed in.
                                onFinished(resp.DataAsText, req.Tag);
                            }
                            else
                            {
                                if (resp.StatusCode == 401)
                                {
                                    OAuthTokenManager.RefreshToken(url);
                                }
                                onFailed(resp.StatusCode + ":" + resp.Message);
                            }
                        }
                        else
                        {
                            Debug.LogError("Request content is null !");
                            onFailed("Request content is null !");
                        }
                        break;
                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    default:
                        Debug.LogError("Request failed:" + req.State + ":" + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message));
                        onFailed("Request failed:" + req.State + ":" + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message));
                        break;
                }
            });
            if (fieldList != null)
            {
                for (int i = 0; i < fieldList.Count; i++)
                {
                    request.AddField(fieldList[i].Key, fieldList[i].Value);
                }
            }
            // Must be assigned before Send so the handler can read it from req.Tag.
            request.Tag = Tag;
            request.Send();
        }

        /// <summary>
        /// Every untagged SendRequest overload goes through here; it yields the response text once,
        /// or an error, on the main thread.
        /// </summary>
        private static IObservable<string> AsyncRequest(string url, List<KeyValuePair<string, string>> fieldList = null, HTTPMethods methods = HTTPMethods.Get)
        {
            AsyncSubject<string> subject = new AsyncSubject<string>();
            if (string.IsNullOrEmpty(url))
            {
                subject.OnError(new Exception("Url is Null"));
                subject.OnCompleted();
                return subject.ObserveOnMainThread();
            }

            // CheckToken may replace url, and this adjusted url is the one handed to RefreshToken
            // on a 401.
            OAuthTokenManager.CheckToken(ref url);
            HTTPRequest request = new HTTPRequest(new Uri(url), methods, (req, resp) =>
             {
                 switch (req.State)
                 {
                     // The request finished without any problem.
                     case HTTPRequestStates.Initial:
                     case HTTPRequestStates.Queued:
                     case HTTPRequestStates.Processing:
                     case HTTPRequestStates.Finished:
                         if (resp != null)
                         {
                             if (resp.IsSuccess)
                             {
                                 subject.OnNext(resp.DataAsText);
                             }
                             else
                             {
                                 if (resp.StatusCode == 401)
                                 {
                                     OAuthTokenManager.RefreshToken(url);
                                 }
                                 // The status and message become the exception text, which the
                                 // SendRequest overloads pass to errorCallback unchanged.
                                 subject.OnError(new Exception(resp.StatusCode + ":" + resp.Message));
                             }
                         }
                         else
                         {
                             subject.OnError(new Exception("Response is Null"));
                         }
                         break;
                     // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                     default:
                         subject.OnError(new Exception(req.State + " : " + (resp == null ? "null" : resp.StatusCode + "/" + resp.Message)));
                         break;
                 }
                 // Completing releases the stored OnNext value to subscribers; after OnError this
                 // call has no further effect.
                 subject.OnCompleted();
             });

            // An empty list is treated like null, so no fields are added.
            if (fieldList != null && fieldList.Count > 0)
            {
                for (int i = 0; i < fieldList.Count; i++)
                {
                    request.AddField(fieldList[i].Key, fieldList[i].Value);
                }
            }
            request.Send();
            // Subscribers receive the result on Unity's main thread regardless of which thread ran
            // the BestHTTP handler.
            return subject.ObserveOnMainThread();
        }
    }

}
