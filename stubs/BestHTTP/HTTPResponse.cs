// Stand-in for BestHTTP's HTTPResponse: status, reason phrase and body of a finished request,
// or the streamed fragments not yet taken when the request streams.
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private readonly List<byte[]> m_Fragments = new List<byte[]>();
        private string m_Text;

        internal HTTPResponse(int statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public int StatusCode { get; }

        public string Message { get; }

        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

        /// <summary>The whole body; null when the request streams.</summary>
        public byte[] Data { get; internal set; }

        public string DataAsText => Data == null ? null : m_Text ??= Encoding.UTF8.GetString(Data);

        public bool IsStreamingFinished { get; internal set; }

        /// <summary>The fragments received since the last call, in order; null when there are none.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            lock (m_Fragments)
            {
                if (m_Fragments.Count == 0)
                {
                    return null;
                }
                var taken = new List<byte[]>(m_Fragments);
                m_Fragments.Clear();
                return taken;
            }
        }

        internal void AddFragment(byte[] fragment)
        {
            lock (m_Fragments)
            {
                m_Fragments.Add(fragment);
            }
        }
    }
}
