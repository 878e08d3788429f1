/*
 * Holds app-wide settings as static properties. The API property loads an OMAPI asset from
 * Resources on first use and caches it. Url and the share builders read that asset's apiState to
 * pick a base host. Platform is fixed, so APPID and EffectDirectory always take the Android
 * branch. Each directory property builds a path under Root, some nested under UserServices.UserId,
 * and creates the folder on every read, so Root must be set before any of them is used.
 */
using BELREDOR.Net.Http;
using BELREDOR.Service;
using System.IO;
using UnityEngine;

namespace BELREDOR.Misc
{
    public static class Config
    {
        /// <summary>
        /// Filled on the first read of API. If the asset is missing, Resources.Load returns null
        /// and the cache stays empty, so every later read tries the load again.
        /// </summary>
        static OMAPI api;

        public static OMAPI API
        {
            get
            {
                if (api == null)
                {
                    api = Resources.Load<OMAPI>("Config/OMAPI");
                }
                return api;
            }
        }

        public static EnumPlatform Platform
        {
            get
            {
                // Hard-coded, so every switch on Platform takes the Android case; APPID therefore
                // returns 2001.
                return EnumPlatform.Android;
            }
        }

        public static int APPID {
            get
            {/*这个是在开发人员使用机构课程资料的ID对于学生来说 不存在*/
                // Linux and Window share 2003, and the default case returns 2002, the same as IOS.
                switch (Platform)
                {
                    case EnumPlatform.Linux:
                    case EnumPlatform.Window:
                        return 2003;
                    case EnumPlatform.Android:
                        return 2001;
                    case EnumPlatform.IOS:
                        return 2002;
                    default:
                        return 2002;
                }
            }
        }

        /// <summary>
        /// If this is still null, C# string concatenation treats it as empty, so the directory
        /// paths start at the filesystem root, e.g. "/ABs".
        /// </summary>
        public static string Root
        {
            get;
            set;
        }

        public static string ABDirectory
        {
            get
            {
                string directory = Root + "/ABs";
                // Directory.CreateDirectory also creates missing parents, so Root itself need not
                // exist yet. Callers can write into the returned path at once.
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string ImageDirectory
        {
            get
            {
                string directory = Root + "/Images";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string DynamicDirectory
        {
            get
            {
                string directory = Root + "/Dynamic";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string SoundDirectory
        {
            get
            {
                // This is a per-user folder: with Root "/data" and UserId 7 the path is
                // "/data/7/Sounds". It changes whenever UserId changes.
                string directory = Root + "/"+UserServices.UserId +"/Sounds";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string MusicDirectory
        {
            get
            {
                string directory = Root + "/Musics";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string ParticlesDirectory
        {
            get
            {
                string directory = Root + "/Particles";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string EffectDirectory
        {
            get
            {
                // The enum is cast to its integer value, so the folder name is the number behind
                // EnumPlatform.Android, not the word.
                string directory = Root + "/Effect/" + (int)Platform;
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }
        
        public static string CMDirectory
        {
            get {
                string directory = Root + "/"+ UserServices.UserId +"/CM";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }
        public static string RecordDirectory
        {
            get
            {
                string directory = Root + "/"+UserServices.UserId+"/Videos";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                return directory;
            }
        }
        
        /// <summary>    
        /// 转换  API URL 为 URL
        /// </summary>
        /// <param name="apiStr"></param>
        /// <returns></returns>
        public static string Url(string apiStr)
        {
            // Prepends the base host chosen by apiState. For example, "/v1/x" under Product
            // becomes productWebSite + "/v1/x". An unlisted state falls through and returns apiStr
            // unchanged.
            switch (API.apiState)
            {
                case APIState.Local:
                    return API.localWebSite + apiStr;
                case APIState.Development:
                    return API.devWebSite + apiStr;
                case APIState.Test:
                    return API.testWebSite + apiStr;
                case APIState.ABTest:
                    return API.abTestWebSite + apiStr;
                case APIState.Product:
                    return API.productWebSite + apiStr;
                default:
                    break;
            }
            return apiStr;
        }

        private static string ShareUrl
        {
            get
            {
                // Local, Development and Test share the test share host, while ABTest and Product
                // use the production one. Any other state yields null, which concatenation turns
                // into an empty prefix.
                switch (API.apiState)
                {
                    case APIState.Local:
                    case APIState.Development:
                    case APIState.Test:
                        return API.testShareHost;
                    case APIState.ABTest:
                    case APIState.Product:
                        return API.productShareHost;
                }
                return null;
            }
        }

        public static string ShareVideo(string videoUrl)
        {
            // videoUrl is appended exactly as given.
            return ShareUrl + "?video_url=" + videoUrl;
        }

        public static string ShareCM(string cmId,string pid = null)
        {
            string url = ShareUrl;
            url += "?courseware_id=" + cmId;
            // page_id is added only for a non-empty pid. ShareCM("12") gives
            // host?courseware_id=12, and ShareCM("12","3") gives host?courseware_id=12&page_id=3.
            url += string.IsNullOrEmpty(pid) ? "" : "&page_id=" + pid;
            return url;
        }
    }
}
