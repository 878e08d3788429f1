using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// A reply whose result is a plain array of models.
    /// </summary>
    public class JsonModelList<T> : JsonModel
    {
        public List<T> result;
    }
}
