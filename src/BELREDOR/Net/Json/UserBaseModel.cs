namespace BELREDOR.Net.Json
{
    /// <summary>
    /// The signed-in user as the login calls return it; also kept in PlayerPrefs as JSON.
    /// </summary>
    public class UserBaseModel : BaseJson
    {
        public int user_id;
        public string username;
        public string phone;
        public string avatar;
        public bool is_password;
    }
}
