// Stand-in for the phone SDK's System.Net.HttpUtility (URL encoding with upper-case hex, '+' for space).
using System;

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
