/*
 * A recorded-video element keeping both a local file and a stored address for the video and for
 * its cover, with the duration held as text.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 录屏视频元素；duration 为秒数
    /// </summary>
    public class ERecordVideoModel : ElementModel
    {
        public string local_path;
        public string oss_url;
        public string duration;
        public string local_cover_path;
        public string cover_url;

        public ERecordVideoModel()
        {
        }

        public ERecordVideoModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
