/// <summary>A folder of a store: the request handlers walk a path through GetChild, folder sync also
/// creates folders and files in it.</summary>
public interface IDriveCollection
{
    /// <summary>The child of that name, or null if there is none.</summary>
    IDriveItem GetChild(string name);
    IDriveCollection CreateCollection(string name);
    /// <summary>A new file of that name, entered in the listing cache (with encryption on, as name.fnenc), to be written.</summary>
    IDriveDocument CreateDocument(string name);
}
