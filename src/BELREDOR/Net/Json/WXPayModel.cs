namespace BELREDOR.Net.Json
{
    /// <summary>
    /// WeChat Pay request parameters, handed on whole as JSON to the payment SDK.
    /// </summary>
    public class WXPayModel : BaseJson
    {
        public string appid;
        public string partnerid;
        public string prepayid;
        public string package;
        public string noncestr;
        public string timestamp;
        public string sign;
    }
}
