namespace Server.Remote.FileSystem
{
    using System;
    using RemoteEntry = DriveMaker.DriveEntryInfo;

    /// <summary>
    /// The base of every store item (Vault's StoreEntry, Host's DriveItem, the root DriveNode): the
    /// item's path, its listing entry and the store settings it was made with. The parent is any
    /// folder item (RemoteFolder, Host's or the root DriveFolder) or null for a root. Families add
    /// their own name for the settings (Provider) or the entry (Info) in their derived class.
    /// </summary>
    public class ItemBase : HierarchyItemBase
    {
        private readonly ItemBase parent;
        protected RemoteFileSystem FileSystem;
        public string ItemPath { get; protected set; }
        protected RemoteEntry Entry;
        protected RemoteFileSystem Settings { get { return FileSystem; } }
        protected ItemBase(ItemBase parent, RemoteFileSystem fileSystem, string path, RemoteEntry entry) : base(parent, path)
        {
            this.parent = parent;
            this.FileSystem = fileSystem;
            this.Entry = entry;
            this.ItemPath = path;
        }

        public override string FullPath
        {
            get
            {
                return this.ItemPath;
            }
        }

        public string Name
        {
            get
            {
                return this.FileSystem.GetFileName(this.ItemPath);
            }
            set
            {
                // Renaming through this property is refused; renames go through MoveItem on the
                // parent folder.
                throw new InvalidOperationException("Unable to rename item");
            }
        }
        public bool IsCollection
        {
            get
            {
                return (this.Entry.Kind == RemoteEntry.EntryKind.Directory);
            }
        }
        public override DateTime CreationDate
        {
            get
            {
                // Creation and modification date both come from the single store timestamp.
                return this.Entry.FileDateTime;
            }
        }

        public override DateTime ModificationDate
        {
            get
            {
                return this.Entry.FileDateTime;
            }
        }
        public int Hidden
        {
            get
            {
                return 0;
            }
        }

        public void SetModificationDate(DateTime date)
        {
            this.Entry.SetDate(date);
        }
    }
}
