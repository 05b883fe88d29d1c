using System;
using System.Security.Cryptography;
using System.Text;

namespace Vault.Server.Utilities
{
    public static class HashHelper
    {
        /// <summary>The MD5 of the text's UTF-8 bytes as lower-case hex (used as an ETag).</summary>
        public static string GetHash(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        public static string ComputeHash(string text) { return GetHash(text); }
    }
}
