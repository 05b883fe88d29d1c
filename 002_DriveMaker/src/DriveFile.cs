/*
 * Presents one remote file as a drive document and moves its bytes between caller buffers and a
 * backing stream. OpenRead and OpenWrite each take a session from Settings, open or create the
 * remote path, and hand both the session and the stream to an EncryptedStream. The remote path
 * gets ".fnenc" appended when the file is encrypted and encryption is enabled, and the session is
 * released here only if that setup throws. ReadChunk and WriteChunk apply Settings.Cipher to the
 * largest whole-16-byte prefix of each chunk and a keyed XOR to the leftover bytes, so both must
 * see the same chunk boundaries. Size-cache and delete bookkeeping goes through Settings under the
 * same suffixed name.
 */
using System;
using System.IO;
using System.Web;
using DriveMaker;
using System.Security.Cryptography;
using HashHelper = Vault.Server.Utilities.HashHelper;

public sealed class DriveFile : DriveNode, IDriveDocument, IDriveItem
{
    /// <summary>
    /// Fixed at construction; it selects the ".fnenc" cache key in UpdateSize and DeleteContent and
    /// turns on the cipher path in ReadChunk and WriteChunk.
    /// </summary>
    private readonly bool isEncrypted;

    /// <summary>
    /// Only whole multiples of this many bytes go through Settings.Cipher; the remainder of a chunk
    /// (count mod 16) is XOR-masked instead.
    /// </summary>
    private const int AesBlockSize = 16;

    public DriveFile(DriveFolder parent, DriveSettings settings, string path, DriveEntryInfo info, 
        bool encrypted) :
        base(parent, settings, path, info)
    {
        isEncrypted = encrypted;
    }

    public bool CanSeek()
    {
        return false;
    }

    public void StoreContent(Stream stream, long length,
        DateTime modified)
    {
    }

    public bool IsEncrypted
    {
        get { return isEncrypted; }
    }

    public long Size
    {
        get
        {
            return Info.Size;
        }
    }

    public string MimeType
    {
        get
        {
            return "application/octet-stream";
        }
    }

    public string ETag
    {
        // Concatenates path, modification date, hidden flag and size as text and hashes the
        // result, so the tag changes whenever any of those four values changes.
        get { return HashHelper.ComputeHash(FullPath + ModificationDate + Hidden + Size); }
    }

    /// <summary>
    /// Encrypted files are tracked in the Settings cache under their stored ".fnenc" name, the same
    /// key CreateDocument registers.
    /// </summary>
    public void UpdateSize(long size)
    {
        if (isEncrypted)
        {
            Settings.CacheUpdateSize(FullPath + ".fnenc", size);
        }
        else
        {
            Settings.CacheUpdateSize(FullPath, size);
        }
    }

    public void DeleteContent()
    {
        if (isEncrypted)
        {
            Settings.CacheAddFile(FullPath + ".fnenc");
        }
        else
        {
            Settings.CacheAddFile(FullPath);
        }
    }

    /// <summary>
    /// Fills buffer with up to count bytes from stream and returns how many usable bytes it now
    /// holds. Plain files pass through ReadAll unchanged, while encrypted ones are decrypted in
    /// place. Decryption relies on each call reading exactly the span that one WriteChunk call
    /// wrote. Returns 0 when count is zero or negative.
    /// </summary>
    public int ReadChunk(Stream stream, byte[] buffer, int count)
    {
        Int32 bytesActuallyRead = 0;
        if (count > 0)
        {
            if (IsEncrypted == false)
            {
                bytesActuallyRead = ReadAll(buffer, count, ref stream);
                return bytesActuallyRead;
            }
            Int32 bytesActuallyReadRaw = ReadAll(buffer, count, ref stream);
            // Example: a raw read of 48 bytes is an exact multiple of 16, so the whole span is
            // decrypted in one call.
            if (bytesActuallyReadRaw % AesBlockSize == 0)
            {
                // jak kdyz nemam zbytek pri deleni bytesActuallyRead / AesRoundSize
                Byte[] noBuffer = new Byte[bytesActuallyReadRaw];
                Array.Copy(buffer, noBuffer, bytesActuallyReadRaw);
                Byte[] decbuffer = Settings.Cipher.Decrypt(noBuffer);
                // The decrypted output must fit in the caller's buffer; otherwise the read throws
                // instead of writing past count.
                if (count < decbuffer.Length)
                {
                    throw new Exception("buffer too small!!!");
                }
                Array.Copy(decbuffer, buffer, decbuffer.Length);
                bytesActuallyRead = decbuffer.Length;
            }
            else
            {
                // Example: a raw read of 40 bytes decrypts the first 16 * (40 / 16) = 32 bytes
                // here and leaves 40 % 16 = 8 bytes for the XOR step.
                Byte[] noBuffer = new Byte[AesBlockSize * (bytesActuallyReadRaw / AesBlockSize)];
                Array.Copy(buffer, noBuffer, noBuffer.Length);
                Byte[] decbuffer = Settings.Cipher.Decrypt(noBuffer);
                if (count < decbuffer.Length)
                {
                    throw new Exception("buffer too small!!!");
                }
                Array.Copy(decbuffer, buffer, decbuffer.Length);
                bytesActuallyRead = decbuffer.Length;
                
                // The generator is seeded from the first four bytes of Settings.Key and restarts
                // with that seed on every call, so it yields the same mask bytes WriteChunk used,
                // and XOR with the same bytes restores the original. Key must hold at least four
                // bytes or BitConverter throws.
                Random rand = new Random(BitConverter.ToInt32(Settings.Key, 0));// v bytech
                Int32 remaining = bytesActuallyReadRaw % AesBlockSize;
                for (Int32 i = 0; i < remaining; ++i)
                {
                    // Unmasks the tail in place, starting right after the decrypted bytes. In the
                    // 40-byte example, a 32-byte decryption result makes this touch indexes 32 to
                    // 39, which are the raw tail bytes.
                    buffer[bytesActuallyRead] ^= (Byte)(rand.Next() & 0xFF);
                    ++bytesActuallyRead;
                }
            }
        }
        return bytesActuallyRead;
    }

    /// <summary>
    /// Writes count bytes from buffer to stream: unchanged for plain files, otherwise as the cipher
    /// output of the whole-block prefix followed by the XOR-masked tail. Nothing is written when
    /// count is zero or negative.
    /// </summary>
    public void WriteChunk(Stream stream, byte[] buffer,
                           int count)
    {
        if (count > 0)
        {
            if (IsEncrypted == false)
            {
                stream.Write(buffer, 0, count);
                return;
            }
            // encrypt it
            if (count % AesBlockSize == 0)
            {
                // jak kdyz nemam zbytek pri deleni bytesActuallyRead / AesRoundSize
                Byte[] noBuffer = new Byte[count];
                Array.Copy(buffer, noBuffer, count);
                Byte[] crpbuffer = Settings.Cipher.Encrypt(noBuffer);
                stream.Write(crpbuffer, 0, crpbuffer.Length);
            }
            else
            {
                // For count 40 this encrypts bytes 0 to 31 and leaves 8 tail bytes.
                Byte[] noBuffer = new Byte[AesBlockSize * (count / AesBlockSize)];
                Array.Copy(buffer, noBuffer, noBuffer.Length);
                Byte[] crpbuffer = Settings.Cipher.Encrypt(noBuffer);
                stream.Write(crpbuffer, 0, crpbuffer.Length);
                Byte[] xorblock = new Byte[(count) % AesBlockSize];
                // Uses the same seed as ReadChunk, so the mask can be removed there.
                Random rand = new Random(BitConverter.ToInt32(Settings.Key, 0));// v bytech
                Int32 remaining = (count) % AesBlockSize;
                for (Int32 i = 0; i < remaining; ++i)
                {
                    Byte random = (Byte)(rand.Next() & 0xFF);
                    // Tail bytes start at noBuffer.Length, right after the encrypted prefix in the
                    // source buffer. The masked tail is written without padding and keeps its
                    // original length.
                    xorblock[i] = (Byte)(random ^ buffer[noBuffer.Length + i]);
                }
                stream.Write(xorblock, 0, remaining);
                
            }
        }
    }

    /// <summary>
    /// Calls Read repeatedly until bytesToRead bytes are in buffer or the stream reports its end,
    /// because a single Read may return fewer bytes than asked. The result is smaller than
    /// bytesToRead only at end of stream. A request for zero bytes returns 0 without touching the
    /// stream.
    /// </summary>
    static public Int32 ReadAll(Byte[] buffer, Int32 bytesToRead, ref Stream reader)
    {
        if (buffer == null)
        {
            throw new Exception("ReadAll buffer null!");
        }
        // A negative bytesToRead always passes this check and is rejected further down.
        if (buffer.Length < bytesToRead)
        {
            throw new Exception("ReadAll buffer too small: " + buffer.Length + " instead of " + bytesToRead);
        }
        Int32 bytesRead = 0;
        Int32 bytesActuallyRead = 0;
        if (bytesToRead > 0)
        {
            do
            {
                // Each pass asks only for the bytes still missing and places them after the bytes
                // already read.
                bytesRead = reader.Read(buffer, bytesActuallyRead, bytesToRead - bytesActuallyRead);
                if (bytesRead <= 0)
                {
                    break;// konec streamu
                }
                bytesActuallyRead += bytesRead;
            } while (bytesActuallyRead != bytesToRead);
        }
        else if (bytesToRead < 0)
        {
            throw new Exception("ReadAll invalid bytesToRead = " + bytesToRead);
        }
        return bytesActuallyRead;
    }

    public Stream OpenRead()
    {
        Stream str = null;
        Settings.Log.Write("Reading " + FullPath);
        // Both branches wrap the backing stream in EncryptedStream with the same arguments; they
        // differ only in whether ".fnenc" is appended to the remote path.
        if (IsEncrypted && Settings.EncryptionEnabled)
        {
            var conn = Settings.AcquireSession();
            try
            {
                Stream backing = conn.OpenRead(Settings.PathMapper.ToRemotePath(FullPath) + ".fnenc");
                str = new EncryptedStream(Settings, conn, backing, null, false, DateTime.MinValue);
            }
            catch (Exception)
            {
                // On success the session travels with the returned stream; it is handed back here
                // only when opening fails, and the error is then rethrown.
                Settings.ReleaseSession(conn);
                str = null;
                throw;
            }
        }
        else
        {
            var conn = Settings.AcquireSession();
            try
            {
                Stream backing = conn.OpenRead(Settings.PathMapper.ToRemotePath(FullPath));
                str = new EncryptedStream(Settings, conn, backing, null, false, DateTime.MinValue);
            }
            catch (Exception)
            {
                Settings.ReleaseSession(conn);
                str = null;
                throw;
            }
        }
        return str;
    }

    public Stream OpenWrite(bool overwrite)
    {
        Settings.Log.Write("Writing " + FullPath);
        Stream str = null;
        if (IsEncrypted && Settings.EncryptionEnabled)
        {
            var conn = Settings.AcquireSession();
            try
            {
                string remotePath = Settings.PathMapper.ToRemotePath(FullPath) + ".fnenc";
                var backing = conn.Create(remotePath);
                // Unlike OpenRead, the write stream receives the remote path, true, and the
                // modification date converted to UTC.
                str = new EncryptedStream(Settings, conn, backing, remotePath, true,
                        ModificationDate.ToUniversalTime());
            }
            catch (Exception)
            {
                // A setup failure gives the session back before rethrowing, as in OpenRead.
                Settings.ReleaseSession(conn);
                throw;
            }
        }
        else
        {
            var conn = Settings.AcquireSession();
            try
            {
                string remotePath = Settings.PathMapper.ToRemotePath(FullPath);
                var backing = conn.Create(remotePath);
                str = new EncryptedStream(Settings, conn, backing, remotePath,
                        true, ModificationDate.ToUniversalTime());
            }
            catch (Exception)
            {
                Settings.ReleaseSession(conn);
                str = null;
                throw;
            }
        }
        return str;
    }



    /// <summary>
    /// These explicit IDriveItem members forward to the DriveNode base, so both views of the object
    /// report the same values.
    /// </summary>
    string IDriveItem.Name
    {
        get { return base.Name; }
        set { base.Name = value; }
    }

    bool IDriveItem.IsCollection
    {
        get { return base.IsCollection; }
    }

    int IDriveItem.Hidden
    {
        get { return base.Hidden; }
    }
}
