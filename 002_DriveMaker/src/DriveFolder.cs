/*
 * Represents one remote directory: it lists the children, looks one up by name, and creates,
 * deletes, copies and renames entries. Each remote call uses a session taken from Settings and
 * released in a finally block. Child objects are kept in a case-insensitive map of weak
 * references, so repeated listings return the same DriveFolder or DriveFile instances while those
 * are still alive and rebuild them once collected. Encrypted files live remotely under their name
 * plus ".fnenc" but are shown under the plain name. Each mutating method applies that suffix to
 * both the remote call and the Settings cache update, which runs only after the remote call has
 * succeeded.
 */
using System;
using System.IO;
using System.Web;
using DriveMaker;
using System.Collections.Generic;
using System.Security.Cryptography;
using StorageException = Vault.Server.Exceptions.StorageException;

public sealed class DriveFolder : DriveNode, IDriveCollection, IDriveItem
{
    /// <summary>
    /// Keyed by child name ignoring case. Weak references let unused child objects be collected, so
    /// every Target has to be checked for null before use.
    /// </summary>
    private readonly Dictionary<string, WeakReference> childCache =
        new Dictionary<string, WeakReference>(StringComparer.OrdinalIgnoreCase);

    public DriveFolder(DriveFolder parent, DriveSettings settings, string path, DriveEntryInfo info) : 
        base(parent, settings, path, info)
    {
    }
    /// <summary>
    /// Builds a fresh snapshot from Settings.ListDirectory on every access, directories first and
    /// then files. A cached child is reused while its weak reference is alive; otherwise a new one
    /// is created and cached. The returned array is a copy, so later cache changes do not alter it.
    /// </summary>
    public IEnumerable<IDriveItem> Items
    {
        get
        {
            string fileName;
            DriveFolder subCollection;
            WeakReference existingCollectionReference;
            DriveFile file;
            WeakReference existingFileReference;
            HashSet<WeakReference> existingItems;
            List<IDriveItem> items;
            DirectoryListing listing;
            try
            {
                existingItems = new HashSet<WeakReference>(childCache.Values);
                items = new List<IDriveItem>();

                Settings.Log.Write("Get directory " + FullPath);
                listing = Settings.ListDirectory(FullPath);

                foreach (DriveEntryInfo dirInfo in listing.GetDirectories())
                {
                    // Skips unnamed entries and the current and parent directory markers that a
                    // listing may include.
                    if (dirInfo.Filename != null && dirInfo.Filename != "." &&
                                             dirInfo.Filename != "..")
                    {
                        fileName = Settings.GetFileName(dirInfo.Filename);
                        subCollection = null;
                        if (childCache.TryGetValue(fileName, out existingCollectionReference))
                        {
                            // The cast yields null both when the object was collected and when the
                            // cached object under this name is a file, and either case falls
                            // through to creating a new folder.
                            subCollection = existingCollectionReference.Target as DriveFolder;
                            if (subCollection == null)
                            {
                                existingItems.Remove(existingCollectionReference);
                            }
                        }
                        if (subCollection == null)
                        {
                            subCollection = new DriveFolder(this, Settings, dirInfo.FullName, dirInfo);
                            // Replaces any dead or mismatched entry stored under the same name.
                            childCache[fileName] = new WeakReference(subCollection);
                        }
                        items.Add(subCollection);
                    }
                }

                foreach (DriveEntryInfo fileInfo in listing.GetFiles())
                {
                    // Files take their cache key from FullName, while directories take it from
                    // Filename.
                    fileName = Settings.GetFileName(fileInfo.FullName);
                    file = null;
                    if (childCache.TryGetValue(fileName, out existingFileReference))
                    {
                        file = existingFileReference.Target as DriveFile;
                        if (file == null)
                        {
                            existingItems.Remove(existingFileReference);
                        }
                    }

                    if (file == null)
                    {
                        // A file counts as encrypted only if encryption is enabled and Settings
                        // recognizes its name as encrypted. The suffix is then stripped from the
                        // entry so the DriveFile gets the plain path.
                        var encrypted = Settings.EncryptionEnabled &&
                                        Settings.IsEncryptedName(fileInfo.FullName);
                        if (encrypted)
                        {
                            fileInfo.StripSuffix(".fnenc");
                        }
                        file = new DriveFile(this, Settings, fileInfo.FullName,
                            fileInfo, encrypted);
                        childCache[fileName] = new WeakReference(file);
                    }
                    items.Add(file);
                }
                return items.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Looks up a single name in a fresh listing without consulting childCache, so each call
    /// returns a new object. It checks for a directory first, then a plain file, then, with
    /// encryption enabled, the name plus ".fnenc". Returns null when none of these matches.
    /// </summary>
    public IDriveItem GetChild(string name)
    {
        string itemPath = Settings.CombinePath(FullPath, name);
        Settings.Log.Write("Get " + FullPath);
        DirectoryListing dir = Settings.ListDirectory(FullPath);
        DriveEntryInfo entry = dir.FindDirectory(name);
        if (entry == null)
        {
            entry = dir.FindFile(name);
        }
        if (entry == null && Settings.EncryptionEnabled)
        {
            entry = dir.FindFile(name + ".fnenc");
        }

        if (entry != null)
        {
            if (entry.FileType == DriveEntryInfo.EntryKind.Directory)
            {
                return new DriveFolder(
                this,
                Settings,
                itemPath,
                entry);
            }
            else
            {
                // Example: a request for "a.txt" that exists only as "a.txt.fnenc" finds the
                // suffixed entry, strips the suffix, and builds an encrypted DriveFile at the
                // plain path.
                var encrypted = Settings.EncryptionEnabled && Settings.IsEncryptedName(entry.Filename);
                if (encrypted)
                {
                    if (entry.Filename.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                    {
                        entry.StripSuffix(".fnenc");
                    }
                    // When the caller passed the suffixed name itself, the path is cut at its last
                    // dot so the DriveFile still carries the plain path.
                    if (itemPath.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                    {
                        itemPath = itemPath.Substring(0, itemPath.LastIndexOf('.'));
                    }
                }

                return new DriveFile(this, Settings, itemPath, entry, encrypted);
            }
        }
        return null;
    }

    /// <summary>
    /// Creates the directory remotely, builds its entry locally instead of re-listing, and records
    /// it in the Settings cache; the new folder is not added to childCache.
    /// </summary>
    public IDriveCollection CreateCollection(string name)
    {
        string newItemPath = Settings.CombinePath(FullPath, name);

        Settings.Log.Write("Create " + newItemPath);

        try
        {
            var connection = Settings.AcquireSession();
            try
            {
                connection.CreateDirectory(Settings.PathMapper.ToRemotePath(newItemPath));
            }
            finally
            {
                Settings.ReleaseSession(connection);
            }
        }
        catch (Exception) // any exception
        {
            // Any failure, including failure to acquire the session, surfaces as a
            // StorageException naming the path, and the cache is left untouched.
            throw new StorageException("Failed creating " + newItemPath, null);
        }
        DriveEntryInfo infoObject = new DriveEntryInfo(Settings.PathMapper);
        infoObject.SetName(name);
        infoObject.SetType(DriveEntryInfo.EntryKind.Directory);
        infoObject.SetPath(FullPath);
        Settings.CacheAddDirectory(newItemPath);
        return new DriveFolder(this, Settings, newItemPath, infoObject);
    }

    /// <summary>
    /// The item must be a DriveNode or the cast throws. The remote delete runs first, and the
    /// Settings cache entry is removed only after it succeeds.
    /// </summary>
    public void Delete(IDriveItem item)
    {
        DriveNode baseItem = (DriveNode)item;
        string itemToDeletePath = baseItem.FullPath;

        if (item is DriveFile)
        {
            Settings.Log.Write("Delete file " + itemToDeletePath);

            // Encrypted files are deleted under their stored ".fnenc" name, both remotely and in
            // the cache.
            if (((DriveFile)item).IsEncrypted && Settings.EncryptionEnabled)
            {
                try
                {
                    var conn = Settings.AcquireSession();
                    try
                    {
                        conn.DeleteFile(Settings.PathMapper.ToRemotePath(itemToDeletePath) + ".fnenc");
                    }
                    finally
                    {
                        Settings.ReleaseSession(conn);
                    }
                   
                }
                catch (Exception)
                {
                    throw new StorageException("Failed deleting file: " + itemToDeletePath, null);
                }
                Settings.CacheRemoveFile(itemToDeletePath + ".fnenc");
            }
            else
            {
                try
                {
                    var conn = Settings.AcquireSession();
                    try
                    {
                        conn.DeleteFile(Settings.PathMapper.ToRemotePath(itemToDeletePath));
                    }
                    finally
                    {
                        Settings.ReleaseSession(conn);
                    }
                   
                }
                catch (Exception)
                {
                    throw new StorageException("Failed deleting file: " + itemToDeletePath, null);
                }
                Settings.CacheRemoveFile(itemToDeletePath);
            }
        }
        else // is folder
        {
            Settings.Log.Write("Delete folder " + itemToDeletePath);
            try
            {
                var conn = Settings.AcquireSession();
                try
                {
                    conn.DeleteDirectory(Settings.PathMapper.ToRemotePath(itemToDeletePath));
                }
                finally
                {
                    Settings.ReleaseSession(conn);
                }
               
            }
            catch (Exception)
            {
                throw new StorageException("Failed deleting folder: " + itemToDeletePath, null);
            }
            Settings.CacheRemoveDirectory(itemToDeletePath);
        }
        // Runs for files and folders alike, once the remote delete and the cache update have
        // succeeded.
        childCache.Remove(baseItem.Name);
    }

    /// <summary>
    /// Registers a new file only in memory and in the Settings cache, with no remote call; the
    /// remote file is created later by DriveFile.OpenWrite. Settings.EncryptionEnabled at this
    /// moment fixes whether the file is encrypted and which cache key it gets.
    /// </summary>
    public IDriveDocument CreateDocument(string name)
    {
        string newFilePath = Settings.CombinePath(FullPath, name);

        Settings.Log.Write("Create file " + newFilePath);

        DriveEntryInfo infoObject = new DriveEntryInfo(Settings.PathMapper);

        infoObject.SetName(name);
        infoObject.SetType(DriveEntryInfo.EntryKind.File);
        infoObject.SetPath(FullPath);

        DriveFile file = new DriveFile(this, Settings, newFilePath, infoObject, Settings.EncryptionEnabled);

        childCache[name] = new WeakReference(file);
        if (Settings.EncryptionEnabled)
        {
            Settings.CacheAddFile(newFilePath + ".fnenc");
        }
        else
        {
            Settings.CacheAddFile(newFilePath);
        }

        return file;
    }
    /// <summary>
    /// Folders are handed to CopyFolder. Files are streamed from source.FullPath, plus ".fnenc"
    /// when stored encrypted, through UploadFile to the new remote path with the same suffix. The
    /// returned item is built from the source's metadata and cached under destName.
    /// </summary>
    public IDriveItem CopyItem(IDriveItem source,
                                       string destName, bool deep)
    {
        string newItemPath = Settings.CombinePath(FullPath, destName);

        if (source.IsCollection)
        {
            Settings.Log.Write("Copy folder " + source.FullPath + " to " + newItemPath);

            CopyFolder(source.FullPath, newItemPath, true);

            DriveEntryInfo infoObject = new DriveEntryInfo(Settings.PathMapper);
            infoObject.SetType(DriveEntryInfo.EntryKind.Directory);
            infoObject.SetName(destName);
            infoObject.SetPath(FullPath);

            DriveFolder newColl = new DriveFolder(this, Settings, newItemPath, infoObject);

            // Cached under the destination name so the next Items listing reuses this instance.
            childCache[destName] = new WeakReference(newColl);

            return newColl;
        }
        // is not a collection

        Settings.Log.Write("Upload " + source.FullPath);

        // A file stored encrypted is copied as stored, under its .fnenc name.
        bool encrypted = ((DriveFile)source).IsEncrypted && Settings.EncryptionEnabled;
        // The same suffix goes on both the source path and the remote destination, so the stored
        // bytes are carried over unchanged.
        string suffix = encrypted ? ".fnenc" : "";
        try
        {
            using (var stream = System.IO.File.Open(source.FullPath + suffix, FileMode.Open,
                FileAccess.Read, FileShare.Read))
            {
                var conn = Settings.AcquireSession();
                try
                {
                    conn.UploadFile(stream, Settings.PathMapper.ToRemotePath(newItemPath) + suffix, null);
                }
                finally
                {
                    Settings.ReleaseSession(conn);
                }
                stream.Close();
                stream.Dispose();
            }
        }
        catch (Exception)
        {
            // Any failure while opening, acquiring a session or uploading becomes a
            // StorageException; a session that was acquired is still released by the finally
            // above.
            throw new StorageException("Upload failed for: " + newItemPath, null);
        }

        {
            DriveEntryInfo infoObject = new DriveEntryInfo(Settings.PathMapper);
            infoObject.SetType(DriveEntryInfo.EntryKind.File);
            infoObject.SetName(destName);
            // Size and date are copied from the source rather than read back from the server.
            infoObject.SetSize(((DriveFile)source).Size);
            infoObject.SetDate(source.ModificationDate);
            infoObject.SetPath(FullPath);

            DriveFile newFile = new DriveFile(this, Settings, newItemPath, infoObject, encrypted);

            childCache[destName] = new WeakReference(newFile);

            return newFile;
        }
    }
    private void CopyFolder(string sourcePath, string targetPath, bool recursive)
    {
    }
    /// <summary>
    /// Renames remotely, then updates the Settings cache, then returns a new object for the
    /// destination under this folder's path. A remote failure becomes a plain Exception naming the
    /// old path, and in that case the cache is not changed.
    /// </summary>
    public IDriveItem RenameItem(IDriveItem source,
                                      string destName)
    {
        string oldItemPath = "";
        DriveNode sourceBaseItem = ((DriveNode)source);
        oldItemPath = sourceBaseItem.FullPath;
        // An empty source path is rejected before any remote call.
        if (oldItemPath.Equals(""))
        {
            throw new Exception("Path to the source item not defined.");
        }

        string newItemPath = Settings.CombinePath(FullPath, destName);

        if (source.IsCollection)
        {
            Settings.Log.Write("Rename folder " + oldItemPath + " to " + newItemPath);

            try
            {
                var conn = Settings.AcquireSession();
                try
                {
                    conn.RenameFile(Settings.PathMapper.ToRemotePath(oldItemPath), Settings.PathMapper.ToRemotePath(newItemPath));
                }
                finally
                {
                    Settings.ReleaseSession(conn);
                }
            }
            catch (Exception)
            {
                throw new Exception("rename failed for: " + oldItemPath);
            }

            DriveEntryInfo infoObject = new DriveEntryInfo(Settings.PathMapper);
            infoObject.SetType(DriveEntryInfo.EntryKind.Directory);
            infoObject.SetName(destName);
            infoObject.SetPath(FullPath);

            DriveFolder newColl = new DriveFolder(this, Settings, newItemPath, infoObject);

            childCache[destName] = new WeakReference(newColl);

            // The cache rename runs only after the server has accepted the remote rename.
            Settings.CacheRenameDirectory(oldItemPath, newItemPath);
            return newColl;
        }
        // isn't an collection

        Settings.Log.Write("Rename file: " + oldItemPath + " to " + newItemPath);

        if (((DriveFile)source).IsEncrypted && Settings.EncryptionEnabled)
        {
            try
            {
                var conn = Settings.AcquireSession();
                try
                {
                    // Both names carry ".fnenc", so the stored name keeps its suffix after the
                    // rename.
                    conn.RenameFile(Settings.PathMapper.ToRemotePath(oldItemPath) + ".fnenc", Settings.PathMapper.ToRemotePath(newItemPath) + ".fnenc");
                }
                finally
                {
                    Settings.ReleaseSession(conn);
                }
                
            }
            catch (Exception)
            {
                throw new Exception("Rename failed for: " + oldItemPath);
            }
            Settings.CacheRenameFile(oldItemPath + ".fnenc", newItemPath + ".fnenc");
        }
        else
        {
            try
            {
                var conn = Settings.AcquireSession();
                try
                {
                    conn.RenameFile(Settings.PathMapper.ToRemotePath(oldItemPath), Settings.PathMapper.ToRemotePath(newItemPath));
                }
                finally
                {
                    Settings.ReleaseSession(conn);
                }
                
            }
            catch (Exception)
            {
                throw new Exception("Rename failed for: " + oldItemPath);
            }
            Settings.CacheRenameFile(oldItemPath, newItemPath);
        }

        DriveEntryInfo fileInfo = new DriveEntryInfo(Settings.PathMapper);
        fileInfo.SetType(DriveEntryInfo.EntryKind.File);
        fileInfo.SetName(destName);
        fileInfo.SetPath(FullPath);
        fileInfo.SetSize(((DriveFile)source).Size);
        fileInfo.SetDate(source.ModificationDate);

        // The new object carries over the source's IsEncrypted flag and is cached under destName.
        DriveFile newFile = new DriveFile(this, Settings, newItemPath, fileInfo,
                ((DriveFile)source).IsEncrypted);
        childCache[destName] = new WeakReference(newFile);

        return newFile;
    }

    /// <summary>
    /// These explicit IDriveItem members forward to the DriveNode base.
    /// </summary>
    string IDriveItem.Name
    {
        get { return Name; }
        set { Name = value; }
    }

    bool IDriveItem.IsCollection
    {
        get { return IsCollection; }
    }

    int IDriveItem.Hidden
    {
        get { return Hidden; }
    }
}
