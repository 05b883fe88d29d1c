using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DriveMaker
{
    /// <summary>
    /// Protects the secrets that settings files store (the access password, the S3 secret key,
    /// profile passwords) and the activation machine key: AES over the UTF-8 text with the
    /// program's own fixed key, written as Base64. An empty text stays empty.
    /// </summary>
    public static class KeyProtector
    {
        private static readonly Rfc2898DeriveBytes KeySource =
            new Rfc2898DeriveBytes("DriveMaker.KeyProtector", Encoding.UTF8.GetBytes("DriveMaker"), 1000);
        private static readonly byte[] Key = KeySource.GetBytes(32);
        private static readonly byte[] IV = KeySource.GetBytes(16);

        public static string EncryptString(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateEncryptor(Key, IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string DecryptString(string text)
        {
            if (String.IsNullOrEmpty(text))
                return "";
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateDecryptor(Key, IV))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        public static string Protect(string text) { return EncryptString(text); }
        public static string Unprotect(string text) { return DecryptString(text); }
        public static string Decrypt(string text) { return DecryptString(text); }
    }
}
