using BELREDOR.Misc;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 特效：type 1 为镜头特效(lens_type)，type 2 为粒子特效(按平台的资源包)
    /// </summary>
    public class EffectModel : BaseJson
    {
        public int effect_id;
        public int type;
        public int lens_type;
        public string name;
        public string thum_url;
        public string sound_url;
        public string ios_url;
        public string android_url;
        public string win_url;

        /// <summary>
        /// The particle bundle's address for the running platform; platforms not listed get null.
        /// </summary>
        public string Url()
        {
            switch (Config.Platform)
            {
                case EnumPlatform.IOS:
                    return ios_url;
                case EnumPlatform.Android:
                    return android_url;
                case EnumPlatform.Linux:
                case EnumPlatform.Window:
                    return win_url;
            }
            return null;
        }
    }
}
