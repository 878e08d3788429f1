// Stand-in for UnityEngine.WWW: a real download of an http(s) or file:// URL (see HttpTransport),
// finished on the main thread between frames. A coroutine waits on it while keepWaiting.
using System;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly string m_Url;
        private byte[] m_Bytes;
        private AssetBundle m_AssetBundle;

        public WWW(string url)
        {
            m_Url = url;
            HttpTransport.Fetch(url, reply =>
            {
                error = reply.Failure ?? (reply.Code >= 400 ? reply.Code + " " + reply.Reason : null);
                m_Bytes = reply.Data ?? Array.Empty<byte>();
                isDone = true;
            });
        }

        /// <summary>Downloads like new WWW(url); no cache is kept between calls.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public override bool keepWaiting => !isDone;

        /// <summary>A new texture of the downloaded image; a blank 2x2 one when the bytes are no image.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(m_Bytes);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && isDone && error == null)
                {
                    string path = HttpTransport.LocalPath(m_Url) ?? Uri.UnescapeDataString(new Uri(m_Url).AbsolutePath);
                    m_AssetBundle = AssetBundle.FromBytes(m_Bytes, Path.GetFileNameWithoutExtension(path));
                }
                return m_AssetBundle;
            }
        }
    }
}
