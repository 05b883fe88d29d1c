using System.IO;

/// <summary>A file of a store, as the GET handler reads it and folder sync writes it.</summary>
public interface IDriveDocument
{
    long Size { get; }
    string MimeType { get; }
    Stream OpenRead();
    /// <summary>Reads up to count bytes of stream into buffer (decrypted where the file is stored encrypted).</summary>
    int ReadChunk(Stream stream, byte[] buffer, int count);
    /// <summary>Writes count bytes of buffer to stream (encrypted where the file is stored encrypted).</summary>
    void WriteChunk(Stream stream, byte[] buffer, int count);
    /// <summary>Sets the file's size in the listing cache.</summary>
    void UpdateSize(long size);
}
