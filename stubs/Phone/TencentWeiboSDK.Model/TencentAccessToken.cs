// Stand-in for the Tencent Weibo SDK's TencentWeiboSDK.Model.TencentAccessToken: a made-up token.
using System;

namespace TencentWeiboSDK.Model
{
    public class TencentAccessToken
    {
        internal TencentAccessToken(string token)
        {
            Token = token;
        }

        internal string Token { get; private set; }
    }
}
