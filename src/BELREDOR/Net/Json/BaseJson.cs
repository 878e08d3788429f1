namespace BELREDOR.Net.Json
{
    /// <summary>
    /// Base of every model read from the server's result field. The typed HttpHelper requests take
    /// only these types.
    /// </summary>
    public class BaseJson
    {
    }
}
