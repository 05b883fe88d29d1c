/*
 * Represents one file on the remote drive and performs its byte-level I/O. OpenRead and OpenWrite
 * pick the stored name, adding the ".fnenc" suffix when the file is flagged encrypted and
 * encryption is enabled in the settings. ReadChunk and WriteChunk transform each chunk on the way
 * through: whole 16-byte blocks go through the settings' Cipher, and a shorter tail is XORed with
 * a sequence from a Random seeded identically on both sides. ReadAll fills a buffer from a stream
 * until it is full or the stream ends.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Vault.Server.Adapters;
using Vault.Server.Utilities;
using StoreEntry = Server.Remote.FileSystem.ItemBase;
using StoreSettings = Server.Remote.FileSystem.RemoteFileSystem;

namespace Vault.Server.Stores
{
    public sealed class RemoteFile : StoreEntry, IDriveDocument, IDriveItem
    {
        /// <summary>
        /// Chunks are split into a multiple of this many bytes for Cipher plus a tail of fewer than
        /// 16 bytes.
        /// </summary>
        private const int BlockSize        = 16;

        private bool isEncrypted;

        /// <summary>
        /// The encrypted flag records whether the stored object carries the .fnenc suffix; the base
        /// receives settings.Clone() rather than the parent's settings object.
        /// </summary>
        public RemoteFile(RemoteFolder parent, StoreSettings settings, string path, DriveMaker.DriveEntryInfo entry, bool encrypted)
            : base(parent, settings.Clone(), path, entry)
        {
            isEncrypted = encrypted;
        }

        public bool IsLocked() { return false; }

        public void SetContent(Stream stream, long length, DateTime lastModified)
        {
        }

        /// <summary>Gets if this item is encrypted.</summary>
        public bool IsEncrypted { get { return isEncrypted; } }

        /// <summary>Gets the size of the file in bytes.</summary>
        public long Size { get { return Entry.Size; } }

        /// <summary>Gets the MIME type of this item.</summary>
        public string MimeType { get { return "application/octet-stream"; } }

        /// <summary>Gets the file's etag, a hash of its path, modification date, hidden flag and size.</summary>
        public string ETag
        {
            // Changes whenever the path, modification date, hidden value or size changes, since
            // all four are concatenated as text before hashing.
            get { return HashHelper.GetHash(ItemPath + ModificationDate + Hidden + Size); }
        }

        public void UpdateSize(long newSize)
        {
            // Encrypted files are tracked in the settings under their suffixed stored name, so the
            // size update must use that name.
            if (isEncrypted) 
                Settings.UpdateFileSize(ItemPath+".fnenc",newSize);
            else
                Settings.UpdateFileSize(ItemPath,newSize);
        }

        public void DeleteContent()
        {
            if (isEncrypted) Settings.AddFile(ItemPath+".fnenc");
            else Settings.AddFile(ItemPath);
        }
        
        public int ReadChunk(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            if (count > 0)
            {
                if (IsEncrypted)
                {
                    // ReadAll can return fewer than count bytes at the end of the stream, so the
                    // block split below uses b, not count.
                    int b = ReadAll(buffer, count, stream);
                    // Example: b = 32 decrypts both blocks here; b = 37 goes to the else branch,
                    // decrypting the first 32 bytes and unmasking the 5-byte tail.
                    if (b % BlockSize == 0)
                    {
                        byte[] temp = new byte[b];
                        Array.Copy(buffer, temp, b);
                        Byte[] output = Settings.Cipher.Decrypt(temp);
                        // Decrypted output must fit in the caller's buffer, whose usable length
                        // here is count.
                        if (count < output.Length) throw new Exception("buffer too small!!!");
                        Array.Copy(output, buffer, output.Length);
                        read = output.Length;
                    }
                    else
                    {
                        byte[] temp = new byte[BlockSize * (b / BlockSize)];
                        Array.Copy(buffer, temp, temp.Length);
                        byte[] output = Settings.Cipher.Decrypt(temp);
                        if (count < output.Length) throw new Exception("buffer too small!!!");
                        Array.Copy(output, buffer, output.Length);
                        read = output.Length;

                        // A fresh Random with the same seed as in WriteChunk yields the same
                        // sequence, so XOR with it undoes the tail mask; the seed is the first
                        // four bytes of KeyBytes read as an Int32.
                        Random r = new Random(BitConverter.ToInt32(Settings.KeyBytes, 0));
                        int remaining = b % BlockSize;
                        for (int i = 0; i < remaining; i++)
                        {
                            buffer[read] ^= (byte)(r.Next() & 0xFF);
                            read++;
                        }
                    }
                }
                else
                {
                    read = ReadAll(buffer, count, stream);
                }
            }
            return read;
        }
        
        public void WriteChunk(Stream stream, byte[] buffer, int count)
        {
            if (count > 0)
            {
                if (IsEncrypted)
                {
                    // Example: count = 37 writes the Cipher output for the first 32 bytes, then
                    // the 5 remaining bytes XORed with the seeded sequence.
                    if (count % BlockSize == 0)
                    {
                        byte[] temp = new byte[count];
                        Array.Copy(buffer, temp, count);
                        Byte[] output = Settings.Cipher.Encrypt(temp);
                        stream.Write(output, 0, output.Length);
                    }
                    else
                    {
                        byte[] temp = new byte[BlockSize * (count / BlockSize)];
                        Array.Copy(buffer, temp, temp.Length);
                        Byte[] output = Settings.Cipher.Encrypt(temp);
                        stream.Write(output, 0, output.Length);
                        byte[] remaining = new byte[count % BlockSize];
                        Random r = new Random(BitConverter.ToInt32(Settings.KeyBytes, 0));
                        int rcount = count % BlockSize;
                        for (int i = 0; i < rcount; i++)
                        {
                            Byte encValue = (byte)(r.Next() & 0xFF);
                            remaining[i] = (byte)(encValue ^ buffer[temp.Length + i]);
                        }
                        stream.Write(remaining, 0, rcount);
                    }
                }
                else
                {
                    stream.Write(buffer, 0, count);
                }
            }
        }

        /// <summary>
        /// Returns fewer than bytesToRead only when Read returns 0 or less before the buffer fills.
        /// A bytesToRead of 0 returns 0 without touching the stream, while a null or too-short
        /// buffer or a negative count throws.
        /// </summary>
        public static int ReadAll(byte[] buffer, int bytesToRead, Stream reader)
        {
            int read = 0;
            if (buffer != null)
            {
                if (buffer.Length >= bytesToRead)
                {
                    if (bytesToRead > 0)
                    {
                        do
                        {
                            int chunk = 0;
                            try
                            {
                                chunk = reader.Read(buffer,read,bytesToRead-read);
                            }
                            catch
                            {
                                throw;
                            }
                            if (chunk <= 0)
                                break;
                            read +=chunk;
                            
                        } while (read != bytesToRead);
                    }
                    
                    else if (bytesToRead < 0)
                        throw new Exception("ReadAll invalid bytesToRead = " + bytesToRead.ToString());
                }
                else
                    throw new Exception("ReadAll buffer too small: " + buffer.Length.ToString() + " instead of " + bytesToRead.ToString());
            }
            else
                throw new Exception("ReadAll buffer null!");
            return read;
        }

        /// <summary>Returns the read stream for this file.</summary>
        public Stream OpenRead()
        {
            Settings.Logger.Log("Reading "+ItemPath);
            System.IO.Stream stream = null;
            // The suffixed name is used only when the file is flagged encrypted and encryption is
            // currently enabled; otherwise the plain path is opened.
            if (IsEncrypted && Settings.EncryptionEnabled)
                stream = Settings.Connection.OpenRead(ItemPath+".fnenc");
            else
                stream = Settings.Connection.OpenRead(ItemPath);
            return stream;
        }

        public System.IO.Stream OpenWrite(bool overwrite)
        {
            Settings.Logger.Log("Writing "+ItemPath);
            System.IO.Stream stream = null;
            if (IsEncrypted && Settings.EncryptionEnabled) 
                stream = Settings.Connection.OpenWrite(ItemPath+".fnenc");
            else
                stream = Settings.Connection.OpenWrite(ItemPath);
            return stream;
        }

        /// <summary>
        /// Explicit IDriveItem members forward to the inherited StoreEntry members.
        /// </summary>
        void IDriveItem.SetModificationDate(DateTime modificationDate) { SetModificationDate(modificationDate); }
        string IDriveItem.Name { get { return Name; } set { Name = value; } }
        bool IDriveItem.IsCollection { get { return IsCollection; } }
        int IDriveItem.Hidden { get { return Hidden; } }
    }
}
