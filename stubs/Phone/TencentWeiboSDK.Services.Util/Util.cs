// Stand-in for the Tencent Weibo SDK's TencentWeiboSDK.Services.Util (Callback<T>, ServiceArgument).
using System;

namespace TencentWeiboSDK.Services.Util
{
    public class Callback<T>
    {
        internal Callback(T data, bool succeed)
        {
            Data = data;
            Succeed = succeed;
        }

        internal T Data { get; private set; }

        public bool Succeed { get; private set; }
    }

    public class ServiceArgument
    {
        public string Content { get; set; }
    }
}
