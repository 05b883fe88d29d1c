using System;
using Common.Security.Cryptography;
using DriveMaker;
using Server.Remote.FileSystem;

namespace Host.Server.Storage.Remote
{
    /// <summary>
    /// Settings and listing cache of the S3 store (DriveFolder, IChunkWriter): RemoteFileSystem
    /// over an S3Client, with the names the S3 folder and file use. Every request shares the one
    /// client, so AcquireClient hands it out and ReleaseClient keeps it.
    /// </summary>
    public class StorageProvider : RemoteFileSystem
    {
        public S3Client Client;

        public StorageProvider(S3Client client, SiteLogger log)
            : base(log)
        {
            this.Client = client;
        }

        /// <summary>
        /// The S3 store of a profile: its S3 settings (bucket, keys, endpoint), connection timeout,
        /// logger, cache and data encryption. Connect it, serve new DriveFileSystem(provider), and
        /// end with provider.Client.Disconnect().
        /// </summary>
        public static StorageProvider FromProfile(SiteProfile profile)
        {
            StorageProvider provider = new StorageProvider(new S3Client(profile.S3Config, profile.Logger, false, ""), profile.Logger);
            provider.Client.Timeout = TimeSpan.FromSeconds(profile.ConnectionTimeoutSecs);
            provider.TakeCacheAndEncryption(profile);
            return provider;
        }

        /// <summary>
        /// Returns true only when the client connects and finds the bucket; a missing data
        /// password while EncryptFiles is set turns encryption off, logs an error and returns
        /// false without any network call.
        /// </summary>
        public new bool Connect()
        {
            if (!PrepareCipher())
                return false;
            return Client.Connect();
        }

        public byte[] PaddingSeed { get { return KeyPrefix; } }

        public S3Client AcquireClient() { return Client; }
        public void ReleaseClient(S3Client client) { }

        protected override DirectoryListing ReadDirectory(string path) { return Client.GetDirectory(path); }

        public void TouchFile(string path) { AddFileToCache(path); }
        public void SetFileSize(string path, long size) { UpdateFileSize(path, size); }
        public void MoveDirectoryInCache(string oldPath, string newPath) { MoveCacheEntry(oldPath, newPath); }
        public void MoveFileInCache(string oldPath, string newPath) { RenameFileInCache(oldPath, newPath); }
    }
}
