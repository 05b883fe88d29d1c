using System;

/// <summary>
/// An item of a store (a folder or a file), as the FTP, S3 and SFTP stores expose it. Declared in
/// the global namespace so that every store family sees it. ItemBase supplies ItemPath, FullPath,
/// ModificationDate and SetModificationDate; the stores implement the rest explicitly.
/// </summary>
public interface IDriveItem
{
    string Name { get; set; }
    bool IsCollection { get; }
    int Hidden { get; }
    void SetModificationDate(DateTime modificationDate);
    string ItemPath { get; }
    string FullPath { get; }
    DateTime ModificationDate { get; }
}
