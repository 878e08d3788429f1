// Stand-in for BestHTTP's connection layer: one shared HttpClient for the HTTP stand-ins
// (BestHTTP, Aliyun OSS, UniGif, UnityWebRequest and WWW). Host names under "localhost" (e.g. "bucket.localhost")
// connect to loopback, as the backend stand-in's object store uses them.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    internal static class HttpTransport
    {
        internal static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        internal static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            ConnectCallback = ConnectAsync,
            AutomaticDecompression = DecompressionMethods.All,
        })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        internal static bool IsLoopbackName(string host) =>
            host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
            host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase);

        /// <summary>A connection that does not open within ConnectTimeout throws TimeoutException.</summary>
        private static async ValueTask<System.IO.Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(token);
            limit.CancelAfter(ConnectTimeout);
            try
            {
                DnsEndPoint ep = context.DnsEndPoint;
                if (IsLoopbackName(ep.Host))
                {
                    await socket.ConnectAsync(new[] { IPAddress.Loopback, IPAddress.IPv6Loopback }, ep.Port, limit.Token);
                }
                else
                {
                    await socket.ConnectAsync(ep, limit.Token);
                }
                return new NetworkStream(socket, true);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                socket.Dispose();
                throw new TimeoutException("Connection to " + context.DnsEndPoint + " timed out");
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }
}
