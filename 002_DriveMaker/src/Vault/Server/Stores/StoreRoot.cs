/// <summary>What the local server serves: a store whose Root is the folder for path "/".</summary>
public interface StoreRoot
{
    IDriveCollection Root { get; }
}
