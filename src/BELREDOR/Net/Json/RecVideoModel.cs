/*
 * A listed video carrying both a local file path and a stored address, plus its cover.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 视频：local_path 为本机录制的文件，不存在时播放 oss_url
    /// </summary>
    public class RecVideoModel : BaseJson
    {
        public string name;
        public string local_path;
        public string oss_url;
        public string cover_url;
    }
}
