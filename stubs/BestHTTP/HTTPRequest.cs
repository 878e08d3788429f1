// Stand-in for BestHTTP's HTTPRequest: a real HTTP request through HttpClient. Form fields go
// out as application/x-www-form-urlencoded. The callback runs on the main thread: once when the
// request ends, and with UseStreaming also once per StreamFragmentSize bytes received (State
// Processing) before the final call (State Finished, IsStreamingFinished). A request that fails
// ends in Error, ConnectionTimedOut or TimedOut with a null response. Like the
// library, sending makes its cache folder, persistentDataPath/HTTPCache; nothing is cached there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// BestHTTP's HTTPMethods also has Head, Put, Delete, Patch and more; this stub has only Get
    /// and Post.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post
    }

    /// <summary>
    /// BestHTTP also has an Aborted state for requests ended by Abort; this stub has no Abort and
    /// no such state.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        ConnectionTimedOut,
        TimedOut
    }

    public class HTTPRequest
    {
        private static int s_Generation;

        private readonly Uri m_Uri;
        private readonly HTTPMethods m_Method;
        private readonly OnRequestFinishedDelegate m_Callback;
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        static HTTPRequest()
        {
            EngineLoop.ResetRequested += () => Interlocked.Increment(ref s_Generation);
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            m_Uri = uri;
            m_Method = methodType;
            m_Callback = callback;
        }

        public object Tag { get; set; }

        public bool UseStreaming { get; set; }

        public int StreamFragmentSize { get; set; } = 4 * 1024;

        /// <summary>Kept as set; the stand-in keeps no response cache.</summary>
        public bool DisableCache { get; set; }

        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public HTTPRequest Send()
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "HTTPCache"));
            State = HTTPRequestStates.Queued;
            int generation = s_Generation;
            Task.Run(() => RunAsync(generation));
            return this;
        }

        private async Task RunAsync(int generation)
        {
            // The library sets time limits per request through its Timeout and ConnectTimeout
            // properties, 60 and 20 seconds by default; here the limits are the same fixed values
            // for every request.
            using var timeout = new CancellationTokenSource(HttpTransport.RequestTimeout);
            try
            {
                using var message = new HttpRequestMessage(m_Method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, m_Uri);
                if (m_Fields.Count > 0)
                {
                    message.Content = new FormUrlEncodedContent(m_Fields);
                }
                using HttpResponseMessage reply = await HttpTransport.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                var response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase ?? string.Empty);
                using Stream body = await reply.Content.ReadAsStreamAsync(timeout.Token);
                if (UseStreaming)
                {
                    int size = Math.Max(1, StreamFragmentSize);
                    int read;
                    do
                    {
                        var fragment = new byte[size];
                        read = await body.ReadAtLeastAsync(fragment, size, false, timeout.Token);
                        if (read == size)
                        {
                            response.AddFragment(fragment);
                            Report(generation, HTTPRequestStates.Processing, response);
                        }
                        else if (read > 0)
                        {
                            response.AddFragment(fragment.AsSpan(0, read).ToArray());
                        }
                    }
                    while (read == size);
                }
                else
                {
                    var data = new MemoryStream();
                    await body.CopyToAsync(data, timeout.Token);
                    response.Data = data.ToArray();
                }
                Report(generation, HTTPRequestStates.Finished, response);
            }
            catch (Exception ex)
            {
                HTTPRequestStates state = timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                    : HasTimeout(ex) ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                Report(generation, state, null);
            }
        }

        private static bool HasTimeout(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
            {
                if (ex is TimeoutException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>State and the finished flag change on the main thread, right before the callback,
        /// so each call sees its own state.</summary>
        private void Report(int generation, HTTPRequestStates state, HTTPResponse response)
        {
            EngineLoop.Post(() =>
            {
                if (generation != s_Generation)
                {
                    return;
                }
                State = state;
                if (response != null && state == HTTPRequestStates.Finished)
                {
                    response.IsStreamingFinished = true;
                }
                m_Callback?.Invoke(this, response);
            });
        }
    }
}
