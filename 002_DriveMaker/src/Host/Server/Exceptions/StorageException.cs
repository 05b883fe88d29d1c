using System;

namespace Host.Server.Exceptions
{
    /// <summary>The S3 store's storage error: the same thing as Vault's StorageException.</summary>
    [Serializable]
    public class StorageException : Vault.Server.Exceptions.StorageException
    {
        public StorageException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
