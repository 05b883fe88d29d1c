using System;
using System.Collections.Generic;
using DriveMaker;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Common.Security.Cryptography;
using Server.Remote.FileSystem;

/// <summary>
/// Settings and listing cache of the SFTP store (DriveFolder, DriveFile): RemoteFileSystem over
/// SSH.NET's SftpClient. Host may carry a folder ("host/folder"), which becomes the drive's root
/// through PathMapper. Sessions are pooled: AcquireSession hands out an idle connected client or
/// connects a new one, ReleaseSession keeps it for the next caller.
/// </summary>
public class DriveSettings : RemoteFileSystem
{
    public string PrivateKeyFile;
    public PathMapper PathMapper;
    private ConnectionInfo connectionInfo;
    private readonly Stack<SftpClient> idleSessions = new Stack<SftpClient>();

    public DriveSettings(SiteLogger log) : base(log)
    {
    }

    public byte[] Key { get { return KeyPrefix; } }

    /// <summary>
    /// The SFTP store of a profile: address ("host" or "host/folder"), port, user, password, key
    /// file, connect timeout, logger, cache and data encryption. Connect it, serve
    /// new DriveRoot(settings), and end with Disconnect().
    /// </summary>
    public static DriveSettings FromProfile(SiteProfile profile)
    {
        DriveSettings settings = new DriveSettings(profile.Logger);
        settings.Host = profile.ServerAddress;
        settings.Port = profile.Port;
        settings.UserName = profile.UserName;
        settings.Password = profile.Password;
        settings.PrivateKeyFile = profile.SftpPrivateKeyFile;
        settings.ConnectTimeout = profile.ConnectionTimeoutSecs;
        settings.TakeCacheAndEncryption(profile);
        return settings;
    }

    /// <summary>
    /// Returns true only when the drive's root folder can be listed; a missing data password
    /// while EncryptFiles is set turns encryption off, logs an error and returns false without
    /// any network call.
    /// </summary>
    public new bool Connect()
    {
        bool result = false;
        int slash = Host.IndexOf('/');
        PathMapper = new PathMapper(slash < 0 ? "" : Host.Substring(slash));
        if (!PrepareCipher())
            return false;
        try
        {
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            if (!String.IsNullOrEmpty(PrivateKeyFile))
            {
                methods.Add(new PrivateKeyAuthenticationMethod(UserName, new PrivateKeyFile(PrivateKeyFile)));
            }
            if (!String.IsNullOrEmpty(Password))
            {
                methods.Add(new PasswordAuthenticationMethod(UserName, Password));
            }
            connectionInfo = new ConnectionInfo(slash < 0 ? Host : Host.Substring(0, slash), Port, UserName, methods.ToArray());
            connectionInfo.Timeout = TimeSpan.FromSeconds(ConnectTimeout);
            SftpClient session = AcquireSession();
            try
            {
                session.ListDirectory(PathMapper.ToRemotePath("/"));
            }
            finally
            {
                ReleaseSession(session);
            }
            result = true;
        }
        catch (Exception exception)
        {
            Log.Write("Error connecting: " + exception.Message);
        }
        return result;
    }

    /// <summary>Closes the idle sessions; a session still held by an open file closes with it.</summary>
    public void Disconnect()
    {
        lock (idleSessions)
        {
            while (idleSessions.Count > 0)
            {
                idleSessions.Pop().Dispose();
            }
        }
    }

    public SftpClient AcquireSession()
    {
        lock (idleSessions)
        {
            while (idleSessions.Count > 0)
            {
                SftpClient idle = idleSessions.Pop();
                if (idle.IsConnected)
                {
                    return idle;
                }
                idle.Dispose();
            }
        }
        SftpClient session = new SftpClient(connectionInfo);
        try
        {
            session.Connect();
        }
        catch
        {
            session.Dispose();
            throw;
        }
        return session;
    }

    public void ReleaseSession(SftpClient session)
    {
        lock (idleSessions)
        {
            idleSessions.Push(session);
        }
    }

    public DirectoryListing ListDirectory(string path)
    {
        return GetListing(path);
    }

    /// <summary>Reads one folder from the server into a listing of drive paths.</summary>
    protected override DirectoryListing ReadDirectory(string path)
    {
        DirectoryListing listing = new DirectoryListing(null);
        SftpClient session = AcquireSession();
        try
        {
            foreach (ISftpFile file in session.ListDirectory(PathMapper.ToRemotePath(path)))
            {
                DriveEntryInfo entry = new DriveEntryInfo(PathMapper);
                entry.SetName(file.Name);
                entry.SetType(file.IsDirectory ? DriveEntryInfo.EntryKind.Directory : DriveEntryInfo.EntryKind.File);
                entry.SetSize(file.Length);
                entry.SetDate(file.LastWriteTime);
                entry.SetPath(path);
                listing.Add(entry);
            }
        }
        finally
        {
            ReleaseSession(session);
        }
        return listing;
    }

    public void CacheAddDirectory(string path) { AddDirectoryToCache(path); }
    public void CacheRemoveDirectory(string path) { RemoveDirectoryFromCache(path); }
    public void CacheRenameDirectory(string oldPath, string newPath) { MoveCacheEntry(oldPath, newPath); }
    public void CacheAddFile(string path) { AddFileToCache(path); }
    public void CacheRemoveFile(string path) { RemoveFileFromCache(path); }
    public void CacheRenameFile(string oldPath, string newPath) { RenameFileInCache(oldPath, newPath); }
    public void CacheUpdateSize(string path, long size) { UpdateFileSize(path, size); }
}
