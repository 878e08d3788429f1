namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 封面(cover_type 1:文字封面，2:图片封面)
    /// </summary>
    public class CoverModel : BaseJson
    {
        public int cover_type;
        public string cover_url;
    }
}
