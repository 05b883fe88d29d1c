/// <summary>A folder of a store: the request handlers walk a path through GetChild.</summary>
public interface IDriveCollection
{
    /// <summary>The child of that name, or null if there is none.</summary>
    IDriveItem GetChild(string name);
}
