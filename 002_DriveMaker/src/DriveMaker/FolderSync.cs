using System;
using System.Collections.Generic;
using System.IO;

namespace DriveMaker
{
    /// <summary>
    /// Uploads the sync pairs of one profile: every file of the local source folder (subfolders
    /// included) that the remote target folder lacks or holds with another size. With
    /// SyncPropagateDeletions, remote files under the target that are gone from the source are
    /// deleted. Files and folders are written through the store as the drive writes them (so with
    /// encryption on a file is stored encrypted as name.fnenc, which stands for name), and the
    /// store's listing cache learns of every change. Errors are logged to the profile's log and do
    /// not stop the other pairs.
    /// </summary>
    public class FolderSync
    {
        private SiteProfile profile;
        private Server.Remote.FileSystem.RemoteFileSystem store;
        private FtpClient ftp;
        private S3Client s3;
        private Renci.SshNet.SftpClient sftp;
        // The store's folders by remote path, each looked up or created once per run.
        private Dictionary<string, IDriveCollection> folders = new Dictionary<string, IDriveCollection>(StringComparer.OrdinalIgnoreCase);
        // The stored name of each listed remote file by its name on the drive.
        private Dictionary<string, string> storedNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Whole cipher blocks in every chunk but the last, as the S3 store's upload parts.
        private const int ChunkSize = 6 * 1024 * 1024;

        public FolderSync(SiteProfile profile, Server.Remote.FileSystem.RemoteFileSystem store)
        {
            this.profile = profile;
            this.store = store;
        }

        /// <summary>
        /// A target on the profile's drive becomes a remote path: "X:\dir\sub" is "/dir/sub" and
        /// the drive root "X:\" is "". The profile's base folder is added by the client.
        /// </summary>
        public static string ToRemotePath(string targetFolder)
        {
            string path = targetFolder.Substring(targetFolder.IndexOf(':') + 1).Replace('\\', '/').Trim('/');
            return path.Length == 0 ? "" : "/" + path;
        }

        public void Run()
        {
            // One run per profile at a time, whether started by Run Sync, on connect or by the timer.
            lock (profile)
            {
                if (profile.SyncFolders == null)
                    return;
                foreach (SyncFolderPair pair in profile.SyncFolders)
                {
                    try
                    {
                        profile.Logger.Log("Sync " + pair.m_SourceFolder + " to " + pair.m_TargetFolder);
                        SyncFolder(pair.m_SourceFolder, ToRemotePath(pair.m_TargetFolder));
                    }
                    catch (Exception ex)
                    {
                        profile.Logger.Log("Sync of " + pair.m_SourceFolder + " to " + pair.m_TargetFolder + " failed: " + ex.Message);
                    }
                    finally
                    {
                        ReleaseClient();
                    }
                }
            }
        }

        private void SyncFolder(string sourceFolder, string target)
        {
            string source = sourceFolder.TrimEnd('\\', '/');
            string[] localFiles = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            AcquireClient();
            Dictionary<string, long> remoteFiles = ListRemote(target);
            HashSet<string> localNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (string localFile in localFiles)
            {
                string name = localFile.Substring(source.Length + 1).Replace('\\', '/');
                localNames.Add(name);
                long remoteSize;
                // Changed means missing on the remote or of another size.
                if (remoteFiles.TryGetValue(name, out remoteSize) && remoteSize == new FileInfo(localFile).Length)
                    continue;
                string remotePath = target + "/" + name;
                profile.Logger.Log("Sync upload " + localFile + " to " + remotePath);
                Upload(localFile, remotePath);
            }

            if (profile.SyncPropagateDeletions)
            {
                foreach (string name in remoteFiles.Keys)
                {
                    if (!localNames.Contains(name))
                    {
                        profile.Logger.Log("Sync delete " + target + "/" + storedNames[name]);
                        Delete(target + "/" + storedNames[name]);
                    }
                }
            }
        }

        private void AcquireClient()
        {
            if (store is Host.Server.Storage.Remote.StorageProvider)
                s3 = ((Host.Server.Storage.Remote.StorageProvider)store).AcquireClient();
            else if (store is global::DriveSettings)
                sftp = ((global::DriveSettings)store).AcquireSession();
            else
                // A copy of the store's client, so its listings do not clash with the drive's.
                ftp = store.Session.Clone();
        }

        private void ReleaseClient()
        {
            if (s3 != null)
                ((Host.Server.Storage.Remote.StorageProvider)store).ReleaseClient(s3);
            if (sftp != null)
                ((global::DriveSettings)store).ReleaseSession(sftp);
            s3 = null;
            sftp = null;
            ftp = null;
        }

        private string SftpPath(string path)
        {
            return ((global::DriveSettings)store).PathMapper.ToRemotePath(path == "" ? "/" : path);
        }

        /// <summary>
        /// Files under the target, keyed by their path below it ("sub/a.txt"), with their sizes.
        /// A target that cannot be listed, such as one not yet created, counts as empty.
        /// </summary>
        private Dictionary<string, long> ListRemote(string target)
        {
            Dictionary<string, long> files = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            storedNames.Clear();
            try
            {
                if (ftp != null)
                {
                    foreach (DirectoryListing listing in ftp.GetRecursiveListing(target == "" ? "/" : target))
                    {
                        foreach (DriveEntryInfo entry in listing.GetFileEntries())
                        {
                            AddRemote(files, entry.FullName.Substring(target.Length + 1), entry.Size);
                        }
                    }
                }
                else
                {
                    ListFolder(target, "", files);
                }
            }
            catch (Exception ex)
            {
                profile.Logger.Log("Sync cannot list " + target + ": " + ex.Message);
            }
            return files;
        }

        private void ListFolder(string folder, string prefix, Dictionary<string, long> files)
        {
            if (s3 != null)
            {
                DirectoryListing listing = s3.GetDirectory(folder);
                foreach (DriveEntryInfo entry in listing.GetFiles())
                {
                    AddRemote(files, prefix + entry.Filename, entry.Size);
                }
                foreach (DriveEntryInfo entry in listing.GetDirectories())
                {
                    ListFolder(folder + "/" + entry.Filename, prefix + entry.Filename + "/", files);
                }
            }
            else
            {
                foreach (Renci.SshNet.Sftp.ISftpFile entry in sftp.ListDirectory(SftpPath(folder)))
                {
                    if (entry.IsDirectory && entry.Name != "." && entry.Name != "..")
                        ListFolder(folder + "/" + entry.Name, prefix + entry.Name + "/", files);
                    else if (entry.IsRegularFile)
                        AddRemote(files, prefix + entry.Name, entry.Length);
                }
            }
        }

        /// <summary>With encryption on, a stored "a.txt.fnenc" is listed as "a.txt", as the drive shows it.</summary>
        private void AddRemote(Dictionary<string, long> files, string storedName, long size)
        {
            string name = store.EncryptionEnabled && store.IsEncryptedName(storedName) ? storedName.Substring(0, storedName.Length - Server.Remote.FileSystem.RemoteFileSystem.EncryptedExtension.Length) : storedName;
            files[name] = size;
            storedNames[name] = storedName;
        }

        /// <summary>
        /// The store's folder at the remote path, walked from its root; a missing folder is created
        /// as the drive creates one.
        /// </summary>
        private IDriveCollection StoreFolder(string path)
        {
            IDriveCollection folder;
            if (folders.TryGetValue(path, out folder))
                return folder;
            if (path == "")
                folder = MainForm.StoreRootOf(store).Root;
            else
            {
                IDriveCollection parent = StoreFolder(path.Substring(0, path.LastIndexOf('/')));
                string name = path.Substring(path.LastIndexOf('/') + 1);
                folder = (IDriveCollection)parent.GetChild(name) ?? parent.CreateCollection(name);
            }
            folders[path] = folder;
            return folder;
        }

        /// <summary>
        /// Writes the file as the drive writes one: a new document of the store, filled chunk by
        /// chunk (the S3 store takes a stream of no known length, as a request body is, and uploads
        /// it in parts), then given its size in the listing cache.
        /// </summary>
        private void Upload(string localFile, string remotePath)
        {
            int slash = remotePath.LastIndexOf('/');
            IDriveDocument file = StoreFolder(remotePath.Substring(0, slash)).CreateDocument(remotePath.Substring(slash + 1));
            using (Stream local = File.OpenRead(localFile))
            {
                if (file is Host.Server.Storage.Remote.IChunkWriter)
                    ((Host.Server.Storage.Remote.IChunkWriter)file).WriteContent(new BodyStream(local), local.Length, File.GetLastWriteTimeUtc(localFile));
                else
                {
                    using (Stream remote = file is Vault.Server.Stores.RemoteFile ? ((Vault.Server.Stores.RemoteFile)file).OpenWrite(true) : ((global::DriveFile)file).OpenWrite(true))
                    {
                        byte[] buffer = new byte[ChunkSize];
                        int read;
                        while ((read = Vault.Server.Stores.RemoteFile.ReadAll(buffer, buffer.Length, local)) > 0)
                            file.WriteChunk(remote, buffer, read);
                    }
                }
                file.UpdateSize(local.Length);
            }
        }

        private void Delete(string remotePath)
        {
            if (ftp != null)
                ftp.DeleteRemoteFile(remotePath, true);
            else if (s3 != null)
                s3.DeleteFile(remotePath);
            else
                sftp.DeleteFile(SftpPath(remotePath));
            store.RemoveFileFromCache(remotePath);
        }

        /// <summary>A local file read forward only and without a length.</summary>
        private class BodyStream : ForwardingStream
        {
            public BodyStream(Stream inner) : base(inner) { }
            public override bool CanSeek { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
        }
    }
}
