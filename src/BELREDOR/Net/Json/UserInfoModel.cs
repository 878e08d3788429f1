/*
 * Extends the signed-in user with profile fields and certification state, nesting the certificate
 * details as an object.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 用户详细信息；sex 1 为男。certified_msg 仅在已认证时有值
    /// </summary>
    public class UserInfoModel : UserBaseModel
    {
        public int sex;
        public string birthday;
        public string personal_profile;
        public bool is_certified;
        public CertifiedMsgModel certified_msg;
    }
}
