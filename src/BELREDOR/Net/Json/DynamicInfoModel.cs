namespace BELREDOR.Net.Json
{
    /// <summary>
    /// Addresses of a dynamic element's asset bundle, one per platform.
    /// </summary>
    public class DynamicInfoModel : BaseJson
    {
        public string ios_url;
        public string android_url;
        public string win_url;
    }
}
