/*
 * Exposes a file on disk as a drive document. Its size, ETag and read and write streams all come
 * from the file at the inherited FullPath. Each property reads the disk again, so its value
 * follows changes made outside this object.
 */
using System;
using System.IO;
using App.Server.Exceptions;

namespace App.Server.Storage.FileSystem {
    public sealed class PhysicalFile : FileSystemEntry, IDriveDocument, IDriveItem {
        public PhysicalFile(DirectoryContext context, string path) : base(context, path) {
        }

        public bool IsEncrypted => false;

        public int ReadChunk(Stream stream, byte[] buffer, int count) {
            throw new Exception("not implemented");
        }

        public void WriteChunk(Stream stream, byte[] buffer, int count) {
            throw new Exception("not implemented");
        }

        public void UpdateSize(long size) {
            throw new Exception("not implemented");
        }

        public void Commit() {
            throw new Exception("not implemented");
        }

        /// <summary>
        /// Queried from disk on every access; FileInfo.Length throws if the file no longer exists.
        /// </summary>
        public long Size => new FileInfo(FullPath).Length;

        public bool IsPartial() {
            return false;
        }

        public void Upload(Stream stream, long length, DateTime modified) {
            // Empty
        }

        public string MimeType => "application/octet-stream";
        /// <summary>
        /// A change to the path, modification date, hidden flag or length changes the concatenated
        /// input and so normally the tag. Reading it also reads Size from disk.
        /// </summary>
        public string ETag => Utilities.HashHelper.ComputeHash(FullPath + ModificationDate + Hidden + Size);

        public Stream OpenRead() {
            Stream content = null;
            try {
                // FileShare.Read lets other readers open the file at the same time.
                content = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            } catch {
                // Every open failure, whatever its cause, surfaces as FileAccessException with no
                // details.
                throw new FileAccessException(null, null);
            }

            return content;
        }

        public Stream OpenWrite(bool append) {
            if (append) {
                // Append needs an existing file (FileMode.Open) and locks it against all other
                // opens until disposed.
                var appendStream = new FileStream(FullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                // Moving to the end makes writes extend the content instead of overwriting from
                // offset zero.
                appendStream.Seek(0, SeekOrigin.End);
                return appendStream;
            }

            Stream writeStream = null;
            try {
                // FileMode.Create makes the file or truncates an existing one to zero length.
                writeStream = new FileStream(FullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            } catch {
                throw new FileAccessException(null, null);
            }

            return writeStream;
        }

        #region IDriveItem

        /// <summary>
        /// Explicit implementations forward to the inherited members, so the interface view always
        /// matches the base entry.
        /// </summary>
        string IDriveItem.Name {
            get { return Name; }
            set { Name = value; }
        }

        bool IDriveItem.IsCollection => IsCollection;
        int IDriveItem.Hidden => Hidden;

        #endregion
    }
}
