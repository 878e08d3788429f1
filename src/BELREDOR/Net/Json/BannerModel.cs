namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 首页Banner：type 1 为图片(url)；content 为以 '|' 分隔的多条内容
    /// </summary>
    public class BannerModel : BaseJson
    {
        public int type;
        public string url;
        public string content;
    }
}
