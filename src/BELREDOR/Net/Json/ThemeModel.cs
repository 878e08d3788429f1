/*
 * A background theme asset giving its theme id and image address.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 背景图片主题
    /// </summary>
    public class ThemeModel : AssetModel
    {
        public int theme_id;
        public string url;
    }
}
