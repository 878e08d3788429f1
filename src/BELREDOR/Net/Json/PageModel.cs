using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 课件页。theme_id -1 为颜色背景(theme_color)，否则为图片背景(theme_url)；effect_ids 以 '|'
    /// 分隔；is_play 0 为播放。temp 0 已保存，1 新建，2 与 -1 为删除标记
    /// </summary>
    public class PageModel : BaseJson
    {
        public string page_id;
        public int version;
        public int temp;
        public int is_alter;
        public int platform_type;
        public string platform_version;
        public int theme_id;
        public string theme_url;
        public string theme_color;
        public string icon_url;
        public string note;
        public int sound_id;
        public string sound_url;
        public int is_play;
        public int volume;
        public string effect_ids;
        public string filter;
        public string replay_path;
        public List<EImageModel> image_list;
        public List<ETextBoxModel> textbox_list;
        public List<ELineModel> line_list;
        public List<EDynamicModel> dynamic_list;
        public List<ERecordVideoModel> videos;
        public List<EduGuideModel> edu_guides;

        public PageModel()
        {
        }

        /// <summary>
        /// A new local page: new and altered, so it is saved before the editor leaves it, with
        /// every element list created empty.
        /// </summary>
        public PageModel(string id)
        {
            page_id = id;
            temp = 1;
            is_alter = 1;
            image_list = new List<EImageModel>();
            textbox_list = new List<ETextBoxModel>();
            line_list = new List<ELineModel>();
            dynamic_list = new List<EDynamicModel>();
            videos = new List<ERecordVideoModel>();
            edu_guides = new List<EduGuideModel>();
        }
    }
}
