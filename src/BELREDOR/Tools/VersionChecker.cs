/*
 * Fetches the server's version record, compares it with the app's own version and hands the
 * outcome to the static OnCompleted callback; only the callback assigned when the reply is handled
 * receives it.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Tools
{
    /// <summary>
    /// 版本检查。Version 为本机版本；Checker 向服务器取最新版本，OnCompleted 得到 (0, 新版本的下载地址)，
    /// 已是最新时为 (0, null)；服务器拒绝时为它的 code 与 msg，请求失败为 -1
    /// </summary>
    public static class VersionChecker
    {
        public static UnityAction<int, string> OnCompleted;

        public static string Version
        {
            get { return Application.version; }
        }

        public static void Checker()
        {
            HttpHelper.SendRequest<VersionModel>(Config.Url(Config.API.version), jsonModel =>
            {
                if (jsonModel.code == 0 && jsonModel.result != null)
                {
                    OnCompleted?.Invoke(0, IsNewer(jsonModel.result.version) ? jsonModel.result.download_url : null);
                }
                else
                {
                    // A code of 0 that comes without a result is reported as -2 with the server's
                    // msg, so a 0 always means a usable answer.
                    OnCompleted?.Invoke(jsonModel.code == 0 ? -2 : jsonModel.code, jsonModel.msg);
                }
            }, error =>
            {
                OnCompleted?.Invoke(-1, error);
            });
        }

        private static bool IsNewer(string serverVersion)
        {
            System.Version server, local;
            // Both strings must parse as System.Version and are compared field by field, so
            // "1.2.10" is newer than "1.2.9"; if either fails to parse, the result is false and
            // the callback gets (0, null).
            return System.Version.TryParse(serverVersion, out server) && System.Version.TryParse(Version, out local) && server > local;
        }
    }
}
