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
    public class EncryptedFileStream : Stream
    {
        private readonly StorageProvider provider;
        private readonly Stream inner;
        private S3Client client;

        public EncryptedFileStream(StorageProvider provider, S3Client client, Stream inner, string path, bool write, DateTime modificationDate)
        {
            this.provider = provider;
            this.client = client;
            this.inner = inner;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }
        public override long Position { get { return inner.Position; } set { inner.Position = value; } }

        public override void Flush() { inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
        public override void SetLength(long value) { inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && client != null)
            {
                inner.Dispose();
                provider.ReleaseClient(client);
                client = null;
            }
            base.Dispose(disposing);
        }
    }
}
