// Stands in for the Aliyun OSS object store: PUT http://{bucket}.localhost:{port}/{key} keeps the
// body, GET of the same url returns it (404 when absent). The query string (resize parameters,
// tokens) is ignored.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Backend
{
    internal static class ObjectStore
    {
        private static readonly FileExtensionContentTypeProvider Types = new FileExtensionContentTypeProvider();

        /// <summary>The bucket of a host "{bucket}.localhost"; null for any other host.</summary>
        public static string Bucket(string host)
        {
            const string suffix = ".localhost";
            return host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) && host.Length > suffix.Length
                ? host.Substring(0, host.Length - suffix.Length).ToLowerInvariant()
                : null;
        }

        public static async Task Handle(BackendServer server, HttpContext ctx, string bucket)
        {
            string key = Uri.UnescapeDataString(ctx.Request.Path.Value ?? string.Empty).TrimStart('/');
            if (key.Length == 0)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            // This PUT does not keep the request's Content-Type, so GET types an object by its
            // key's extension, whereas OSS returns the Content-Type stored with the object.
            if (HttpMethods.IsPut(ctx.Request.Method))
            {
                using MemoryStream body = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(body);
                lock (server.Store)
                {
                    server.Store.PutObject(bucket, key, body.ToArray());
                }
                ctx.Response.StatusCode = 200;
                return;
            }
            // HEAD and DELETE get 405 here, though OSS serves both on objects.
            if (!HttpMethods.IsGet(ctx.Request.Method))
            {
                ctx.Response.StatusCode = 405;
                return;
            }
            byte[] data;
            lock (server.Store)
            {
                data = server.Store.GetObject(bucket, key);
            }
            if (data == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentType = Types.TryGetContentType(key, out string type) ? type : "application/octet-stream";
            ctx.Response.ContentLength = data.Length;
            await ctx.Response.Body.WriteAsync(data);
        }
    }
}
