using System.Security.Cryptography;
using System.Text;

namespace TalmeTra.Utility.Cryptography
{
    public static class Md5Core
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes of input as uppercase hex (callers lower it where the server
        /// wants lowercase). A null input hashes as the empty string.
        /// </summary>
        public static string GetHashString(string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return System.Convert.ToHexString(hash);
        }
    }
}
