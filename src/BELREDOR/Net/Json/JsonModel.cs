namespace BELREDOR.Net.Json
{
    /// <summary>
    /// The reply every endpoint sends: code 0 for success, any other code with msg saying why.
    /// </summary>
    public class JsonModel
    {
        public int code;
        public string msg;
    }

    /// <summary>
    /// A reply whose result is one model.
    /// </summary>
    public class JsonModel<T> : JsonModel
    {
        public T result;
    }
}
