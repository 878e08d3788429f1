// Stand-in for the Aliyun OSS SDK's OssException: an answer other than success from the store.
using System;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}
