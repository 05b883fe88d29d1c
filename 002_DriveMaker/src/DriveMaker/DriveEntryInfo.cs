using System;

namespace DriveMaker
{
    /// <summary>
    /// One entry of a remote directory listing: a file or a folder with its name, the path of the
    /// folder that holds it, its size and its date. The FTP LIST parser, the S3 and SFTP listings and
    /// the listing cache all fill it through the Set methods. The object handed to the constructor
    /// (the client or host the entry came from) is not read.
    /// </summary>
    public class DriveEntryInfo
    {
        /// <summary>Directory comes first, so a blank entry (such as a store root) is a folder.</summary>
        public enum EntryKind
        {
            Directory,
            File
        }

        private EntryKind kind;
        private string filename = "";
        private string path = "";
        private long size;
        private DateTime fileDateTime = DateTime.MinValue;

        public DriveEntryInfo(object source)
        {
        }

        public EntryKind FileType { get { return kind; } }

        public EntryKind Kind { get { return kind; } }

        public string Filename { get { return filename; } }

        /// <summary>The path of the folder that holds the entry, as it was set.</summary>
        public string Path { get { return path; } }

        /// <summary>
        /// The entry's absolute path: the folder path with a leading and a trailing '/', then the
        /// name. "" or "/" with "a" gives "/a", "/x/" or "x" with "a" gives "/x/a".
        /// </summary>
        public string FullName
        {
            get
            {
                string folder = path ?? "";
                if (!folder.StartsWith("/")) folder = "/" + folder;
                if (!folder.EndsWith("/")) folder += "/";
                return folder + filename;
            }
        }

        public long Size { get { return size; } }

        public DateTime FileDateTime { get { return fileDateTime; } }

        public void SetName(string name) { filename = name; }

        public void SetType(EntryKind type) { kind = type; }

        public void SetPath(string parentPath) { path = parentPath; }

        public void SetSize(long length) { size = length; }

        public void SetDate(DateTime date) { fileDateTime = date; }

        public void SetParentPath(string parentPath) { SetPath(parentPath); }

        public void ChangeName(string name) { SetName(name); }

        public void ChangeSize(long length) { SetSize(length); }

        /// <summary>Removes suffix (compared ignoring case) from the end of the name, so FullName loses it too.</summary>
        public void StripSuffix(string suffix)
        {
            if (filename != null && filename.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                filename = filename.Substring(0, filename.Length - suffix.Length);
        }

        public void StripExtension(string extension) { StripSuffix(extension); }

        public DriveEntryInfo Clone()
        {
            return (DriveEntryInfo)MemberwiseClone();
        }
    }
}
