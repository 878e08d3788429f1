/*
 * A dynamic element placed on a page; its two constructors either leave every field at its default
 * or set the id and page through ElementModel.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 动态(骨骼动画)元素：task_id 指向资源包，is_loop 0 为循环
    /// </summary>
    public class EDynamicModel : ElementModel
    {
        public int task_id;
        public string name;
        public int category_id;
        public string action_name;
        public string skin_name;
        public int is_loop;
        public int flip;
        public string text_matrix;

        public EDynamicModel()
        {
        }

        public EDynamicModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
