/*
 * A teaching-guide element whose only own field, the active flag, is kept as a string rather than
 * an int.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 教学指引，文字在 text；is_active "0" 为未激活
    /// </summary>
    public class EduGuideModel : ElementModel
    {
        public string is_active;

        public EduGuideModel()
        {
        }

        public EduGuideModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
