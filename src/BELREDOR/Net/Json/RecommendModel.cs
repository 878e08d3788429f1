/*
 * Groups the home listings into three lists of deck entries and one list of videos;
 * KindergartenModel reuses it unchanged.
 */
using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 每日推荐 / 个人空间：绘本、课件、收藏与视频
    /// </summary>
    public class RecommendModel : BaseJson
    {
        public List<RecCoursewareModel> book;
        public List<RecCoursewareModel> course;
        public List<RecCoursewareModel> selected;
        public List<RecVideoModel> videos;
    }
}
