using System;
using System.Collections.Generic;
using System.IO;

namespace DriveMaker
{
    /// <summary>
    /// Uploads the sync pairs of one profile through the client of its store: every file of the
    /// local source folder (subfolders included) that the remote target folder lacks or holds
    /// with another size. With SyncPropagateDeletions, remote files under the target that are gone
    /// from the source are deleted. Errors are logged to the profile's log and do not stop the
    /// other pairs.
    /// </summary>
    public class FolderSync
    {
        private SiteProfile profile;
        private Server.Remote.FileSystem.RemoteFileSystem store;
        private FtpClient ftp;
        private S3Client s3;
        private Renci.SshNet.SftpClient sftp;
        private HashSet<string> createdFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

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
                CreateFolders(remotePath.Substring(0, remotePath.LastIndexOf('/')));
                profile.Logger.Log("Sync upload " + localFile + " to " + remotePath);
                Upload(localFile, remotePath);
            }

            if (profile.SyncPropagateDeletions)
            {
                foreach (string name in remoteFiles.Keys)
                {
                    if (!localNames.Contains(name))
                    {
                        profile.Logger.Log("Sync delete " + target + "/" + name);
                        Delete(target + "/" + name);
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
            try
            {
                if (ftp != null)
                {
                    foreach (DirectoryListing listing in ftp.GetRecursiveListing(target == "" ? "/" : target))
                    {
                        foreach (DriveEntryInfo entry in listing.GetFileEntries())
                        {
                            files[entry.FullName.Substring(target.Length + 1)] = entry.Size;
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
                    files[prefix + entry.Filename] = entry.Size;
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
                        files[prefix + entry.Name] = entry.Length;
                }
            }
        }

        /// <summary>
        /// Creates the folder and each missing parent, once per run.
        /// </summary>
        private void CreateFolders(string folder)
        {
            if (folder == "" || createdFolders.Contains(folder))
                return;
            CreateFolders(folder.Substring(0, folder.LastIndexOf('/')));
            if (ftp != null)
                ftp.CreateDirectory(folder);
            else if (s3 != null)
                s3.CreateDirectory(folder);
            else if (!sftp.Exists(SftpPath(folder)))
                sftp.CreateDirectory(SftpPath(folder));
            createdFolders.Add(folder);
        }

        private void Upload(string localFile, string remotePath)
        {
            if (ftp != null)
            {
                bool aborted;
                if (!ftp.Upload(localFile, "", remotePath, true, out aborted))
                    throw new Exception("Upload of " + localFile + " failed");
            }
            else if (s3 != null)
            {
                // S3 keys have no leading slash, as GetDirectory lists them.
                s3.UploadFile(localFile, remotePath.Substring(1));
            }
            else
            {
                using (Stream stream = File.OpenRead(localFile))
                {
                    sftp.UploadFile(stream, SftpPath(remotePath), null);
                }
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
        }
    }
}
