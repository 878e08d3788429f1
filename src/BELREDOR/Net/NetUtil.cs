using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace BELREDOR.Net
{
    /// <summary>
    /// 网络与缓存文件的工具方法
    /// </summary>
    public static class NetUtil
    {
        private const int MaxImageWidth = 2048;

        public static bool IsNetworkReachable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        /// <summary>
        /// True only for an absolute http or https address; local paths and cache keys are not
        /// URLs.
        /// </summary>
        public static bool CheckURLValid(string url)
        {
            Uri uri;
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// 按宽度取图：加上 OSS 缩放参数，宽度最大 2048；width 不大于 0 或已有缩放参数时不变
        /// </summary>
        public static void ImageURL(ref string url, int width)
        {
            if (width <= 0 || string.IsNullOrEmpty(url) || url.Contains("x-oss-process="))
            {
                return;
            }
            url += (url.Contains("?") ? "&" : "?") + "x-oss-process=image/resize,w_" + Mathf.Min(width, MaxImageWidth);
        }

        /// <summary>
        /// 32 lowercase hex digits of the MD5 of the UTF-8 text, used as a cache file name.
        /// </summary>
        public static string StrToMD5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static bool CheckFileExists(string dir, string name)
        {
            return File.Exists(Path.Combine(dir, name));
        }

        /// <summary>
        /// Writes bytes to dir/name, creating dir if needed and replacing any older file.
        /// </summary>
        public static void CreateFile(string dir, string name, byte[] bytes)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(Path.Combine(dir, name), bytes);
        }
    }
}
