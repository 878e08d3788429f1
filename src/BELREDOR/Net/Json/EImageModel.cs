namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 图片元素：素材库图片(oss_id)或用户上传的图片(oss_url)
    /// </summary>
    public class EImageModel : ElementModel
    {
        public string oss_id;
        public string oss_url;
        public string name;
        public int category_id;
        public string text_matrix;

        /// <summary>
        /// oss_id as a number; 0 when it is empty or not a number.
        /// </summary>
        public int OssId
        {
            get
            {
                int id;
                int.TryParse(oss_id, out id);
                return id;
            }
        }

        public EImageModel()
        {
        }

        public EImageModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
