namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 素材：名称与缩略图
    /// </summary>
    public class AssetModel : BaseJson
    {
        public string name;
        public string thum_url;

        /// <summary>
        /// The id the server knows this asset by; kinds without one answer 0.
        /// </summary>
        public virtual int GetAssetId()
        {
            return 0;
        }
    }
}
