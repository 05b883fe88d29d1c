/*
 * Presents one remote folder as a hierarchy item. Its children are built from
 * RemoteFileSystem.GetListing, and create, delete, copy and move call the FTP session, then patch
 * the listing cache so later listings agree. Child objects are kept as weak references keyed by
 * name, so repeated listings hand back the same objects while a caller still holds them. When
 * encryption is on, a file is stored remotely under its name plus ".fnenc" but shown without it,
 * and file operations add the suffix back for the remote call and for the cache update.
 */
namespace Server.Remote.FileSystem
{
    using System;
    using System.Collections.Generic;
    using ErrorLogging;
    using Server.Remote.Store;
    using Server.Exceptions;


    public sealed class DirectoryItem : ItemBase, IFolder, IHierarchyItem
    {
        /// <summary>
        /// Keys are names as they arrive, from listing names or from the names given to Create,
        /// Copy and Move, so one child can sit under keys that differ in case or suffix; entries
        /// here are overwritten but never removed.
        /// </summary>
        private readonly Dictionary<string, WeakReference> children;

        public DirectoryItem(DirectoryItem parent, RemoteFileSystem fileSystem, string path, RemoteEntry entry) : base(parent, fileSystem, path, entry)
        {
            this.children = new Dictionary<string, WeakReference>();
        }
        
        /// <summary>
        /// Folders come first, then files, each group in listing order.
        /// </summary>
        public IEnumerable<IHierarchyItem> Items
        {
            get
            {
                HashSet<WeakReference> collection = new HashSet<WeakReference>(this.children.Values);
                List<IHierarchyItem> list = new List<IHierarchyItem>();
                this.FileSystem.Log.Write("Get directory " + this.FullPath);
                CachedListing listing = this.FileSystem.GetListing(this.FullPath);
                foreach (RemoteEntry current in listing)
                {
                    DirectoryItem directory;
                    WeakReference reference;
                    if (current.Kind == RemoteEntry.EntryKind.Directory)
                    {
                        string key = this.FileSystem.GetFileName(current.Filename);
                        directory = null;
                        // A live earlier object is reused; when its weak reference is dead, a new
                        // item takes its place under the same key.
                        if (this.children.TryGetValue(key, out reference))
                        {
                            directory = reference.Target as DirectoryItem;
                            if (directory == null)
                            {
                                collection.Remove(reference);
                            }
                        }
                        if (directory == null)
                        {
                            directory = new DirectoryItem(this, this.FileSystem, current.FullName, current);
                            this.children[key] = new WeakReference(directory);
                        }
                        list.Add(directory);
                    }
                }
                foreach (RemoteEntry entry in listing)
                {
                    WeakReference reference;
                    if (entry.Kind == RemoteEntry.EntryKind.File)
                    {
                        // The key is taken from FullName before the suffix is stripped, so an
                        // encrypted file is keyed with ".fnenc", unlike the key CreateDocument
                        // uses.
                        string
                            fileName = this.FileSystem.GetFileName(entry.FullName);
                        FileItem file = null;
                        if (this.children.TryGetValue(fileName, out reference))
                        {
                            file = reference.Target as FileItem;
                            if (file == null)
                            {
                                collection.Remove(reference);
                            }
                        }
                        if (file == null)
                        {
                            // The entry belongs to the listing GetListing returned, which with
                            // caching on is a copy, so stripping its suffix leaves the cache
                            // unchanged.
                            bool encrypted = this.FileSystem.EncryptFiles && this.FileSystem.IsEncryptedName(entry.FullName);
                            if (encrypted)
                            {
                                entry.StripEncryptedExtension();
                            }
                            file = new FileItem(this, this.FileSystem, entry.FullName, entry, encrypted);
                            this.children[fileName] = new WeakReference(file);
                        }
                        list.Add(file);
                    }
                }
                // The array is a snapshot; later listings build a new one.
                return list.ToArray();
            }
        }

        /// <summary>
        /// Looks the name up in a fresh listing: the first entry that matches wins, and null comes
        /// back when none does. Folder items made here are not stored in children.
        /// </summary>
        public IHierarchyItem GetChild(string name)
        {
            string path = this.FileSystem.CombinePath(this.FullPath, name);
            this.FileSystem.Log.Write("Get " + this.FullPath);
            CachedListing listing = this.FileSystem.GetListing(this.FullPath);
            foreach (RemoteEntry current in listing)
            {
                bool encrypted;
                // An entry matches when its name equals name ignoring case, or, with encryption
                // on, when it is a File named name + ".fnenc"; "a.txt" thus finds "A.TXT.fnenc".
                if ((string.Compare(current.Filename, name, true) != 0) && (!this.FileSystem.EncryptFiles || ((current.Kind != RemoteEntry.EntryKind.File) || (string.Compare(current.Filename, name + ".fnenc", true) != 0))))
                {
                    continue;
                }
                if (current.Kind == RemoteEntry.EntryKind.Directory)
                {
                    return new DirectoryItem(this, this.FileSystem, path, current);
                }
                encrypted = this.FileSystem.EncryptFiles && this.FileSystem.IsEncryptedName(current.Filename);
                if (encrypted)
                {
                    if (current.Filename.EndsWith(".fnenc", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        current.StripEncryptedExtension();
                    }
                    // This applies when the caller asked for the stored name itself: "x.fnenc"
                    // matches directly, and the path "/d/x.fnenc" is cut to "/d/x".
                    if (path.EndsWith(".fnenc", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        path = path.Substring(0, path.LastIndexOf('.'));
                    }
                }
                return new FileItem(this, this.FileSystem, path, current, encrypted);
            }
            return null;
        }

        /// <summary>
        /// The folder is made remotely first, and a false result throws before the cache is
        /// touched; the new item is not added to children.
        /// </summary>
        public IFolder CreateDirectory(string name)
        {
            string path = this.FileSystem.CombinePath(this.FullPath, name);
            this.FileSystem.Log.Write("Create " + path);
            if (!this.FileSystem.Session.CreateDirectory(path))
            {
                throw new FileSystemException("Failed creating " + path, null);
            }
            RemoteEntry entry = new RemoteEntry(this.FileSystem.Session);
            entry.SetName(name);
            entry.SetType(RemoteEntry.EntryKind.Directory);
            entry.SetParentPath(this.FullPath);
            this.FileSystem.AddDirectoryToCache(path);
            return new DirectoryItem(this, this.FileSystem, path, entry);
        }

        /// <summary>
        /// Any item that is not an ItemBase fails the cast. The remote delete must succeed before
        /// the cache is updated, and the children dictionary is left as it was.
        /// </summary>
        public void Delete(IHierarchyItem item)
        {
            ItemBase target = (ItemBase)item;
            string path = target.FullPath;
            if ((item as FileItem) != null)
            {
                this.FileSystem.Log.Write("Delete file " + path);
                // An encrypted file is deleted under its stored name, with the suffix added to
                // both the remote call and the cache key.
                if (((FileItem)item).IsEncrypted && this.FileSystem.EncryptFiles)
                {
                    if (!this.FileSystem.Session.DeleteFile(path + ".fnenc", false))
                    {
                        throw new FileSystemException("Failed deleting file: " + path, null);
                    }
                    this.FileSystem.RemoveFileFromCache(path + ".fnenc");
                }
                else
                {
                    if (!this.FileSystem.Session.DeleteFile(path, false))
                    {
                        throw new FileSystemException("Failed deleting file: " + path, null);
                    }
                    this.FileSystem.RemoveFileFromCache(path);
                }
            }
            else
            {
                this.FileSystem.Log.Write("Delete folder " + path);
                if (!this.FileSystem.Session.DeleteDirectory(path))
                {
                    throw new FileSystemException("Failed deleting folder: " + path, null);
                }
                this.FileSystem.RemoveDirectoryFromCache(path);
            }
        }

        /// <summary>
        /// Makes no remote call: it builds the item, registers it in children and records a
        /// zero-size cache entry under the stored name. The encrypted flag follows EncryptFiles as
        /// it is at this moment.
        /// </summary>
        public IDocument CreateDocument(string name)
        {
            string path = this.FileSystem.CombinePath(this.FullPath, name);
            this.FileSystem.Log.Write("Create file " + path);
            RemoteEntry entry = new RemoteEntry(this.FileSystem.Session);
            entry.SetName(name);
            entry.SetType(RemoteEntry.EntryKind.File);
            entry.SetParentPath(this.FullPath);
            FileItem document = new FileItem(this, this.FileSystem, path, entry, this.FileSystem.EncryptFiles);
            this.children[name] = new WeakReference(document);
            if (this.FileSystem.EncryptFiles)
            {
                this.FileSystem.AddFileToCache(path + ".fnenc");
            }
            else
            {
                this.FileSystem.AddFileToCache(path);
            }
            return document;
        }

        public IHierarchyItem CopyItem(IHierarchyItem source, string targetName, bool overwrite)
        {
            string path = this.FileSystem.CombinePath(this.FullPath, targetName);
            RemoteEntry entry;
            DirectoryItem folder;
            // For a folder, CopyDirectory creates the target folder, and an item is built for it.
            if (source.IsCollection)
            {
                this.FileSystem.Log.Write("Copy folder " + source.FullPath + " to " + path);
                this.CopyDirectory(source.FullPath, path, true);
                entry = new RemoteEntry(this.FileSystem.Session);
                entry.SetType(RemoteEntry.EntryKind.Directory);
                entry.SetName(targetName);
                entry.SetParentPath(this.FullPath);
                folder = new DirectoryItem(this, this.FileSystem, path, entry);
                this.children[targetName] = new WeakReference(folder);
                return folder;
            }
            this.FileSystem.Log.Write("Upload " + source.FullPath);
            bool aborted = false;
            // A file stored encrypted is copied as stored, under its .fnenc name.
            bool encrypted = ((FileItem)source).IsEncrypted && this.FileSystem.EncryptFiles;
            string suffix = encrypted ? ".fnenc" : "";
            // A transfer reported as aborted counts as success; only a failure that was not
            // aborted throws.
            if (!this.FileSystem.Session.Upload(source.FullPath + suffix, this.FileSystem.GetFileName(source.FullPath + suffix), path + suffix, false, out aborted) && !aborted)
            {
                throw new FileSystemException("Upload failed for: " + path, null);
            }
            entry = new RemoteEntry(this.FileSystem.Session);
            entry.SetType(RemoteEntry.EntryKind.File);
            entry.SetName(targetName);
            // The new entry takes its size and date from the source item, not from the remote
            // copy.
            entry.SetSize(((FileItem)source).Size);
            entry.SetDate(((FileItem)source).ModificationDate);
            entry.SetParentPath(this.FullPath);
            FileItem file = new FileItem(this, this.FileSystem, path, entry, encrypted);
            this.children[targetName] = new WeakReference(file);
            return file;
        }

        /// <summary>
        /// Any exception from CreateDirectory is swallowed and leaves created false, so every
        /// failure ends up as the same FileSystemException.
        /// </summary>
        private void CopyDirectory(string sourcePath, string targetPath, bool recursive)
        {
            bool created = false;
            try
            {
                created = this.FileSystem.Session.CreateDirectory(targetPath);
            }
            catch
            {
            }
            if (!created)
            {
                throw new FileSystemException("Failed creating " + targetPath, null);
            }
        }

        public IHierarchyItem MoveItem(IHierarchyItem source, string targetName)
        {
            string sourcePath = "";
            ItemBase item = (ItemBase)source;
            sourcePath = item.FullPath;
            // An empty source path throws before any remote call.
            if (sourcePath.Equals(""))
            {
                throw new Exception("Path to the source item not defined.");
            }
            string path = this.FileSystem.CombinePath(this.FullPath, targetName);
            RemoteEntry entry;
            DirectoryItem folder;
            if (source.IsCollection)
            {
                this.FileSystem.Log.Write("Rename folder " + sourcePath + " to " + path);
                if (!this.FileSystem.Session.Rename(sourcePath, path, false))
                {
                    throw new Exception("rename failed for" + sourcePath);
                }
                entry = new RemoteEntry(this.FileSystem.Session);
                entry.SetType(RemoteEntry.EntryKind.Directory);
                entry.SetName(targetName);
                entry.SetParentPath(this.FullPath);
                folder = new DirectoryItem(this, this.FileSystem, path, entry);
                this.children[targetName] = new WeakReference(folder);
                // The cache is moved only after the remote rename has succeeded.
                this.FileSystem.MoveCacheEntry(sourcePath, path);
                return folder;
            }
            this.FileSystem.Log.Write("Rename file" + sourcePath + " to " + path);
            // An encrypted file is renamed under its stored name, suffix on both ends, and the
            // cache is updated the same way.
            if (((FileItem)source).IsEncrypted && this.FileSystem.EncryptFiles)
            {
                if (!this.FileSystem.Session.Rename(sourcePath + ".fnenc", path + ".fnenc", false))
                {
                    throw new Exception("Rename failed for" + sourcePath);
                }
                this.FileSystem.RenameFileInCache(sourcePath + ".fnenc", path + ".fnenc");
            }
            else
            {
                if (!this.FileSystem.Session.Rename(sourcePath, path, false))
                {
                    throw new Exception("Rename failed for" + sourcePath);
                }
                this.FileSystem.RenameFileInCache(sourcePath, path);
            }
            entry = new RemoteEntry(this.FileSystem.Session);
            entry.SetType(RemoteEntry.EntryKind.File);
            entry.SetName(targetName);
            entry.SetParentPath(this.FullPath);
            entry.SetSize(((FileItem)source).Size);
            entry.SetDate(((FileItem)source).ModificationDate);
            // The new item keeps the source's IsEncrypted flag as it is, without the EncryptFiles
            // check that CopyItem applies.
            FileItem file = new FileItem(this, this.FileSystem, path, entry, ((FileItem)source).IsEncrypted);
            this.children[targetName] = new WeakReference(file);
            return file;
        }

        /// <summary>
        /// The explicit IHierarchyItem members forward to the ItemBase members of the same name.
        /// </summary>
        string IHierarchyItem.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        bool IHierarchyItem.IsCollection
        {
            get
            {
                return this.IsCollection;
            }
        }

        int IHierarchyItem.Hidden
        {
            get
            {
                return this.Hidden;
            }
        }

    }
}
