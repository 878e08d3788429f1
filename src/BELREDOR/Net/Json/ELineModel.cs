/*
 * A pen element whose only own field is the address of its canvas image.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 画笔元素，每页至多一个；url 为画布图片
    /// </summary>
    public class ELineModel : ElementModel
    {
        public string url;

        public ELineModel()
        {
        }

        public ELineModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
