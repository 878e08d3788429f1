namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 涂鸦素材
    /// </summary>
    public class GraffitiModel : AssetModel
    {
    }
}
