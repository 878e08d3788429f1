namespace BELREDOR.Net.Json
{
    /// <summary>
    /// A reply whose result is one page of a listing.
    /// </summary>
    public class JsonModelPageList<T> : JsonModel
    {
        public Result<T> result;
    }
}
