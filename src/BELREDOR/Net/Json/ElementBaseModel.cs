/*
 * Identifies an element by its id and the page it sits on; the second constructor sets both and
 * leaves user_id at 0.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 页上元素的标识
    /// </summary>
    public class ElementBaseModel : BaseJson
    {
        public int element_id;
        public string page_id;
        public int user_id;

        public ElementBaseModel()
        {
        }

        public ElementBaseModel(int eid, string pageId)
        {
            element_id = eid;
            page_id = pageId;
        }
    }
}
