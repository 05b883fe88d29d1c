using DriveMaker;
using Server.Remote.FileSystem;

namespace Host.Server.Storage.Remote
{
    /// <summary>
    /// Base of the S3 store's folder and file: ItemBase with the store's settings seen as
    /// the StorageProvider they are.
    /// </summary>
    public class DriveItem : ItemBase
    {
        protected DriveItem(DriveFolder parent, StorageProvider provider, string path, DriveEntryInfo entry)
            : base(parent, provider, path, entry)
        {
        }

        protected StorageProvider Provider
        {
            get { return (StorageProvider)FileSystem; }
        }
    }
}
