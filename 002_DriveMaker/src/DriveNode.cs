using DriveMaker;
using Server.Remote.FileSystem;

/// <summary>
/// The item base of the SFTP store (DriveFolder, DriveFile): ItemBase with its settings and entry
/// under the names the store uses.
/// </summary>
public class DriveNode : ItemBase
{
    protected DriveNode(DriveFolder parent, DriveSettings settings, string path, DriveEntryInfo info)
        : base(parent, settings, path, info)
    {
    }

    protected new DriveSettings Settings { get { return (DriveSettings)FileSystem; } }
    protected DriveEntryInfo Info { get { return Entry; } }
}
