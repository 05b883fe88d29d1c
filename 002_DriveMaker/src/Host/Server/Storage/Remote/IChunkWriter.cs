/*
 * Represents one remote file and moves its bytes. OpenRead and WriteContent reach the stored
 * object through an S3Client acquired from the provider, while ReadChunk and WriteChunk transform
 * one chunk at a time between a stream and a buffer. When the file is encrypted, its stored name
 * carries a ".fnenc" suffix and chunk data is encrypted in whole 16-byte blocks with
 * Provider.Cipher. Any shorter tail is XORed with bytes from a Random seeded from
 * Provider.PaddingSeed. ReadAll underlies the read path by filling the buffer across short reads.
 */
using System;
using System.IO;

using Host.Server.Utilities;

using DriveMaker;

namespace Host.Server.Storage.Remote
{
    public sealed class IChunkWriter : DriveItem, IDriveDocument, IDriveItem
    {
        // cipher block size in bytes
        const int BlockSize = 16;
        // whether the file is stored encrypted
        private bool encrypted;

        public IChunkWriter(DriveFolder parent, StorageProvider settings, string path, DriveEntryInfo entry, bool isEncrypted)
            : base(parent, settings, path, entry)
        {
            // The flag is fixed here for the object's lifetime; it decides both the stored name
            // and whether chunks are transformed.
            this.encrypted = isEncrypted;
        }

        public bool IsEncrypted
        {
            get { return encrypted; }
        }

        public long Size
        {
            get
            {
                return Entry.Size;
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
            get
            {
                // The tag is a hash of the path, date, hidden flag and size joined as text, so it
                // changes whenever any of them changes.
                return HashHelper.ComputeHash(ItemPath + this.ModificationDate + this.Hidden + this.Size);
            }
        }

        public void UpdateSize(long newSize)
        {
            // Records the new size in the provider under the stored name, then on the local entry
            // so Size reports it at once. The choice of name uses the object's flag alone, not
            // whether encryption is on now.
            if (encrypted)
            {

                Provider.SetFileSize(ItemPath + ".fnenc", newSize);

            }
            else
            {
                Provider.SetFileSize(ItemPath, newSize);
            }
            Entry.ChangeSize(newSize);
        }

        public void DeleteFile()
        {
            if (encrypted)
            {
                Provider.TouchFile(ItemPath + ".fnenc");
            }
            else
            {
                Provider.TouchFile(ItemPath);
            }
        }

        /// <summary>
        /// Reads a chunk from the stream, decrypting it if the file is encrypted.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int ReadChunk(Stream stream, byte[] buffer, int count)
        {
            // Reads up to count bytes into buffer and returns how many usable bytes it left there;
            // a count of zero or less reads nothing and returns 0. Encrypted data is decrypted in
            // place, so buffer must be at least count long and the decrypted result must fit in
            // count bytes, or an exception is thrown.
            int numBytesRead = 0;

            if (count > 0)
            {
                if (this.IsEncrypted)
                {
                    // encrypted file
                    // get data to read
                    // .NET sometimes fills buffer only partially
                    int plen = ReadAll(buffer, count, ref stream);
                    // When the bytes read fill whole blocks, for example 96 bytes, all of them are
                    // decrypted at once; a short final read of, say, 100 bytes goes to the else
                    // branch.
                    if ((plen % BlockSize) == 0)
                    {
                        // decrypt
                        byte[] edata0 = new byte[plen];
                        Array.Copy(buffer, edata0, plen);

                        byte[] pdata0 = Provider.Cipher.Decrypt(edata0);
                        if (count < pdata0.Length)
                        {
                            throw new Exception("buffer too small!!!");
                        }
                        // write decrypted data back to buffer
                        Array.Copy(pdata0, buffer, pdata0.Length);
                        numBytesRead = pdata0.Length;
                    }
                    else
                    {
                        // allocate buffer only for full length sectors
                        byte[] edata1 = new byte[BlockSize * (plen / BlockSize)];

                        // Example: a read of 100 bytes gives 96 bytes of whole blocks, decrypted
                        // here, and a 4-byte tail handled below.
                        Array.Copy(buffer, edata1, edata1.Length);

                        byte[] pdata1 = Provider.Cipher.Decrypt(edata1);

                        if (count < pdata1.Length)
                        {
                            throw new Exception("buffer too small!!!");
                        }

                        Array.Copy(pdata1, buffer, pdata1.Length);
                        numBytesRead = pdata1.Length;

                        // partial sector: xor with the seeded key stream
                        Random random = new Random(BitConverter.ToInt32(Provider.PaddingSeed, 0));
                        // A new Random with the same seed gives the same byte sequence on every
                        // call, so XORing a tail here undoes the XOR done by WriteChunk. The
                        // sequence restarts for each chunk.
                        int psleft = plen % BlockSize;
                        for (int i = 0; i < psleft; i++)
                        {
                            // The tail is taken from just after the decrypted bytes. This lines up
                            // with the raw tail only when Decrypt returns as many bytes as it was
                            // given: 96 bytes in and 96 out puts the tail at indexes 96 to 99.
                            buffer[numBytesRead] = (byte)((random.Next() & 0xFF) ^ buffer[numBytesRead]);
                            numBytesRead++;
                        }
                    }
                }
                else
                {
                    // .NET sometimes fills buffer only partially
                    numBytesRead = ReadAll(buffer, count, ref stream);
                }
            }
            return numBytesRead;
        }

        /// <summary>
        /// Writes a chunk to the stream, encrypting it if the file is encrypted.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        public void WriteChunk(Stream stream, byte[] buffer, int count)
        {
            // Nothing is written for a count of zero or less. Plain files are written as given.
            // Encrypted ones are split into whole blocks, which are encrypted with the cipher, and
            // a tail, which is XORed byte by byte; a 40-byte chunk gives 32 bytes to encrypt and 8
            // tail bytes.
            if (count > 0)
            {
                if (this.IsEncrypted)
                {
                    if ((count % BlockSize) == 0)
                    {
                        byte[] data0 = new byte[count];
                        Array.Copy(buffer, data0, count);

                        byte[] edata0 = Provider.Cipher.Encrypt(data0);

                        stream.Write(edata0, 0, edata0.Length);
                    }
                    else
                    {
                        // process only full sectors as above
                        byte[] data1 = new byte[BlockSize * (count / BlockSize)];
                        Array.Copy(buffer, data1, data1.Length);

                        byte[] edata1 = Provider.Cipher.Encrypt(data1);

                        stream.Write(edata1, 0, edata1.Length);

                        // encrypt partial sector
                        byte[] data = new byte[(count % BlockSize)];

                        Random random = new Random(BitConverter.ToInt32(Provider.PaddingSeed, 0));
                        int partialLength = (count % BlockSize);
                        for (int i = 0; i < partialLength; i++)
                        {
                            byte temp = (byte)(random.Next() & 0xFF);
                            // The tail starts right after the whole blocks in the input buffer, at
                            // index data1.Length.
                            data[i] = (byte)(temp ^ buffer[data1.Length + i]);
                        }
                        stream.Write(data, 0, partialLength);
                    }
                }
                else
                {
                    stream.Write(buffer, 0, count);
                }
            }
        }

        /// <summary>
        /// Keeps calling Read until bytesToRead bytes are in buffer or Read returns zero or less,
        /// so a short result means the stream ended. Asking for 100 and getting 60 then 40 returns
        /// 100, while 60 then 0 returns 60. It throws for a null buffer, a buffer shorter than
        /// bytesToRead, or a negative count; a count of zero returns 0.
        /// </summary>
        public static int ReadAll(byte[] buffer, int bytesToRead, ref Stream reader)
        {
            int totalBytesRead = 0;
            int thisReadBytesRead = 0;
            if (buffer != null)
            {
                if (buffer.Length >= bytesToRead)
                {
                    if (bytesToRead > 0)
                    {
                        do
                        {
                            // Each pass places data after what earlier passes already read and
                            // asks only for what is still missing.
                            int bytesRemainingToRead = bytesToRead - thisReadBytesRead;
                            int stepBytesRead = reader.Read(buffer, thisReadBytesRead, bytesRemainingToRead);
                            if (stepBytesRead <= 0)
                            {
                                break;
                            }
                            thisReadBytesRead += stepBytesRead;
                            totalBytesRead += stepBytesRead;

                        } while (totalBytesRead != bytesToRead);
                    }
                    else if (bytesToRead < 0)
                    {
                        throw new Exception("ReadAll invalid bytesToRead = " + bytesToRead);
                    }
                }
                else
                {
                    throw new Exception("ReadAll buffer too small: " + buffer.Length + " instead of " + bytesToRead);
                }
            }
            else
            {
                throw new Exception("ReadAll buffer null!");
            }

            return totalBytesRead;
        }

        public Stream OpenRead()
        {
            Stream result = null;
            string apath = "";

            // The remote name is built from the entry's path and file name, adding a slash only
            // when the path is non-empty and lacks one. "docs" and "a.txt" give "docs/a.txt", ""
            // gives "a.txt", and "docs/" gives "docs/a.txt".
            apath = Entry.Path;

            if (apath.Length > 0 && !apath.EndsWith("/"))
            {
                apath = apath + "/" + Entry.Filename;
            }
            else
            {
                apath += Entry.Filename;
            }

            Provider.Log.Write("Reading " + apath);

            if (IsEncrypted && Provider.EncryptionEnabled)
            {
                // On success the client is not released here; it goes with the raw stream into the
                // returned EncryptedFileStream. On failure it is released before the exception is
                // rethrown.
                S3Client s3 = Provider.AcquireClient();

                try
                {
                    // The entry's file name holds the shown name, so the suffix is added back to
                    // reach the stored object.
                    Stream rawReadStream = s3.OpenRead(apath + ".fnenc");
                    result = new EncryptedFileStream(Provider, s3, rawReadStream, null, false, DateTime.MinValue);
                }
                catch (Exception)
                {
                    Provider.ReleaseClient(s3);
                    result = null;
                    throw;
                }
            }
            else
            {
                S3Client s3 = Provider.AcquireClient();

                try
                {
                    Stream rawReadStream = s3.OpenRead(apath);
                    result = new EncryptedFileStream(Provider, s3, rawReadStream, null, false, DateTime.MinValue);
                }
                catch (Exception)
                {
                    Provider.ReleaseClient(s3);
                    result = null;
                    throw;
                }
            }
            return result;
        }

        public bool SupportsRangeRead()
        {
            return true;
        }

        /// <summary>
        /// Sends the given stream to the stored name through the client's WriteStream. The client
        /// is released on both success and failure, before any exception is rethrown.
        /// </summary>
        public void WriteContent(Stream stream, long length, DateTime modificationDate)
        {
            Provider.Log.Write("Writing to " + ItemPath);

            if (IsEncrypted && Provider.EncryptionEnabled)
            {
                S3Client s3 = Provider.AcquireClient();
                try
                {
                    string actualFilename = ItemPath + ".fnenc";
                    s3.WriteStream(this, actualFilename, stream, length, modificationDate);
                    Provider.ReleaseClient(s3);
                }
                catch (Exception)
                {
                    Provider.ReleaseClient(s3);
                    throw;
                }
            }
            else
            {
                S3Client s3 = Provider.AcquireClient();
                try
                {
                    string actualFilename = ItemPath;
                    s3.WriteStream(this, actualFilename, stream, length, modificationDate);
                    Provider.ReleaseClient(s3);
                }
                catch (Exception)
                {
                    Provider.ReleaseClient(s3);
                    stream = null;
                    throw;
                }
            }
        }

        #region IDriveItem members
        /// <summary>
        /// These explicit IDriveItem members forward to the DriveItem base members of the same
        /// name.
        /// </summary>
        void IDriveItem.SetModificationDate(DateTime modificationDate)
        {
            SetModificationDate(modificationDate);
        }

        string IDriveItem.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        bool IDriveItem.IsCollection
        {
            get { return IsCollection; }
        }

        int IDriveItem.Hidden
        {
            get { return Hidden; }
        }
        #endregion
    }
}
