using System;
using System.IO;

using DriveMaker;

namespace Host.Server.Storage.Remote
{
    /// <summary>
    /// The stream of one object, holding the S3 client it was opened with until it is closed;
    /// closing gives the client back to the provider. Plain and encrypted files both pass
    /// through it unchanged: the file's ReadChunk decrypts the bytes read from it.
    /// </summary>
    public class EncryptedFileStream : ForwardingStream
    {
        private readonly StorageProvider provider;
        private S3Client client;

        public EncryptedFileStream(StorageProvider provider, S3Client client, Stream inner, string path, bool write, DateTime modificationDate)
            : base(inner)
        {
            this.provider = provider;
            this.client = client;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && client != null)
            {
                Inner.Dispose();
                provider.ReleaseClient(client);
                client = null;
            }
            base.Dispose(disposing);
        }
    }
}
