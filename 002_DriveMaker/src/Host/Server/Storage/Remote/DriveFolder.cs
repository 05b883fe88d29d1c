/*
 * Represents one remote directory as a drive collection. It lists, looks up, creates, deletes,
 * copies and renames children through the StorageProvider and an S3Client acquired from it, and
 * keeps the provider's path cache in step after each remote change. Files stored encrypted carry a
 * ".fnenc" suffix on the remote side that is hidden from the names shown to callers, so every
 * operation on such a file adds the suffix back before the remote call. Child objects are reused
 * through a per-folder cache of weak references keyed by name, which Items, CreateDocument,
 * CopyItem and RenameItem fill. Every remote call follows one pattern: acquire a client, make the
 * call, and release the client in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Host.Server.Utilities;
using Host.Server.Exceptions;
using DriveMaker;

namespace Host.Server.Storage.Remote
{
    public sealed class DriveFolder : DriveItem, IDriveCollection, IDriveItem
    {
        /// <summary>
        /// Maps a child name to a weak reference to its DriveFolder or IChunkWriter. One object is
        /// shared while something else holds it, but the garbage collector can still reclaim it.
        /// Keys ignore case, so "A.txt" and "a.txt" share one slot.
        /// </summary>
        private readonly Dictionary<string, WeakReference> childCache = new Dictionary<string, WeakReference>(StringComparer.OrdinalIgnoreCase);

        public DriveFolder(DriveFolder parent, StorageProvider settings, string path, DriveEntryInfo entry)
            : base(parent, settings, path, entry)
        {
        }

        /// <summary>
        /// Builds a fresh snapshot array on every read from a single directory listing fetched
        /// through the provider. Subfolders come first, then files. Each child reuses a cached
        /// instance when its weak reference is still alive; otherwise a new one is created and
        /// cached.
        /// </summary>
        public IEnumerable<IDriveItem> Items
        {
            get
            {
                try
                {
                    // make a hash set with all the child objects
                    HashSet<WeakReference> remaining = new HashSet<WeakReference>(this.childCache.Values);
                    List<IDriveItem> children = new List<IDriveItem>();

                    // get a list of all the children, reusing existing instances if possible

                    Provider.Log.Write("Get directory " + ItemPath);
                    DirectoryListing dir = Provider.GetDirectory(ItemPath);

                    foreach (DriveMaker.DriveEntryInfo dirEntry in dir.GetDirectories())
                    {
                        // Entries named "." or "..", and entries without a name, are left out, so
                        // the result holds only real children.
                        if (dirEntry.Filename != null &&
                            dirEntry.Filename != "." &&
                            dirEntry.Filename != ".." )
                        {

                            // ensure that there is no long path name
                            string name = Provider.GetFileName(dirEntry.Filename);

                            // see if the child has already been instantiated
                            DriveFolder instance = null;
                            WeakReference weakInstance;
                            if (this.childCache.TryGetValue(name, out weakInstance))
                            {
                                // if so, ensure it hasn't been garbage collected
                                instance = weakInstance.Target as DriveFolder;
                                // A dead reference yields null here, and so does a reference that
                                // holds a file object under a folder's name. In both cases a new
                                // folder object is made below and overwrites the cache slot.
                                if (instance == null)
                                {
                                    remaining.Remove(weakInstance);
                                }
                            }
                            if (instance == null)
                            {
                                // if not, instantiate a new DriveFolder to represent it
                                instance = new DriveFolder(this, this.Provider, dirEntry.FullName, dirEntry);
                                // add it to the hashtable
                                this.childCache[name] = new WeakReference(instance);
                            }
                            children.Add(instance);
                        }
                    }
                    foreach (DriveEntryInfo fileEntry in dir.GetFiles())
                    {
                        {
                            // The cache key comes from the full name as listed, before any
                            // ".fnenc" suffix is stripped below.
                            string name = Provider.GetFileName(fileEntry.FullName);
                            // see if the child has already been instantiated
                            IChunkWriter instance = null;
                            WeakReference weakInstance;
                            if (this.childCache.TryGetValue(name, out weakInstance))
                            {
                                // if so, ensure it hasn't been garbage collected
                                instance = weakInstance.Target as IChunkWriter;
                                if (instance == null)
                                {
                                    remaining.Remove(weakInstance);
                                }
                            }
                            if (instance == null)
                            {
                                // if not, instantiate a new IChunkWriter to represent it
                                /* deal with filenames ends in .fnenc */
                                // get whether it's encrypted or not
                                bool encrypted = Provider.EncryptionEnabled &&
                                    Provider.IsEncryptedName(fileEntry.FullName);
                                // A file counts as encrypted only when encryption is on for the
                                // provider and its listed name passes IsEncryptedName. The suffix
                                // is then stripped from the entry, so the object carries the shown
                                // name rather than the stored one.
                                if (encrypted)
                                {
                                    fileEntry.StripExtension(".fnenc");
                                }
                                // The object keeps this encrypted flag for its lifetime; later
                                // reads, writes, renames and deletes decide from it whether to add
                                // ".fnenc" back.
                                instance = new IChunkWriter(this, Provider, fileEntry.FullName, fileEntry, encrypted);
                                // add it to the hashtable
                                this.childCache[name] = new WeakReference(instance);
                            }
                            children.Add(instance);
                        }
                    }

                    // return all the children
                    return children.ToArray();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks the name up in a fresh directory listing and builds a new child object on every
        /// call. Unlike Items, it neither reads nor fills the weak-reference cache. It returns null
        /// when nothing matches.
        /// </summary>
        public IDriveItem GetChild(string name)
        {
            string childPath = Provider.CombinePath(ItemPath, name);

            Provider.Log.Write("Get " + this.ItemPath);
            DirectoryListing dir = Provider.GetDirectory(ItemPath);

            // The lookup order is: any entry with the exact name, then a file with that name,
            // then, only with encryption on, a file with ".fnenc" appended. So a request for
            // "a.txt" finds a stored "a.txt.fnenc" at the third step.
            DriveEntryInfo entry = dir.Find(name);

            // if there wasn't an exact match, look for a file with that name
            if (entry == null)
            {
                entry = dir.FindFile(name);
            }

            // if there still wasn't a match, and we're trying to do
            // encryption, look for a name with the encryption extension on it
            if (entry == null && Provider.EncryptionEnabled)
            {
                entry = dir.FindFile( name + ".fnenc" );
            }

            if (entry != null)
            {
                // Directories are never treated as encrypted; only the file branch checks the
                // name.
                if (entry.FileType == DriveMaker.DriveEntryInfo.EntryKind.Directory)
                {
                    return new DriveFolder(this, Provider, childPath, entry);
                }
                else
                {
                    /* deal with filenames ending in .fnenc */
                    bool encrypted = Provider.EncryptionEnabled && Provider.IsEncryptedName(entry.Filename);

                    // adjust the display filename and path if necessary
                    if (encrypted)
                    {
                        // strip the extension from the display names if necessary
                        if (entry.Filename.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: a match found as "a.txt.fnenc" is renamed to "a.txt" here.
                            // childPath, built from the requested "a.txt", already lacks the
                            // suffix and stays as it is.
                            entry.StripExtension(".fnenc");
                        }
                        if (childPath.EndsWith(".fnenc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // This trims the path only when the caller passed the stored name
                            // itself: "docs/a.txt.fnenc" becomes "docs/a.txt", cutting at the last
                            // dot.
                            childPath = childPath.Substring(0, childPath.LastIndexOf('.'));
                        }
                    }

                    return new IChunkWriter(this, Provider, childPath, entry, encrypted);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the directory remotely first. Only when that succeeds does it build the local
        /// entry and record the new path in the provider's directory cache. The new folder is
        /// returned but not added to this folder's weak-reference cache.
        /// </summary>
        public IDriveCollection CreateCollection(string name)
        {
            string newPath = Provider.CombinePath(ItemPath, name);

            Provider.Log.Write("Create " + newPath);

            try
            {
                S3Client s3 = Provider.AcquireClient();
                try
                {
                    s3.CreateDirectory(newPath);
                }
                finally
                {
                    // The client is released in finally, so it is handed back to the provider
                    // whether or not CreateDirectory throws.
                    Provider.ReleaseClient(s3);
                }
            }
            catch (Exception)
            {
                // Any failure, including one in acquiring the client, becomes a StorageException
                // naming the path. The caught exception is not passed on as its inner exception.
                throw new StorageException("Failed creating " + newPath, null);
            }

            DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
            newEntry.SetName( name  );
            newEntry.SetType( DriveMaker.DriveEntryInfo.EntryKind.Directory);
            // The entry's path is this folder's ItemPath as it stands, leading slash included if
            // it has one.
            newEntry.SetPath( ItemPath );
            Provider.AddDirectoryToCache(newPath);

            return new DriveFolder(this, Provider, newPath, newEntry);
        }

        /// <summary>
        /// Picks the remote name from the kind of item. An encrypted file, while encryption is on,
        /// is deleted under its ".fnenc" name; other files are deleted under their plain path;
        /// anything else is deleted as a directory. The provider cache entry is removed only after
        /// the remote delete returns, so on failure the StorageException leaves the cache
        /// untouched.
        /// </summary>
        public void Delete(IDriveItem item)
        {
            // The item must derive from DriveItem; any other IDriveItem implementation throws
            // InvalidCastException here.
            string itemPath = ((DriveItem)item).ItemPath;

            if (item is IChunkWriter)
            {
                Provider.Log.Write("Delete file " + itemPath);

                if (((IChunkWriter)item).IsEncrypted && Provider.EncryptionEnabled)
                {
                    try
                    {
                        S3Client s3 = Provider.AcquireClient();
                        try
                        {
                            // The stored name is the path plus the suffix; for example,
                            // "/docs/a.txt" is deleted as "/docs/a.txt.fnenc".
                            s3.DeleteFile(itemPath + ".fnenc");
                        }
                        finally
                        {
                            Provider.ReleaseClient(s3);
                        }
                    }
                    catch (Exception)
                    {
                        throw new StorageException("Failed deleting file: " + itemPath, null);
                    }

                    Provider.RemoveFileFromCache(itemPath + ".fnenc");
                }
                else
                {
                    try
                    {
                        S3Client s3 = Provider.AcquireClient();
                        try
                        {
                            s3.DeleteFile(itemPath);
                        }
                        finally
                        {
                            Provider.ReleaseClient(s3);
                        }
                    }
                    catch (Exception)
                    {
                        throw new StorageException("Failed deleting file: " + itemPath, null);
                    }

                    Provider.RemoveFileFromCache(itemPath);
                }
            }
            else
            {
                Provider.Log.Write("Delete folder " + itemPath);
                try
                {
                    S3Client s3 = Provider.AcquireClient();
                    try
                    {
                        s3.DeleteDirectory(itemPath);
                    }
                    finally
                    {
                        Provider.ReleaseClient(s3);
                    }
                }
                catch (Exception)
                {
                    throw new StorageException("Failed deleting folder: " + itemPath, null);
                }

                Provider.RemoveDirectoryFromCache(itemPath);
            }
        }

        /// <summary>
        /// Makes no remote call. It builds the entry and the object locally, caches the object
        /// under the given name, and asks the provider to touch the stored path. Every new document
        /// is marked encrypted exactly when encryption is on at creation time.
        /// </summary>
        public IDriveDocument CreateDocument(string name)
        {
            string newPath = Provider.CombinePath(ItemPath, name);

            Provider.Log.Write("Create file " + newPath);

            // create item and add it to the cache
            DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
            newEntry.SetName( name );
            newEntry.SetType(DriveEntryInfo.EntryKind.File);
            newEntry.SetPath( ItemPath );

            IChunkWriter ret = new IChunkWriter(this, Provider, newPath, newEntry, Provider.EncryptionEnabled);

            childCache[name] = new WeakReference(ret);

            // register the new file with the provider
            /* deal with filenames ends in .fnenc */
            if (!newPath.StartsWith("/"))
            {
                // The leading slash is added only for the touched path; the object above was
                // already built with the path exactly as CombinePath returned it.
                newPath = "/" + newPath;
            }
            if (Provider.EncryptionEnabled)
            {
                // Example: with encryption on, "docs/a.txt" becomes "/docs/a.txt", and
                // "/docs/a.txt.fnenc" is touched.
                Provider.TouchFile(newPath + ".fnenc");
            }
            else
            {
                Provider.TouchFile(newPath);
            }

            return ret;
        }

        /// <summary>
        /// For a folder, it hands both paths to CopyDirectory and returns a new folder object for
        /// the target. For a file, it copies the stored object remotely with UploadFile and returns
        /// a file object whose size and date are taken from the source. Either result is cached
        /// under newName.
        /// </summary>
        public IDriveItem CopyItem(IDriveItem source, string newName, bool overwrite)
        {
            string targetPath = Provider.CombinePath(ItemPath, newName);
            if (source.IsCollection)
            {
                Provider.Log.Write("Copy folder " + ((DriveItem)source).ItemPath + " to " + targetPath);

                CopyDirectory(((DriveItem)source).ItemPath, targetPath, true);

                DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
                newEntry.SetType(DriveEntryInfo.EntryKind.Directory);
                newEntry.SetName( newName );
                newEntry.SetPath( ItemPath );

                DriveFolder ret = new DriveFolder(this, Provider, targetPath, newEntry);
                childCache[newName] = new WeakReference(ret);

                return ret;
            }
            else
            {
                Provider.Log.Write("Upload " + ((DriveItem)source).ItemPath);

                // a file stored encrypted is copied as stored, under its .fnenc name
                bool encrypted = ((IChunkWriter)source).IsEncrypted && Provider.EncryptionEnabled;
                // Example: copying encrypted "/a/x.txt" to "/b/y.txt" uploads "/a/x.txt.fnenc" to
                // "/b/y.txt.fnenc". With encryption off the suffix is empty and the plain paths
                // are used.
                string suffix = encrypted ? ".fnenc" : "";
                try
                {
                    S3Client s3 = Provider.AcquireClient();
                    try
                    {
                        s3.UploadFile(((DriveItem)source).ItemPath + suffix, targetPath + suffix);
                    }
                    finally
                    {
                        Provider.ReleaseClient(s3);
                    }
                }
                catch (Exception)
                {
                    // As in the other operations, the original exception is dropped, and the entry
                    // and returned object are made only after the upload succeeds.
                    throw new StorageException("Upload failed for: " + targetPath, null);
                }

                DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
                newEntry.SetType(DriveEntryInfo.EntryKind.File);
                newEntry.SetName( newName );
                newEntry.SetSize(((IChunkWriter)source).Size);
                newEntry.SetDate(((IChunkWriter)source).ModificationDate);
                newEntry.SetPath( ItemPath );

                // The copy is marked encrypted exactly when its bytes were copied under the
                // suffixed name, so later operations look for the same stored name.
                IChunkWriter ret = new IChunkWriter(this, Provider, targetPath, newEntry, encrypted);
                childCache[newName] = new WeakReference(ret);

                return ret;
            }
        }

        private void CopyDirectory(string sourcePath, string targetPath, bool recursive)
        {
        }

        /// <summary>
        /// Renames remotely, moves the provider's cache entry from the old path to the new one, and
        /// returns a new object for the target cached under newName. An empty source path is
        /// rejected first. Failures become a plain Exception; for folders its message includes the
        /// underlying error, for files only the path.
        /// </summary>
        public IDriveItem RenameItem(IDriveItem source, string newName)
        {
            string sourcePath = ((DriveItem)source).ItemPath;

            //throw if no source path specified
            if (sourcePath.Equals(""))
            {
                throw new Exception("Path to the source item not defined.");
            }

            string targetPath = Provider.CombinePath(ItemPath, newName);

            if (source.IsCollection)
            {
                Provider.Log.Write("Rename folder " + sourcePath + " to " + targetPath);

                DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
                newEntry.SetType(DriveEntryInfo.EntryKind.Directory);
                newEntry.SetName( newName );

                // set the path well (remove starting slash)
                string parentPath = ItemPath;
                // Entry paths are kept without a leading slash: "/" becomes "", "/docs" becomes
                // "docs", and "docs" is left as it is.
                if (parentPath == "/")
                {
                    parentPath = "";
                }
                else if (parentPath.StartsWith("/"))
                {
                    parentPath = parentPath.Substring(1);
                }
                // set the path well (remove starting slash) --- End

                newEntry.SetPath( parentPath );

                // The new object and its cache slot are set up before the remote rename runs.
                DriveFolder ret = new DriveFolder(this, Provider, targetPath, newEntry);
                childCache[newName] = new WeakReference(ret);

                // conform paths.
                if (!sourcePath.StartsWith("/"))
                {
                    // Both paths get a leading slash before the remote rename and the cache move,
                    // so both calls see the same form; for example, "docs/a" becomes "/docs/a".
                    sourcePath = "/" + sourcePath;
                }
                if (!targetPath.StartsWith("/"))
                {
                    targetPath = "/" + targetPath;
                }
                try
                {
                    S3Client s3 = Provider.AcquireClient();
                    try
                    {
                        s3.RenameDirectory(sourcePath, targetPath);
                    }
                    finally
                    {
                        Provider.ReleaseClient(s3);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("rename failed for: " + sourcePath +  ": " + ex.Message);
                }
                // move the cached entries
                Provider.MoveDirectoryInCache(sourcePath, targetPath);


                return ret;
            }
            else
            {
                Provider.Log.Write("Rename file" + sourcePath + " to " + targetPath);

                // encrypted files are stored under their name with the encryption extension
                if (((IChunkWriter)source).IsEncrypted && Provider.EncryptionEnabled)
                {
                    try
                    {
                        S3Client s3 = Provider.AcquireClient();
                        try
                        {
                            // Both the old and the new name carry the suffix, so the stored object
                            // keeps its encrypted form under the new name.
                            s3.RenameFile(sourcePath + ".fnenc", targetPath + ".fnenc");
                        }
                        finally
                        {
                            Provider.ReleaseClient(s3);
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception("Rename failed for: " + sourcePath);
                    }



                    // conform paths.
                    if (!sourcePath.StartsWith("/"))
                    {
                        // In the file branch the slash is added only after the remote rename. The
                        // remote call therefore gets the paths as built, and only the cache move
                        // uses the slash form.
                        sourcePath = "/" + sourcePath;
                    }
                    if (!targetPath.StartsWith("/"))
                    {
                        targetPath = "/" + targetPath;
                    }
                    Provider.MoveFileInCache(sourcePath + ".fnenc", targetPath + ".fnenc");
                }
                else
                {
                    try
                    {
                        S3Client s3 = Provider.AcquireClient();
                        try
                        {
                            s3.RenameFile(sourcePath, targetPath);
                        }
                        finally
                        {
                            Provider.ReleaseClient(s3);
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception("Rename failed for: " + sourcePath);
                    }



                    // conform paths.
                    if (!sourcePath.StartsWith("/"))
                    {
                        sourcePath = "/" + sourcePath;
                    }
                    if (!targetPath.StartsWith("/"))
                    {
                        targetPath = "/" + targetPath;
                    }
                    Provider.MoveFileInCache(sourcePath, targetPath);
                }

                DriveEntryInfo newEntry = new DriveEntryInfo(Provider.Host);
                newEntry.SetType(DriveEntryInfo.EntryKind.File);
                newEntry.SetName( newName );

                // set the path well (remove starting slash)
                string parentPath = ItemPath;
                if (parentPath == "/")
                {
                    parentPath = "";
                }
                else if (parentPath.StartsWith("/"))
                {
                    parentPath = parentPath.Substring(1);
                }
                // set the path well (remove starting slash) --- End

                newEntry.SetPath( parentPath );
                newEntry.SetSize(((IChunkWriter)source).Size);
                newEntry.SetDate(((IChunkWriter)source).ModificationDate);

                // The result keeps the source's IsEncrypted flag as it is, and its path is
                // targetPath after the leading slash was added above.
                IChunkWriter ret = new IChunkWriter(this, Provider, targetPath, newEntry, ((IChunkWriter)source).IsEncrypted);
                childCache[newName] = new WeakReference(ret);

                return ret;
            }
        }

        #region IDriveItem members
        /// <summary>
        /// These explicit IDriveItem members forward to the DriveItem base members of the same
        /// name.
        /// </summary>
        void IDriveItem.SetModificationDate(DateTime modificationDate)
        {
            SetModificationDate(modificationDate);
        }

        string IDriveItem.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        bool IDriveItem.IsCollection
        {
            get { return IsCollection; }
        }

        int IDriveItem.Hidden
        {
            get { return Hidden; }
        }
        #endregion
    }
}
