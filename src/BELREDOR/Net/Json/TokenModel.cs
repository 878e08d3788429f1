namespace BELREDOR.Net.Json
{
    /// <summary>
    /// OAuth2 token reply; expires_in is in seconds.
    /// </summary>
    public class TokenModel : BaseJson
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
    }
}
