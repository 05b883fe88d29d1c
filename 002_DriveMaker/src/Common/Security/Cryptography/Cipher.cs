/*
 * Abstract bases for symmetric ciphers. SymmetricCipher defines encrypt and decrypt over whole
 * buffers, and Encrypt(byte[]) forwards to the offset form across the full array.
 * KeyedSymmetricCipher adds block-level transforms and holds a key that its subclasses must
 * supply.
 */
using System;
using System.Security.Cryptography;



namespace Common.Security.Cryptography
{
	public abstract class SymmetricCipher
	{
		public abstract byte MinimumSize
		{
			get;
		}

		public abstract byte[] Encrypt(byte[] input, int offset, int length);

		public abstract byte[] Decrypt(byte[] input);

		public abstract byte[] Decrypt(byte[] input, int offset, int length);

		public byte[] Encrypt(byte[] input)
		{
			return Encrypt(input, 0, input.Length);
		}

		protected SymmetricCipher()
		{
		}
	}

	public abstract class KeyedSymmetricCipher : SymmetricCipher
	{
		public abstract int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

		public abstract int TransformLastBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

		protected byte[] Key
		{
			get;
			private set;
		}

		/// <summary>
		/// Rejects a null key. The array reference is stored as given, so later changes the caller
		/// makes to that array show through Key.
		/// </summary>
		protected KeyedSymmetricCipher(byte[] key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			this.Key = key;
		}
	}

}
