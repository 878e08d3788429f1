/*
 * An activity read from JSON, nesting its entered books and videos as lists of the two entry
 * models.
 */
using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 活动：activity_info 为活动介绍页的地址，work 为参赛绘本，video 为参赛视频
    /// </summary>
    public class ActivityModel : BaseJson
    {
        public string activity_info;
        public List<ActivityBookModel> work;
        public List<ActivityVideoModel> video;
    }
}
