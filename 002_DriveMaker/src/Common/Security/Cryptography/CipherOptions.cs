using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Security.Cryptography
{
    /// <summary>
    /// The data cipher of "Encrypt files on server": AES on 16-byte blocks with the key derived
    /// from the data password, so the same password gives the same key in every run. Each block is
    /// transformed on its own (ECB), so any 16-byte-aligned slice of a file decrypts by itself,
    /// whatever the chunk sizes used to write and read it. Inputs must be whole blocks.
    /// </summary>
    public class CipherOptions : SymmetricCipher
    {
        private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("DriveMaker.CipherOptions");
        private readonly Aes aes;

        /// <summary>
        /// Callers pass only the password and the padding; the other arguments are fixed values
        /// (null, 0, 0, -1, null, null, 1) and are not used.
        /// </summary>
        public CipherOptions(string password, byte[] salt, int keySize, int blockSize, int iterations, byte[] iv, string hashName, int version, PaddingMode padding)
        {
            aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = padding;
            aes.Key = new Rfc2898DeriveBytes(password, KeySalt, 1000).GetBytes(32);
        }

        public override byte MinimumSize { get { return 16; } }

        public override byte[] Encrypt(byte[] input, int offset, int length)
        {
            lock (aes)
            {
                using (ICryptoTransform t = aes.CreateEncryptor())
                    return t.TransformFinalBlock(input, offset, length);
            }
        }

        public override byte[] Decrypt(byte[] input)
        {
            return Decrypt(input, 0, input.Length);
        }

        public override byte[] Decrypt(byte[] input, int offset, int length)
        {
            lock (aes)
            {
                using (ICryptoTransform t = aes.CreateDecryptor())
                    return t.TransformFinalBlock(input, offset, length);
            }
        }
    }
}
