/// <summary>
/// Maps a drive path ("/", "/a/b") to the server path below the folder that the profile's server
/// address carries after the host ("host/folder" makes "/folder" the drive's root; with no folder
/// the drive's root is the server's "/").
/// </summary>
public class PathMapper
{
    private readonly string rootFolder;

    public PathMapper(string rootFolder)
    {
        this.rootFolder = rootFolder.TrimEnd('/');
    }

    public string ToRemotePath(string path)
    {
        if (path == "/")
        {
            return rootFolder.Length > 0 ? rootFolder : "/";
        }
        return rootFolder + path;
    }
}
