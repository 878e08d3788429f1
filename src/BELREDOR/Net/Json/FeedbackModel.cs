/*
 * Plain data for a user's feedback message with contact details, filled from JSON by field name.
 */
namespace BELREDOR.Net.Json
{
    public class FeedbackModel : BaseJson
    {
        public int user_id;
        public string user_name;
        public string mobile;
        public string email;
        public int type;
        public string content;
    }
}
