using DriveMaker;
using Server.Remote.FileSystem;

namespace Host.Server.Storage.Remote
{
    /// <summary>
    /// Settings and listing cache of the S3 store: RemoteFileSystem over an S3Client, with the
    /// names the S3 folder and file use. All requests share the one client.
    /// </summary>
    public class StorageProvider : RemoteFileSystem
    {
        public S3Client Client;

        public StorageProvider(S3Client client, SiteLogger log)
            : base(log)
        {
            this.Client = client;
        }

        public bool EncryptionEnabled { get { return EncryptFiles; } }
        public byte[] PaddingSeed { get { return KeyPrefix; } }

        public S3Client AcquireClient() { return Client; }
        public void ReleaseClient(S3Client client) { }

        public DirectoryListing GetDirectory(string path) { return GetListing(path); }
        public void TouchFile(string path) { AddFileToCache(path); }
        public void SetFileSize(string path, long size) { UpdateFileSize(path, size); }
        public void MoveDirectoryInCache(string oldPath, string newPath) { MoveCacheEntry(oldPath, newPath); }
        public void MoveFileInCache(string oldPath, string newPath) { RenameFileInCache(oldPath, newPath); }
    }
}
