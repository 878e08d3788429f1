// Stand-in for BestHTTP's HTTPManager and HTTPUpdateDelegator.
using System;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static HTTPRequest SendRequest(string url, OnRequestFinishedDelegate callback)
        {
            return new HTTPRequest(new Uri(url), callback).Send();
        }
    }

    /// <summary>IsThreaded is kept as set: callbacks always run on the main thread.</summary>
    public static class HTTPUpdateDelegator
    {
        public static bool IsThreaded { get; set; }
    }
}
