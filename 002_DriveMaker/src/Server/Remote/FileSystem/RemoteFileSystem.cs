/*
 * Wraps one FTP client session together with its connection settings, optional data encryption
 * setup and a cache of directory listings keyed by path. Connect builds the session from the
 * public fields, and when PrepareCipher succeeds it proves the session with a listing of "/".
 * GetListing serves listings from the dictionary, drops entries older than CacheMinutes, and reads
 * through ReadDirectory on a miss. The Add, Remove, Rename, Move and Update helpers patch a cached
 * parent listing after a remote change, so later reads agree without another round trip. Every
 * touch of the dictionary happens under a lock on it, and Clone shares that dictionary between
 * copies.
 */
namespace Server.Remote.FileSystem
{
    using ErrorLogging;
    using System;
    using Common.Security.Cryptography;
    using Logger = DriveMaker.SiteLogger;
    using CachedListing = DriveMaker.DirectoryListing;
    using ClientSession = DriveMaker.FtpClient;
    using RemoteEntry = DriveMaker.DriveEntryInfo;

    public class RemoteFileSystem
    {
        /// <summary>
        /// Suffix of the remote name of a file stored encrypted; code here and in the folder items
        /// also uses the literal ".fnenc", so the two must stay equal.
        /// </summary>
        public const string EncryptedExtension = ".fnenc";
        public Logger Log;
        public string Host;
        public string UserName;
        public string Password;
        public bool UseSecureConnection;
        public int Port;
        public bool PassiveMode;
        public bool EncryptFiles;
        public CipherOptions Cipher;
        public ClientSession Session;
        public bool AutoReconnect = true;
        public bool AllowResume = true;
        /// <summary>
        /// PrepareCipher treats both null and "" as no password.
        /// </summary>
        public string EncryptionPassword = "";
        /// <summary>
        /// PrepareCipher fills this with up to the first 4 bytes of the UTF-16 form of the data
        /// password; a one-character password fills 2 bytes and leaves the last 2 as they were.
        /// </summary>
        public byte[] KeyPrefix = new byte[4];
        /// <summary>
        /// Age limit in minutes for a cached listing; TakeCacheAndEncryption sets it from seconds,
        /// e.g. 90 seconds gives 1.5.
        /// </summary>
        public double CacheMinutes = 3.0;
        public bool CacheEnabled = true;
        public int ConnectTimeout = 20;
        /// <summary>
        /// Keys are paths passed through ToUpper, so "/Docs" and "/DOCS" share one entry; a
        /// memberwise Clone shares this same dictionary and its lock.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, CachedListing> listingCache = new System.Collections.Generic.Dictionary<string, CachedListing>();

        public RemoteFileSystem(Logger log)
        {
            this.Log = log;
        }
        /// <summary>The profile's listing cache (on or off, lifetime) and data encryption, as every store takes them.</summary>
        public void TakeCacheAndEncryption(DriveMaker.SiteProfile profile)
        {
            this.CacheEnabled = profile.UseCache;
            // Floating division keeps part-minutes: 180 seconds gives the default 3.0, and 30
            // gives 0.5.
            this.CacheMinutes = profile.CacheLifetimeSecs / 60.0;
            this.EncryptFiles = profile.EncryptFiles;
            this.EncryptionPassword = profile.DataPassword;
        }

        /// <summary>
        /// Replaces Session with a new client on every call, then lists "/" to prove it; it returns
        /// false, with the error logged, when the listing throws or the cipher cannot be prepared.
        /// </summary>
        public bool Connect()
        {
            bool result = false;
            this.Session = new ClientSession(this.Host, this.UserName, this.Password, true, "/");
            this.Session.Logger = this.Log;
            this.Session.Port = this.Port;
            this.Session.EnableSsl = this.UseSecureConnection;
            this.Session.UsePassive = this.PassiveMode;
            // With encryption on and no data password, no probe is made and the result stays
            // false.
            if (this.PrepareCipher())
            {
                int previousTimeout = this.Session.Timeout;
                try
                {
                    // The probe runs with the timeout set to 15, and the earlier value is put back
                    // afterwards whether the probe succeeded or threw.
                    this.Session.Timeout = 15;
                    this.Session.ListDirectory("/");
                    result = true;
                }
                catch (System.Exception exception)
                {
                    this.Log.Write("Error connecting: " + exception.Message);
                }
                // The restore sits in its own try so that an exception from the setter cannot
                // change the result already decided.
                try
                {
                    this.Session.Timeout = previousTimeout;
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the data cipher when EncryptFiles is set; false when the data password is
        /// missing, which turns encryption off and logs an error.
        /// </summary>
        protected bool PrepareCipher()
        {
            bool result = true;
            if (this.EncryptFiles)
            {
                if ((this.EncryptionPassword != null) && (this.EncryptionPassword.Length > 0))
                {
                    // Within this class Cipher is only built here, so a changed EncryptionPassword
                    // takes effect on the next Connect; the other constructor arguments are passed
                    // as they stand.
                    this.Cipher = new CipherOptions(this.EncryptionPassword, null, 0, 0, -1, null, null, 1, System.Security.Cryptography.PaddingMode.None);
                    byte[] passwordBytes = System.Text.Encoding.Unicode.GetBytes(this.EncryptionPassword);
                    System.Array.Copy(passwordBytes, this.KeyPrefix, System.Math.Min(4, passwordBytes.Length));
                }
                else
                {
                    result = false;
                    // Encryption is switched off so that readers of EncryptFiles see plain mode
                    // from then on, even though Connect reports failure.
                    this.EncryptFiles = false;
                    this.Log.Write("Error: no data password entered!");
                }
            }
            return result;
        }

        /// <summary>
        /// Virtual so that a derived store can supply listings another way; GetListing calls it on
        /// each cache miss and on every call when caching is off.
        /// </summary>
        protected virtual CachedListing ReadDirectory(string path) { return this.Session.ReadDirectory(path); }

        /// <summary>
        /// With caching on, the caller gets a clone of the cached listing and the cache keeps its
        /// own clone of what was read, so changes made by callers never reach the cache.
        /// </summary>
        public CachedListing GetListing(string path)
        {
            CachedListing listing = null;
            if (this.CacheEnabled)
            {
                string key = path.ToUpper();
                // The time is taken once, so all entries in this sweep are aged against the same
                // instant.
                System.DateTime now = System.DateTime.Now;
                lock (this.listingCache)
                {
                    // A Dictionary cannot change while it is enumerated, so each pass stops at the
                    // first expired key, removes it after the loop and scans again, until a pass
                    // finds none expired.
                    bool expiredFound = true;
                    while (expiredFound)
                    {
                        System.TimeSpan span;
                        string expiredKey = "";
                        expiredFound = false;
                        foreach (string cachedKey in this.listingCache.Keys)
                        {
                            span = now - this.listingCache[cachedKey].Created;
                            // The test is strict: with CacheMinutes 3, an entry 3.5 minutes old is
                            // dropped, while one exactly 3.0 minutes old stays.
                            if (span.TotalMinutes > this.CacheMinutes)
                            {
                                expiredKey = cachedKey;
                                expiredFound = true;
                                break;
                            }
                        }
                        if (expiredFound && (expiredKey.Length > 0))
                        {
                            this.listingCache.Remove(expiredKey);
                        }
                    }
                }
                // The lock is released around the ReadDirectory call, so a slow remote read does
                // not block other users of the cache.
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(key))
                    {
                        listing = this.listingCache[key].Clone();
                    }
                }
                if (listing == null)
                {
                    listing = this.ReadDirectory(path);
                    lock (this.listingCache)
                    {
                        // Another thread may have stored this key during the read; the first
                        // listing stored is kept, and this thread returns its own read.
                        if (!this.listingCache.ContainsKey(key))
                        {
                            this.listingCache.Add(key, listing.Clone());
                        }
                    }
                }
            }
            else
            {
                // Caching off: every call reads remotely, and the listing is returned without a
                // copy.
                listing = this.ReadDirectory(path);
            }
            return listing;
        }

        /// <summary>
        /// Used after a folder rename: it moves the folder's own listing to the new key and renames
        /// its Directory entry in the cached parent listing. Listings of deeper subfolders keep
        /// their old keys until they expire.
        /// </summary>
        public void MoveCacheEntry(string oldPath, string newPath)
        {
            if (this.CacheEnabled)
            {
                string oldKey = oldPath.ToUpper();
                string newKey = newPath.ToUpper();
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(oldKey))
                    {
                        CachedListing movedListing = this.listingCache[oldKey];
                        this.listingCache.Remove(oldKey);
                        this.listingCache.Add(newKey, movedListing);
                    }
                    // The path must contain '/'. "/A/B" gives parent "/A", and "/A" gives "",
                    // which is turned into the root "/".
                    string parentKey = oldKey.Substring(0, oldKey.LastIndexOf('/'));
                    if (parentKey.Length == 0)
                    {
                        parentKey = "/";
                    }
                    string oldName = oldKey.Substring(oldKey.LastIndexOf('/') + 1);
                    // newName keeps the caller's case while oldName comes from the upper-cased
                    // key; the case-insensitive match below still finds the entry.
                    string newName = newPath.Substring(newPath.LastIndexOf('/') + 1);
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            // Only Directory entries are considered, and only the first match is
                            // renamed.
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.Directory) && (string.Compare(oldName, parentListing[i].Filename, true) == 0))
                            {
                                parentListing[i].ChangeName(newName);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a newly created folder: an empty listing under its own key, so IsCreationPending
        /// sees it and GetListing returns it empty until it expires, plus a Directory entry in the
        /// parent's cached listing if that parent is cached and lacks it.
        /// </summary>
        public void AddDirectoryToCache(string path)
        {
            if (this.CacheEnabled)
            {
                string key = path.ToUpper();
                lock (this.listingCache)
                {
                    if (!this.listingCache.ContainsKey(key))
                    {
                        CachedListing listing = new CachedListing(this.Session);
                        this.listingCache.Add(key, listing);
                    }
                    string parentKey = key.Substring(0, key.LastIndexOf('/'));
                    if (parentKey.Length == 0)
                    {
                        parentKey = "/";
                    }
                    // The name is cut from path, not from the key, so the new entry keeps the
                    // caller's case: "/Docs/New" gives "New".
                    string name = path.Substring(key.LastIndexOf('/') + 1);
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        bool exists = false;
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.Directory) && (string.Compare(name, parentListing[i].Filename, true) == 0))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            RemoteEntry entry = new RemoteEntry(this.Session);
                            entry.SetType(RemoteEntry.EntryKind.Directory);
                            entry.SetName(name);
                            entry.SetDate(System.DateTime.Now);
                            entry.SetParentPath(ParentPath(path, parentKey));
                            parentListing.Add(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the folder's own listing, then removes the first Directory entry of that name from
        /// the cached parent listing; a parent that is not cached is left alone.
        /// </summary>
        public void RemoveDirectoryFromCache(string path)
        {
            if (this.CacheEnabled)
            {
                string key = path.ToUpper();
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(key))
                    {
                        this.listingCache.Remove(key);
                    }
                    string parentKey = key.Substring(0, key.LastIndexOf('/'));
                    if (parentKey.Length == 0)
                    {
                        parentKey = "/";
                    }
                    string name = key.Substring(key.LastIndexOf('/') + 1);
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.Directory) && (string.Compare(name, parentListing[i].Filename, true) == 0))
                            {
                                parentListing.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first File entry of that name from the cached parent listing; the string
        /// work happens outside the lock because it touches no shared state.
        /// </summary>
        public void RemoveFileFromCache(string path)
        {
            if (this.CacheEnabled)
            {
                string key = path.ToUpper();
                string parentKey = key.Substring(0, key.LastIndexOf('/'));
                if (parentKey.Length == 0)
                {
                    parentKey = "/";
                }
                string name = key.Substring(key.LastIndexOf('/') + 1);
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.File) && (string.Compare(name, parentListing[i].Filename, true) == 0))
                            {
                                parentListing.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a zero-size File entry dated now when the parent listing is cached and has no file
        /// of that name; with no cached parent, nothing is recorded and the next remote listing
        /// shows the file.
        /// </summary>
        public void AddFileToCache(string path)
        {
            if (this.CacheEnabled)
            {
                string key = path.ToUpper();
                string parentKey = key.Substring(0, key.LastIndexOf('/'));
                if (parentKey.Length == 0)
                {
                    parentKey = "/";
                }
                string name = path.Substring(key.LastIndexOf('/') + 1);
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        bool exists = false;
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.File) && (string.Compare(name, parentListing[i].Filename, true) == 0))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            RemoteEntry entry = new RemoteEntry(this.Session);
                            entry.SetDate(System.DateTime.Now);
                            entry.SetName(name);
                            entry.SetSize(0L);
                            entry.SetType(RemoteEntry.EntryKind.File);
                            entry.SetParentPath(ParentPath(path, parentKey));
                            parentListing.Add(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the listing of oldPath's parent is touched, and only the entry's name changes; for
        /// "/a/x.txt" to "/b/y.txt", the entry in the "/A" listing is renamed "y.txt".
        /// </summary>
        public void RenameFileInCache(string oldPath, string newPath)
        {
            if (this.CacheEnabled)
            {
                string key = oldPath.ToUpper();
                string parentKey = key.Substring(0, key.LastIndexOf('/'));
                if (parentKey.Length == 0)
                {
                    parentKey = "/";
                }
                string oldName = key.Substring(key.LastIndexOf('/') + 1);
                string newName = newPath.Substring(newPath.LastIndexOf('/') + 1);
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.File) && (string.Compare(oldName, parentListing[i].Filename, true) == 0))
                            {
                                parentListing[i].ChangeName(newName);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the size on the first matching File entry in the cached parent listing, or adds a
        /// new entry dated now with that size when none matches; a parent that is not cached is
        /// left alone.
        /// </summary>
        public void UpdateFileSize(string path, long size)
        {
            if (this.CacheEnabled)
            {
                bool found = false;
                string key = path.ToUpper();
                string parentKey = key.Substring(0, key.LastIndexOf('/'));
                if (parentKey.Length == 0)
                {
                    parentKey = "/";
                }
                string name = path.Substring(key.LastIndexOf('/') + 1);
                lock (this.listingCache)
                {
                    if (this.listingCache.ContainsKey(parentKey))
                    {
                        CachedListing parentListing = this.listingCache[parentKey];
                        for (int i = 0; i < parentListing.Count; i++)
                        {
                            if ((parentListing[i].Kind == RemoteEntry.EntryKind.File) && (string.Compare(name, parentListing[i].Filename, true) == 0))
                            {
                                parentListing[i].SetSize(size);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            RemoteEntry entry = new RemoteEntry(this.Session);
                            entry.SetDate(System.DateTime.Now);
                            entry.SetName(name);
                            entry.SetSize(size);
                            entry.SetType(RemoteEntry.EntryKind.File);
                            entry.SetParentPath(ParentPath(path, parentKey));
                            parentListing.Add(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parent folder of path in the path's own case (parentKey is its upper-cased form), as
        /// a new entry's FullName needs it for case-sensitive stores.
        /// </summary>
        private static string ParentPath(string path, string parentKey)
        {
            // The parent is cut from path at the key's length: "/Docs/New" with parentKey "/DOCS"
            // gives "/Docs", and root stays "/".
            return parentKey == "/" ? "/" : path.Substring(0, parentKey.Length);
        }

        /// <summary>
        /// The suffix test ignores case, so "A.FNENC" counts; null gives false.
        /// </summary>
        public bool IsEncryptedName(string name)
        {
            bool encrypted = false;
            if ((name != null) && name.EndsWith(".fnenc", System.StringComparison.InvariantCultureIgnoreCase))
            {
                encrypted = true;
            }
            return encrypted;
        }

        /// <summary>
        /// Adds a '/' only when path lacks one at the end: "/" and "a" give "/a", and "/x" and "a"
        /// give "/x/a".
        /// </summary>
        public string CombinePath(string path, string name)
        {
            string str = path;
            if (!str.EndsWith("/"))
            {
                str = str + "/";
            }
            return (str + name);
        }

        /// <summary>
        /// Returns the text after the last '/': "/a/b" gives "b", "/a/" gives "", and a path with
        /// no '/' comes back whole.
        /// </summary>
        public string GetFileName(string path)
        {
            string str = "";
            int index = path.LastIndexOf('/');
            if ((index + 1) < path.Length)
            {
                str = path.Substring(index + 1);
            }
            return str;
        }

        // The names the FTP store (Vault) uses for the members above.
        public Logger Logger { get { return this.Log; } }
        public ClientSession Connection { get { return this.Session; } }
        public bool EncryptionEnabled { get { return this.EncryptFiles; } }
        public byte[] KeyBytes { get { return this.KeyPrefix; } }
        public CachedListing GetDirectory(string path) { return this.GetListing(path); }
        public void AddFile(string path) { this.AddFileToCache(path); }
        public void RemoveFile(string path) { this.RemoveFileFromCache(path); }
        public void RenameFile(string oldPath, string newPath) { this.RenameFileInCache(oldPath, newPath); }

        /// <summary>A memberwise copy: it shares the session, the cipher and the listing cache.</summary>
        public RemoteFileSystem Clone()
        {
            // Fields such as EncryptFiles can then differ between the copies, and Connect on a
            // copy replaces only that copy's Session.
            return (RemoteFileSystem)this.MemberwiseClone();
        }

        /// <summary>
        /// True when the cache already holds a listing for the folder path, i.e. its creation has
        /// been recorded (AddDirectoryToCache) or it was listed; the caller then waits for it to
        /// show up instead of creating it again.
        /// </summary>
        public bool IsCreationPending(string path)
        {
            // It returns false whenever caching is off. This check does not sweep old entries, so
            // an expired listing counts until the next GetListing removes it.
            lock (this.listingCache)
            {
                return this.CacheEnabled && this.listingCache.ContainsKey(path.ToUpper());
            }
        }
    }
}
