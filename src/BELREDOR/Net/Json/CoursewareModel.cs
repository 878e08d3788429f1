using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 课件：page_ids 为页的顺序，page_list 为随课件带回的页。temp 0 为已保存
    /// </summary>
    public class CoursewareModel : BaseJson
    {
        public string courseware_id;
        public string courseware_name;
        public string thum_url;
        public int courseware_type;
        public int platform_type;
        public int user_id;
        public int temp;
        public int total;
        public List<string> page_ids;
        public Result<PageModel> page_list;

        public CoursewareModel()
        {
        }

        /// <summary>
        /// A new local deck: not yet saved, with empty page order and page list.
        /// </summary>
        public CoursewareModel(string id)
        {
            courseware_id = id;
            temp = 1;
            page_ids = new List<string>();
            page_list = new Result<PageModel>() { data = new List<PageModel>() };
        }
    }
}
