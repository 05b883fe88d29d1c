/*
 * Represents one folder on the remote drive. It handles listing, lookup, creation, deletion,
 * copying and renaming through the settings' Connection, and updates the settings' file and
 * directory records after each remote change. Encrypted files are stored with a ".fnenc" suffix;
 * the folder strips or appends it so callers work with plain names, and each RemoteFile it returns
 * remembers whether the suffix applies. Children are remembered by name through weak references,
 * so repeated listings hand out the same RemoteFile or RemoteFolder object while it is still
 * alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Security.Cryptography;
using Vault.Server.Adapters;
using Vault.Server.Exceptions;
using StoreEntry = Server.Remote.FileSystem.ItemBase;
using StoreSettings = Server.Remote.FileSystem.RemoteFileSystem;

namespace Vault.Server.Stores
{
    /// <summary>
    /// A container mapped to a directory on the remote drive.
    /// </summary>
    public sealed class RemoteFolder : StoreEntry, IDriveCollection, IDriveItem
    {
        /// <summary>
        /// This is a case-insensitive map from name to weak reference. An entry whose target was
        /// collected, or which holds the wrong kind of object for a name, is replaced on the next
        /// listing.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.WeakReference> children = new System.Collections.Generic.Dictionary<string, System.WeakReference>(StringComparer.OrdinalIgnoreCase);

        public RemoteFolder(RemoteFolder parent, StoreSettings settings, string path, DriveMaker.DriveEntryInfo entry)
            : base(parent, settings.Clone(), path, entry)
        {
        }

        /// <summary>Gets the items contained by this collection.</summary>
        public IEnumerable<IDriveItem> Items
        {
            // Lists ItemPath through Settings.GetDirectory, folders first and then files, under
            // the children lock so listings and the other methods' cache edits do not interleave.
            get
            {
                lock (children)
                {
                    var trash = new HashSet<WeakReference>(children.Values);
                    var items = new List<IDriveItem>();

                    Settings.Logger.Log("Get directory "+ItemPath);
                    DriveMaker.DirectoryListing root = Settings.GetDirectory(ItemPath);
                    foreach (DriveMaker.DriveEntryInfo f in root.GetDirectories())
                    {
                        // Folder entries with no name, and the "." and ".." entries, are skipped.
                        if (f.Filename != null && f.Filename != "." && f.Filename != "..")
                        {
                            var name = Settings.GetFileName(f.Filename);
                            WeakReference item;
                            RemoteFolder folder = null;
                            if (children.TryGetValue(name, out item))
                                if ((folder = item.Target as RemoteFolder) == null) trash.Remove(item);
                            if (folder == null)
                            {
                                folder = new RemoteFolder(this, Settings, f.FullName, f);
                                children[name] = new WeakReference(folder);
                            }
                            items.Add(folder);
                        }
                    }
                    foreach (DriveMaker.DriveEntryInfo f in root.GetFiles())
                    {
                        var name = Settings.GetFileName(f.FullName);
                        WeakReference item;
                        RemoteFile file = null;
                        if (children.TryGetValue(name, out item))
                            if ((file = item.Target as RemoteFile) == null) trash.Remove(item);
                        if (file == null)
                        {
                            // A file counts as encrypted only if encryption is enabled and its
                            // stored name is recognised as encrypted; StripSuffix is then applied
                            // to the entry before f.FullName is passed to the new RemoteFile.
                            bool isEncrypted = Settings.EncryptionEnabled && Settings.IsEncryptedName(f.FullName);
                            if (isEncrypted) f.StripSuffix(".fnenc");
                            file = new RemoteFile(this, Settings, f.FullName, f, isEncrypted);
                            children[name] = new WeakReference(file);
                        }
                        items.Add(file);
                    }

                    // Returns an array copy so callers can enumerate after the lock is released.
                    return items.ToArray();
                }
            }
        }

        /// <summary>Returns the resource for a specified path inside the current container 
        /// (or <c>null</c> if the item does not exist.</summary>
        public IDriveItem GetChild(string name)
        {
            // Lookup order is a folder called name, then a file called name, then, with encryption
            // enabled, a file called name + ".fnenc". The result is built fresh on each call and
            // is not stored in children.
            var itemPath = Settings.CombinePath(ItemPath, name);
            Settings.Logger.Log("Get "+ItemPath);
            DriveMaker.DirectoryListing root = Settings.GetDirectory(ItemPath);
            var f = root.FindDirectory(name);
            if (f == null) f = root.FindFile(name);
            if (f == null && Settings.EncryptionEnabled) f = root.FindFile(name + ".fnenc");
            if (f != null)
            {
                if (f.FileType == DriveMaker.DriveEntryInfo.EntryKind.Directory)
                    return new RemoteFolder(this, Settings, itemPath, f);
                bool isEncrypted = Settings.EncryptionEnabled && Settings.IsEncryptedName(f.Filename);
                if (isEncrypted) 
                {
                    if (f.Filename.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                        f.StripSuffix(".fnenc");
                    // Example: an itemPath ending in "doc.txt.fnenc" is cut at its last dot to end
                    // in "doc.txt", so the RemoteFile holds the plain path and adds the suffix
                    // itself when opening streams.
                    if (itemPath.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                        itemPath = itemPath.Substring(0, itemPath.LastIndexOf('.'));
                }
                return new RemoteFile(this, Settings, itemPath, f, isEncrypted);
            }
            return null;
        }

        public IDriveCollection CreateCollection(string name)
        {
            var pathName = Settings.CombinePath(ItemPath, name);
            // When no creation of this path is pending, the folder is created remotely and
            // registered in the directory cache. The returned object uses a locally built entry,
            // not a fresh listing.
            if (!Settings.IsCreationPending(pathName))
            {
                Settings.Logger.Log("Create "+pathName);
                if (!Settings.Connection.CreateFolder(pathName))
                    throw new StorageException("Failed creating "+pathName);
                var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
                f.SetName(name);
                f.SetType(DriveMaker.DriveEntryInfo.EntryKind.Directory);
                f.SetPath(ItemPath);
                Settings.AddDirectoryToCache(pathName);
                return new RemoteFolder(this, Settings, pathName, f);
            }
            else
            {
                // When a creation of this path is already pending, the method polls GetChild once
                // per second, up to 30 times (about 30 seconds), and returns the first match; the
                // cast throws InvalidCastException if a file of that name appears instead.
                int count = 0;
                do
                {
                    System.Threading.Thread.Sleep(1000);
                    var item = GetChild(name);
                    if (item != null)
                        return (IDriveCollection)item;
                    count++;
                } while (count < 30);
                throw new StorageException("Failed (2) creating " + pathName);
            }
        }

        public void Delete(IDriveItem item)
        {
            var _item = (StoreEntry)item;
            var itemPath = _item.ItemPath;
            // The cached child is removed before the remote call, so it stays removed even if the
            // delete fails and StorageException is thrown.
            lock (children) children.Remove(_item.Name);
            if (item is RemoteFile)
            {
                Settings.Logger.Log("Delete file "+itemPath);
                // An encrypted file is stored under its suffixed name, so both the remote delete
                // and the settings' file record use itemPath + ".fnenc".
                if (((RemoteFile)item).IsEncrypted && Settings.EncryptionEnabled)
                {
                    if (!Settings.Connection.DeleteFile(itemPath + ".fnenc", false))
                        throw new StorageException("Failed deleting file: " + itemPath);
                    Settings.RemoveFile(itemPath + ".fnenc");
                }
                else
                {
                    if (!Settings.Connection.DeleteFile(itemPath, false))
                        throw new StorageException("Failed deleting file: " + itemPath);
                    Settings.RemoveFile(itemPath);
                }
            }
            else
            {
                Settings.Logger.Log("Delete folder "+itemPath);
                if (!Settings.Connection.RemoveDirectory(itemPath))
                    throw new StorageException("Failed deleting folder: " + itemPath);
                Settings.RemoveDirectoryFromCache(itemPath);
            }
        }

        /// <summary>
        /// No data is sent to the connection here; the file is only registered through
        /// Settings.AddFile and cached. It is marked encrypted exactly when encryption is enabled
        /// at creation, so its later streams use the suffixed name.
        /// </summary>
        public IDriveDocument CreateDocument(string name)
        {
            var pathName = Settings.CombinePath(ItemPath, name);
            Settings.Logger.Log("Create file "+pathName);

            var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
            f.SetName(name);
            f.SetType(DriveMaker.DriveEntryInfo.EntryKind.File);
            f.SetPath(ItemPath);
            var file = new RemoteFile(this, Settings, pathName, f, Settings.EncryptionEnabled);
            lock (children)
            {
                children[name] = new WeakReference(file);
            }
            if (Settings.EncryptionEnabled) Settings.AddFile(pathName + ".fnenc");
            else Settings.AddFile(pathName);
            return file;
        }

        public IDriveItem CopyItem(IDriveItem source, string newName, bool overwrite)
        {
            var newPathName = Settings.CombinePath(ItemPath, newName);

            // A folder copy goes through CopyFolder, which creates the target folder on the
            // connection, and then caches a folder object built from a local entry.
            if (source.IsCollection)
            {
                Settings.Logger.Log("Copy folder "+source.ItemPath+" to "+newPathName);
                CopyFolder(source.ItemPath,newPathName,true);
                var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
                f.SetType(DriveMaker.DriveEntryInfo.EntryKind.Directory);
                f.SetName(newName);
                f.SetPath(ItemPath);
                var folder = new RemoteFolder(this, Settings, newPathName, f);
                lock (children)
                {
                    children[newName] = new WeakReference(folder);
                }
                return folder;
            }
            else
            {
                Settings.Logger.Log("Upload "+source.ItemPath);
                bool aborted = false;
                // A file stored encrypted is copied as stored, under its .fnenc name.
                bool encrypted = ((RemoteFile)source).IsEncrypted && Settings.EncryptionEnabled;
                string suffix = encrypted ? ".fnenc" : "";
                // A failed upload throws only when it was not reported as aborted; after an
                // aborted upload the new entry is still built and returned.
                if (!Settings.Connection.Upload(source.ItemPath + suffix, Settings.GetFileName(source.ItemPath + suffix), newPathName + suffix, false, out aborted) && !aborted)
                    throw new StorageException("Upload failed for: " + newPathName);
                var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
                f.SetType(DriveMaker.DriveEntryInfo.EntryKind.File);
                f.SetName(newName);
                // Size and date are taken from the source because the new entry is built locally
                // rather than read back from the drive.
                f.SetSize(((RemoteFile)source).Size);
                f.SetDate(source.ModificationDate);
                f.SetPath(ItemPath);
                var file = new RemoteFile(this, Settings, newPathName, f, encrypted);
                lock (children)
                {
                    children[newName] = new WeakReference(file);
                }
                return file;
            }
        }

        private void CopyFolder(string sourcePath, string targetPath, bool recursive)
        {
            bool created = false;
            // Any exception from CreateFolder is swallowed and reported the same way as a false
            // result, as a StorageException.
            try { created = Settings.Connection.CreateFolder(targetPath); }
            catch { }
            if (!created)
                throw new StorageException("Failed creating " + targetPath);
        }
        
        public IDriveItem RenameItem(IDriveItem source, string newName)
        {
            var sourcePath = "";
            var _source = (StoreEntry)source;

            sourcePath = _source.ItemPath;
            // An empty source path is rejected before any remote call is made.
            if (sourcePath.Equals(""))
                throw new Exception("Path to the source item not defined.");

            var newPathName = Settings.CombinePath(ItemPath, newName);

            if (source.IsCollection)
            {
                Settings.Logger.Log("Rename folder "+sourcePath + " to "+newPathName);
                // A folder rename moves the remote folder first, then moves the matching directory
                // cache entry with MoveCacheEntry so the cache follows the new path.
                if (!Settings.Connection.Move(sourcePath, newPathName, false))
                    throw new Exception("rename failed for: " + sourcePath);
                var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
                f.SetType(DriveMaker.DriveEntryInfo.EntryKind.Directory);
                f.SetName(newName);
                f.SetPath(ItemPath);
                var folder = new RemoteFolder(this, Settings, newPathName, f);
                lock (children)
                {
                    children[newName] = new WeakReference(folder);
                }
                Settings.MoveCacheEntry(sourcePath, newPathName);
                return folder;
            }
            else
            {
                Settings.Logger.Log("Rename file" + sourcePath + " to " + newPathName);
                // An encrypted file is moved under its suffixed name on both sides, and the
                // settings' file record is renamed to match.
                if (((RemoteFile)source).IsEncrypted && Settings.EncryptionEnabled)
                {
                    if (!Settings.Connection.Move(sourcePath + ".fnenc", newPathName + ".fnenc", false))
                        throw new Exception("Rename failed for" + sourcePath);
                    Settings.RenameFile(sourcePath + ".fnenc", newPathName+".fnenc");
                }
                else
                {
                    if (!Settings.Connection.Move(sourcePath, newPathName, false))
                        throw new Exception("Rename failed for: " + sourcePath);
                    Settings.RenameFile(sourcePath, newPathName);
                }

                var f = new DriveMaker.DriveEntryInfo(Settings.Connection);
                f.SetType(DriveMaker.DriveEntryInfo.EntryKind.File);
                f.SetName(newName);
                f.SetPath(ItemPath);
                f.SetSize(((RemoteFile)source).Size);
                f.SetDate(source.ModificationDate);
                // The new object takes the source's IsEncrypted flag as it is.
                var file = new RemoteFile(this, Settings, newPathName, f, ((RemoteFile)source).IsEncrypted);
                lock (children)
                {
                    children[newName] = new WeakReference(file);
                }
                return file;
            }
        }

        /// <summary>
        /// Explicit IDriveItem members forward to the inherited StoreEntry members.
        /// </summary>
        void IDriveItem.SetModificationDate(DateTime modificationDate) { SetModificationDate(modificationDate); }
        string IDriveItem.Name { get { return Name; } set { Name = value; } }
        bool IDriveItem.IsCollection { get { return IsCollection; } }
        int IDriveItem.Hidden { get { return Hidden; } }
    }
}
