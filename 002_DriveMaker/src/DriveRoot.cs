/// <summary>
/// What the local server serves for an SFTP profile: each read of Root builds a new folder for the
/// drive path "/" over a blank entry.
/// </summary>
public sealed class DriveRoot : StoreRoot
{
    private readonly DriveSettings settings;

    public DriveRoot(DriveSettings settings)
    {
        this.settings = settings;
    }

    public IDriveCollection Root
    {
        get { return new DriveFolder(null, settings, "/", new DriveMaker.DriveEntryInfo(settings.PathMapper)); }
    }
}
