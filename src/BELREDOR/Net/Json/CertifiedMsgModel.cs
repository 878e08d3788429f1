/*
 * Carries a certified teacher's name and kindergarten name, nested inside UserInfoModel.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 教师认证信息
    /// </summary>
    public class CertifiedMsgModel : BaseJson
    {
        public string teacher_name;
        public string kg_name;
    }
}
