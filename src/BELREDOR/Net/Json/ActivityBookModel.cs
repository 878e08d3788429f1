/*
 * Plain data for one book entered in an activity, filled from the server's JSON by matching field
 * names; it adds no behaviour to BaseJson.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 活动参赛绘本
    /// </summary>
    public class ActivityBookModel : BaseJson
    {
        public string courseware_id;
        public string name;
        public string thum_url;
        public int number;
        public string username;
        public string kindergarten;
        public string intro;
        public int vote_num;
    }
}
