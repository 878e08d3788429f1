namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 素材：名称与缩略图
    /// </summary>
    public class AssetModel : BaseJson
    {
        public string name;
        public string thum_url;
    }
}
