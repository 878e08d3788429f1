namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 最新版本：version 为版本号(如 1.2.0)，download_url 为安装包地址
    /// </summary>
    public class VersionModel : BaseJson
    {
        public string version;
        public string download_url;
    }
}
