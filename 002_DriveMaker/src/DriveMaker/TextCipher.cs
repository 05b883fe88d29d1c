using System;
using System.Security.Cryptography;
using System.Text;

namespace DriveMaker
{
    /// <summary>
    /// Encrypts text (stack traces) for the log with AES under a key made once per process; the
    /// result is Base64.
    /// </summary>
    public static class TextCipher
    {
        private static readonly Aes aes = Aes.Create();

        public static string EncryptText(string text)
        {
            lock (aes)
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV) + Convert.ToBase64String(cipher);
                }
            }
        }
    }
}
