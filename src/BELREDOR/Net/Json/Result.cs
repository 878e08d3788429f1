using System.Collections.Generic;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// One page of a listing: data holds the page's items and total the size of the whole listing.
    /// </summary>
    public class Result<T>
    {
        public List<T> data;
        public int total;
    }
}
