/*
 * Plain data for one video entered in an activity, carrying a local file path beside the stored
 * address and the cover image.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 活动参赛视频
    /// </summary>
    public class ActivityVideoModel : BaseJson
    {
        public string name;
        public int number;
        public string username;
        public string kindergarten;
        public string intro;
        public int vote_num;
        public string local_path;
        public string oss_url;
        public string cover_url;
    }
}
