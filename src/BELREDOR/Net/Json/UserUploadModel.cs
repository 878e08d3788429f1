/*
 * An uploaded image with its own material id and address; it keeps AssetModel's GetAssetId answer
 * of 0.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 用户上传或涂鸦的图片
    /// </summary>
    public class UserUploadModel : UserAssetModel
    {
        public int material_id;
        public string url;
    }
}
