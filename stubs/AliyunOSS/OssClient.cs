// Stand-in for the Aliyun OSS SDK's OssClient: objects are stored in and read from the backend
// stand-in's object store over plain HTTP.
// Protocol (the backend implements it): the object url is http://{bucket}.{endpoint host}:{port}/{key}
//   PUT  that url with the object's bytes as body stores the object (any 2xx answer is success);
//   GET  that url returns the bytes, 404 when absent.
// The STS token given to the constructor goes along in the "x-oss-security-token" header.
// With the endpoint http://localhost:5080 the object url equals the public url the app builds
// (endpoint.Insert(7, bucket + ".") + "/" + key), and bucket.localhost connects to loopback.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Aliyun.OSS.Common;
using BestHTTP;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private readonly Uri m_Endpoint;
        private readonly string m_SecurityToken;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            m_Endpoint = new Uri(endpoint.Contains("://") ? endpoint : "http://" + endpoint);
            m_SecurityToken = securityToken;
        }

        /// <summary>Sends the stream from its current position; the stream stays open.</summary>
        public void PutObject(string bucketName, string key, Stream content)
        {
            var body = new MemoryStream();
            content.CopyTo(body);
            using var request = NewRequest(HttpMethod.Put, bucketName, key);
            request.Content = new ByteArrayContent(body.ToArray());
            using HttpResponseMessage reply = Send(request);
            Check(reply, bucketName, key);
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            using FileStream file = File.OpenRead(fileToUpload);
            PutObject(bucketName, key, file);
        }

        public OssObject GetObject(string bucketName, string key)
        {
            using var request = NewRequest(HttpMethod.Get, bucketName, key);
            using HttpResponseMessage reply = Send(request);
            Check(reply, bucketName, key);
            var content = new MemoryStream();
            reply.Content.ReadAsStream().CopyTo(content);
            content.Position = 0;
            return new OssObject(content);
        }

        private static HttpResponseMessage Send(HttpRequestMessage request)
        {
            using var timeout = new CancellationTokenSource(HttpTransport.RequestTimeout);
            return HttpTransport.Client.Send(request, timeout.Token);
        }

        private HttpRequestMessage NewRequest(HttpMethod method, string bucketName, string key)
        {
            var url = new UriBuilder(m_Endpoint) { Host = bucketName + "." + m_Endpoint.Host, Path = key };
            var request = new HttpRequestMessage(method, url.Uri);
            if (!string.IsNullOrEmpty(m_SecurityToken))
            {
                request.Headers.Add("x-oss-security-token", m_SecurityToken);
            }
            return request;
        }

        private static void Check(HttpResponseMessage reply, string bucketName, string key)
        {
            if (!reply.IsSuccessStatusCode)
            {
                string code = reply.StatusCode == HttpStatusCode.NotFound ? "NoSuchKey" : ((int)reply.StatusCode).ToString();
                throw new OssException(code + ": " + bucketName + "/" + key + " (" + reply.ReasonPhrase + ")");
            }
        }
    }

    public class OssObject
    {
        internal OssObject(Stream content)
        {
            Content = content;
        }

        public Stream Content { get; }
    }
}
