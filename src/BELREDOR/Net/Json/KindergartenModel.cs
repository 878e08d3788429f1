namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 幼儿园空间，与个人空间同样的内容
    /// </summary>
    public class KindergartenModel : RecommendModel
    {
    }
}
