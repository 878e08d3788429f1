namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 可放到页上成为图片或动态元素的素材
    /// </summary>
    public class UserAssetModel : AssetModel
    {
    }
}
