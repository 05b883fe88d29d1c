using System.IO;

/// <summary>A file of a store, as the GET handler reads it.</summary>
public interface IDriveDocument
{
    long Size { get; }
    Stream OpenRead();
    /// <summary>Reads up to count bytes of stream into buffer (decrypted where the file is stored encrypted).</summary>
    int ReadChunk(Stream stream, byte[] buffer, int count);
}
