// Stand-in for UnityEngine.Networking: UnityWebRequest (as far as the app's audio loading uses it),
// DownloadHandlerAudioClip, UnityWebRequestMultimedia, and the transport that UnityWebRequest and
// WWW share: HTTP(S) through HttpClient and file:// from disk on a background thread, the reply
// handed to the main thread with EngineLoop.Post. HTTP goes through the shared client of
// stubs/BestHTTP/HttpTransport.cs, where host names under "localhost" connect to loopback.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpReply
    {
        public long Code;
        public string Reason;
        public byte[] Data;
        /// <summary>Set when no answer came: connection, file or URL trouble.</summary>
        public string Failure;
    }

    internal static class HttpTransport
    {
        /// <summary>The disk path of a file:// URL or of a plain absolute path; null for other URLs.</summary>
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring(5).TrimStart('/'));
                return path.Length > 1 && path[1] == ':' ? path : "/" + path;
            }
            return Path.IsPathRooted(url) && !url.Contains("://") ? url : null;
        }

        /// <summary>Fetches the URL off the main thread; done runs on the main thread at the start of a later frame.</summary>
        internal static void Fetch(string url, Action<HttpReply> done)
        {
            Task.Run(async () =>
            {
                var reply = new HttpReply();
                try
                {
                    string path = LocalPath(url ?? "");
                    if (path != null)
                    {
                        reply.Data = await File.ReadAllBytesAsync(path);
                    }
                    else
                    {
                        using (HttpResponseMessage response = await BestHTTP.HttpTransport.Client.GetAsync(url))
                        {
                            reply.Code = (long)response.StatusCode;
                            reply.Reason = response.ReasonPhrase;
                            reply.Data = await response.Content.ReadAsByteArrayAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    reply.Failure = e.Message;
                }
                EngineLoop.Post(() => done(reply));
            });
        }
    }

    public class UnityWebRequest
    {
        private readonly string m_Url;
        internal DownloadHandler m_DownloadHandler;
        private UnityWebRequestAsyncOperation m_Operation;

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            m_Url = url;
            m_DownloadHandler = downloadHandler;
        }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be reused");
            }
            m_Operation = new UnityWebRequestAsyncOperation();
            HttpTransport.Fetch(m_Url, reply =>
            {
                error = reply.Failure ?? (reply.Code >= 400 ? "HTTP/1.1 " + reply.Code + " " + reply.Reason : null);
                if (error == null)
                {
                    m_DownloadHandler?.Receive(reply.Data);
                }
                isDone = true;
                m_Operation.Complete();
            });
            return m_Operation;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public abstract class DownloadHandler
    {
        internal abstract void Receive(byte[] data);
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip m_Clip;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
        }

        internal override void Receive(byte[] data)
        {
            m_Clip = AudioClip.FromBytes(data);
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.m_DownloadHandler as DownloadHandlerAudioClip)?.m_Clip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
    }
}
