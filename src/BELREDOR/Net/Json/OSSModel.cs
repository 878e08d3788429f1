namespace BELREDOR.Net.Json
{
    /// <summary>
    /// STS credentials for the object store. endpoint starts with http://, and expiration is a
    /// date string that DateTime.Parse reads.
    /// </summary>
    public class OSSModel : BaseJson
    {
        public string endpoint;
        public string oss_bucket;
        public string access_key_id;
        public string access_key_secret;
        public string security_token;
        public string expiration;
    }
}
