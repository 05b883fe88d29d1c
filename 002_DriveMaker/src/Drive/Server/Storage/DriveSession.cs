/*
 * Holds connection and encryption settings, builds the remote client from them, and keeps a cache
 * of directory listings keyed by path. ApplySettings must run first, because it creates Client,
 * which GetListing and the methods that create cache entries use. GetListing purges expired
 * listings, then returns a clone of a cached listing or fetches one and stores a clone of it. The
 * Add, Remove, Rename and Update methods patch cached listings in place after a change, so later
 * reads see the change without a server round trip. Every access to the cache happens under a lock
 * on the dictionary.
 */
using DriveMaker;
using System;
using System.Collections.Generic;
namespace Drive.Server.Storage
{
	public class DriveSession
	{
		public const string FileNameEncryptionSuffix = ".fnenc"; // File name encrytion marker
		/// <summary>
		/// Maps a directory path to its cached listing. The root key is "/", and other keys are the
		/// text before the last slash, so they carry no trailing slash.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, DriveMaker.DirectoryListing> listingCache = new System.Collections.Generic.Dictionary<string, DriveMaker.DirectoryListing>();
		public DriveMaker.DriveLogger Log = null;
		public string Server; // Server
		public string Key; // Key
		public string Bucket; // Bucket
		public bool EncryptFileNames = true; // File name encryption
		public bool PreserveMetadata = true; // Preserve file meta data
		public int MaxConnections; // Max connections to server
		public bool UseSubdomain; // Use subdomain
		public bool UseCname; // Use CNAME
		public int AppendMaxSizeKb = 20; // Append to file max size (KB)
		public System.Text.Encoding FileNameEncoding = System.Text.Encoding.UTF8;
		public int DelayedRemovalMinutes; // Delayed removal interval (min)
		public string DataPassword = ""; // data password
		public bool EncryptData; // enable data encryption
		public DriveMaker.CipherSettings DataCipher; // data encryptor
		/// <summary>
		/// Holds the first four bytes of the UTF-16 data password, filled by ApplySettings; a
		/// shorter password leaves the remaining bytes zero.
		/// </summary>
		public byte[] DataMarker = new byte[4];
		public DriveMaker.RemoteClient Client; // S3
		public int ReadTimeout = 60;
		public int CacheMaxAge = 240;
		public bool UseListingCache = true;
		/// <summary>
		/// Age in minutes after which GetListing drops a cached listing, measured from the
		/// listing's CreatedAt.
		/// </summary>
		public double ListingCacheMinutes = 1;
		public DriveSession(DriveMaker.DriveLogger log)
		{
			Log = log;
		}
		/// <summary>
		/// Creates a new Client from the fields above, then tests the settings by listing "/". It
		/// returns true only if that listing succeeds. When data encryption is requested without a
		/// password, it turns EncryptData off, logs an error and returns false without contacting
		/// the server.
		/// </summary>
		public bool ApplySettings()
		{
			bool result = false;
			Client = new DriveMaker.RemoteClient(Server, Key, Bucket);
			Client.Log = Log;
			Client.EncryptFileNames = EncryptFileNames;
			Client.PreserveMetadata = PreserveMetadata;
			Client.MaxConnections = MaxConnections;
			Client.UseSubdomain = UseSubdomain;
			Client.UseCname = UseCname;
			Client.AppendMaxSizeKb = AppendMaxSizeKb;
			Client.FileNameEncoding = FileNameEncoding;
			Client.DelayedRemovalMinutes = DelayedRemovalMinutes;
			Client.ReadTimeout = ReadTimeout;
			Client.CacheMaxAge = CacheMaxAge;
			bool privkeyError = false;
			if (EncryptData)
			{
				if (DataPassword != null && DataPassword.Length > 0)
				{
					DataCipher = new DriveMaker.CipherSettings(DataPassword, null, 0, 0, -1, null, null, 1, System.Security.Cryptography.PaddingMode.None);
					byte[] data = System.Text.Encoding.Unicode.GetBytes(DataPassword);
					// The marker is cleared first, so a password shorter than two characters
					// (fewer than four bytes) leaves no bytes from an earlier call.
					Array.Clear(DataMarker, 0, DataMarker.Length);
					Array.Copy(data, DataMarker, Math.Min(4, data.Length));
				}
				else
				{
					privkeyError = true;
					this.EncryptData = false;
					this.Log.LogError("Error: no data password entered!");
				}
			}
			if (!privkeyError)
			{
				// The probe runs with a 120-second read timeout. The previous value is saved so
				// that it is restored afterwards, whether or not the probe throws.
				int oldConnectionTimeOut = this.Client.ReadTimeout;
				try
				{
					this.Client.ReadTimeout = 120;
					this.Client.ListDirectory("/");
					result = true;
				}
				catch (Exception ex)
				{
					// Joins the messages of the exception and all its inner exceptions, one per
					// line, so the log shows the underlying cause.
					string msg = "";
					while (ex != null)
					{
						if (ex.Message != null)
						{
							msg += ex.Message + "\r\n";
						}
						ex = ex.InnerException;
					}
					this.Log.LogError("Error connecting: " + msg);
				}
				try
				{
					this.Client.ReadTimeout = oldConnectionTimeOut;
				}
				catch
				{ }// intentionally left blank
			}
			return result;
		}
		/// <summary>
		/// When caching is on, the caller gets either a clone of the cached listing or the fetched
		/// listing while the cache keeps its own clone, so edits to the result never reach the
		/// cache.
		/// </summary>
		public DriveMaker.DirectoryListing GetListing(string path)
		{
			DriveMaker.DirectoryListing l = null;
			if (this.UseListingCache)
			{
				// Now is read once, so every cached listing is aged against the same instant.
				var now = DateTime.Now;
				lock (listingCache)
				{
					// Removing a key while enumerating Keys would break the enumerator, so each
					// pass removes at most one expired key and then restarts, until a pass finds
					// none. Example: with ListingCacheMinutes 1 and listings 90 and 30 seconds
					// old, the first is removed and the second stays.
					bool expired = true;
					while (expired)
					{
						string key = "";
						expired = false;
						foreach (string n in listingCache.Keys)
						{
							TimeSpan span = now - listingCache[n].CreatedAt;
							if(span.TotalMinutes > ListingCacheMinutes)
							{
								key = n;
								expired = true;
								break;
							}
						}
						if(expired && key.Length > 0) {
							listingCache.Remove(key);
						}
					}
				}
				lock (listingCache)
				{
					if (listingCache.ContainsKey(path))
					{
						l = listingCache[path].Clone();
					}
				}
				// The fetch runs outside the lock, so two threads may fetch the same path at once.
				// The ContainsKey check keeps whichever listing was stored first, and the other
				// thread just returns its own result.
				if (l == null)
				{
					l = Client.ListDirectory(path);
					lock (listingCache)
					{
						if (!listingCache.ContainsKey(path))
						{
							listingCache.Add(path, l.Clone());

						}
					}
				}
			}
			else
			{
				l = Client.ListDirectory(path);
			}
			return l;
		}
		/// <summary>
		/// Updates cached listings after a folder moves from oldPath to newPath. The folder's own
		/// listing is re-keyed with each entry's Path set to newPath, and every cached listing
		/// below oldPath is discarded. The folder's entry is then renamed inside its parent listing
		/// or, when the parents differ, moved to the new parent's listing. Both paths must contain
		/// '/', since a LastIndexOf result of -1 would make Substring throw.
		/// </summary>
		public void RenameFolderInCache(string oldPath, string newPath)
		{
			if (this.UseListingCache)
			{
				// Example: "/a/b" gives parent "/a" and name "b"; "/b" gives an empty parent,
				// which is mapped to the root key "/".
				string oldParent = oldPath.Substring(0, oldPath.LastIndexOf('/'));
				string curname = oldPath.Substring(oldPath.LastIndexOf('/') + 1);
				if (oldParent == "")

				{
					oldParent = "/";
				}
				string newParent = newPath.Substring(0, newPath.LastIndexOf('/'));
				if (newParent == "")
				{
					newParent = "/";
				}
				// Parents are compared ignoring case, matching the case-insensitive name
				// comparisons used throughout the cache.
				bool sameParent = 0 == String.Compare(oldParent, newParent, true);
				if (sameParent)

				{
					lock (listingCache)
					{
						if (listingCache.ContainsKey(oldPath))
						{
							var v = listingCache[oldPath];
							listingCache.Remove(oldPath);
							listingCache.Add(newPath, v);
							// Each entry records its containing directory in Path, so moving the
							// listing requires repointing every entry.
							for (int i = 0; i < v.Count; i++)
							{
								v[i].Path = newPath;
							}
							// Uses the same remove-one-then-restart loop as GetListing. The "/"
							// appended to oldPath keeps a sibling such as "/ab" when "/a" is
							// renamed.
							bool removed = true;
							while (removed)
							{
								removed = false;
								foreach (string path in listingCache.Keys)
								{
									if (path.StartsWith(oldPath + "/"))
									{
										listingCache.Remove(path);
										removed = true;
										break;
									}
								}
							}
						}

						string strPath = oldPath.Substring(0, oldPath.LastIndexOf('/'));
						if (strPath.Length == 0)
						{
							strPath = "/";
						}
						string oldName = oldPath.Substring(oldPath.LastIndexOf('/') + 1);
						string newName = newPath.Substring(newPath.LastIndexOf('/') + 1);
						// Only the first directory entry whose name matches, ignoring case, is
						// renamed in the parent listing.
						if (listingCache.ContainsKey(strPath))
						{
							var a = listingCache[strPath];
							for (int i = 0; i < a.Count; i++)
							{
								if (a[i].FileType == DriveMaker.FileEntry.EntryKind.Directory)
								{
									if (0 == String.Compare(oldName, a[i].Filename, true))
									{
										a[i].Rename(newName);
										break;
									}
								}

							}
						}
					}
				}
				else
				{
					lock (listingCache)
					{
						if (listingCache.ContainsKey(oldPath))
						{
							var oldvalues = listingCache[oldPath];
							listingCache.Remove(oldPath);
							listingCache.Add(newPath, oldvalues);
							for (int i = 0; i < oldvalues.Count; i++)
							{
								oldvalues[i].Path = newPath;
							}
							bool removed = true;
							while (removed)
							{
								removed = false;
								foreach (string path in listingCache.Keys)
								{
									if (path.StartsWith(oldPath + "/"))
									{
										listingCache.Remove(path);
										removed = true;
										break;
									}
								}
							}
						}
						// If the old parent listing is not cached, entry stays null and the new
						// parent is not touched. If the new parent is not cached, the entry is
						// only removed from the old parent, and GetListing will fetch the new
						// parent from the server.
						DriveMaker.FileEntry entry = null;
						if (listingCache.ContainsKey(oldParent))
						{
							var v = listingCache[oldParent];
							for (int i = 0; i < v.Count; i++)
							{
								if (v[i].FileType == DriveMaker.FileEntry.EntryKind.Directory)
								{
									if (0 == String.Compare(curname, v[i].Filename, true))
									{
										entry = v[i];
										v.RemoveAt(i);
										break;
									}
								}
							}
						}
						if (listingCache.ContainsKey(newParent) && entry != null)
						{
							entry.Path = newParent;
							entry.Rename(newPath.Substring(newPath.LastIndexOf('/') + 1));
							listingCache[newParent].Add(entry);
						}
					}
				}
			}
		}
		/// <summary>
		/// Records a newly created folder. An empty listing is cached for the folder itself. A
		/// directory entry dated now is appended to the parent's listing, unless a directory with
		/// the same name, ignoring case, is already there. A parent that is not cached is left
		/// alone.
		/// </summary>
		public void AddFolderToCache(string folderPath)
		{
			if (this.UseListingCache)
			{
				lock (listingCache)
				{
					if (!this.listingCache.ContainsKey(folderPath))
					{
						DriveMaker.DirectoryListing l = new DriveMaker.DirectoryListing(this.Client);
						listingCache.Add(folderPath, l);
					}
					string strPath = folderPath.Substring(0, folderPath.LastIndexOf('/'));
					if (strPath.Length == 0)
					{
						strPath = "/";
					}
					string folderName = folderPath.Substring(folderPath.LastIndexOf('/') + 1);
					if (listingCache.ContainsKey(strPath))
					{
						var v = listingCache[strPath];
						bool duplicate = false;
						for (int i = 0; i < v.Count; i++)
						{
							if (v[i].FileType == DriveMaker.FileEntry.EntryKind.Directory)
							{
								if (0 == String.Compare(folderName, v[i].Filename, true))
								{
									duplicate = true;
									break;
								}
							}
						}
						if (!duplicate)
						{
							var e = new DriveMaker.FileEntry(this.Client);
							e.SetType(DriveMaker.FileEntry.EntryKind.Directory);
							e.SetName(folderName);
							e.SetDate(DateTime.Now);
							e.SetPath(strPath);
							v.Add(e);
						}
					}
				}
			}
		}
		/// <summary>
		/// Drops the cached listing keyed by folderPath and the folder's directory entry from its
		/// parent listing. Cached listings keyed by deeper paths are not touched here.
		/// </summary>
		public void RemoveFolderFromCache(string folderPath)
		{
			if (this.UseListingCache)
			{
				lock (listingCache)
				{
					if (listingCache.ContainsKey(folderPath))
					{
						listingCache.Remove(folderPath);
					}
					string strPath = folderPath.Substring(0, folderPath.LastIndexOf('/'));
					if (strPath.Length == 0)
					{
						strPath = "/";
					}
					string folderName = folderPath.Substring(folderPath.LastIndexOf('/') + 1);
					if (listingCache.ContainsKey(strPath))
					{
						var v = listingCache[strPath];
						for (int i = 0; i < v.Count; i++)
						{
							if (v[i].FileType == DriveMaker.FileEntry.EntryKind.Directory)
							{
								if (0 == String.Compare(folderName, v[i].Filename, true))
								{
									v.RemoveAt(i);
									break;
								}
							}

						}
					}
				}
			}
		}
		/// <summary>
		/// Removes only file entries, so a folder with the same name in the same parent stays
		/// listed.
		/// </summary>
		public void RemoveFileFromCache(string filePath)
		{
			if (UseListingCache)
			{
				string strPath = filePath.Substring(0, filePath.LastIndexOf('/'));
				string fileName = filePath.Substring(filePath.LastIndexOf('/') + 1);
				if (strPath.Length == 0)
				{
					strPath = "/";
				}
				lock (listingCache)
				{
					if (this.listingCache.ContainsKey(strPath))
					{
						var v = this.listingCache[strPath];
						for (int i = 0; i < v.Count; i++)
						{
							if (v[i].FileType == DriveMaker.FileEntry.EntryKind.File)
							{
								if (0 == String.Compare(fileName, v[i].Filename, true))
								{
									v.RemoveAt(i);
									break;
								}
							}

						}
					}
				}
			}
		}
		/// <summary>
		/// Appends a zero-size file entry to the cached parent listing, dated DelayedRemovalMinutes
		/// after now; for example, with 5 minutes and a call at 10:00, the entry is dated 10:05. A
		/// file with the same name, ignoring case, is left unchanged, and nothing happens if the
		/// parent listing is not cached.
		/// </summary>
		public void AddFileToCache(string filePath)
		{
			if (this.UseListingCache)
			{
				string parentPath = filePath.Substring(0, filePath.LastIndexOf('/'));
				string curname = filePath.Substring(filePath.LastIndexOf('/') + 1);
				if (parentPath.Length == 0)
				{
					parentPath = "/";
				}
				lock (listingCache)
				{
					if (this.listingCache.ContainsKey(parentPath))
					{
						bool duplicate = false;
						var v = listingCache[parentPath];
						for (int i = 0; i < v.Count; i++)
						{
							if (v[i].FileType == DriveMaker.FileEntry.EntryKind.File)
							{
								if (0 == String.Compare(curname, v[i].Filename, true))
								{
									duplicate = true;
									break;
								}
							}

						}
						if (!duplicate)
						{
							var entry = new DriveMaker.FileEntry(this.Client);
							entry.SetDate(DateTime.Now + new TimeSpan(0, Client.DelayedRemovalMinutes, 0));
							entry.SetName(curname);
							entry.SetSize(0);
							entry.SetType(DriveMaker.FileEntry.EntryKind.File);
							entry.SetPath(parentPath);
							v.Add(entry);
						}

					}
				}
			}
		}
		/// <summary>
		/// Within one parent, the matching file entry is renamed in place. Across parents, it is
		/// taken out of the old listing and, only if the new parent is cached, repointed, renamed
		/// and appended there.
		/// </summary>
		public void RenameFileInCache(string oldPath, string newPath)
		{
			if (this.UseListingCache)
			{
				string oldParent = oldPath.Substring(0, oldPath.LastIndexOf('/'));
				string curname = oldPath.Substring(oldPath.LastIndexOf('/') + 1);
				if (oldParent == "")
				{
					oldParent = "/";
				}
				string newParent = newPath.Substring(0, newPath.LastIndexOf('/'));
				string newName = newPath.Substring(newPath.LastIndexOf('/') + 1);
				if (newParent == "")
				{
					newParent = "/";
				}
				bool parentChanged = 0 != String.Compare(newParent, oldParent, true);
				if (parentChanged)
				{
					lock (listingCache)
					{
						DriveMaker.FileEntry entry = null;
						if (listingCache.ContainsKey(oldParent))
						{
							var v = listingCache[oldParent];
							for (int i = 0; i < v.Count; i++)
							{
								if (v[i].FileType == DriveMaker.FileEntry.EntryKind.File)
								{
									if (0 == String.Compare(curname, v[i].Filename, true))
									{
										entry = v[i];
										v.RemoveAt(i);
										break;
									}
								}

							}
						}
						if (entry != null && listingCache.ContainsKey(newParent))
						{
							var v = listingCache[newParent];
							entry.Path = newParent;
							entry.Rename(newName);
							v.Add(entry);
						}
					}
				}
				else
				{
					lock (listingCache)
					{
						if (listingCache.ContainsKey(oldParent))
						{
							var v = listingCache[oldParent];
							for (int i = 0; i < v.Count; i++)
							{
								if (v[i].FileType == DriveMaker.FileEntry.EntryKind.File)
								{
									if (0 == String.Compare(curname, v[i].Filename, true))
									{
										v[i].Rename(newName);
										break;
									}
								}

							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Works as an upsert on the cached parent listing: the size of the matching file is set,
		/// or a new file entry dated now with that size is added. Nothing changes if the parent
		/// listing is not cached.
		/// </summary>
		public void UpdateFileSizeInCache(string filePath, long size)
		{
			if (this.UseListingCache)
			{
				bool hit = false;
				string parentPath = filePath.Substring(0, filePath.LastIndexOf('/'));
				string curname = filePath.Substring(filePath.LastIndexOf('/') + 1);
				if (parentPath.Length == 0)
				{
					parentPath = "/";
				}
				lock (listingCache)
				{
					if (listingCache.ContainsKey(parentPath))
					{
						var v = listingCache[parentPath];
						for (int i = 0; i < v.Count; i++)
						{
							if (v[i].FileType == DriveMaker.FileEntry.EntryKind.File)
							{
								if (0 == String.Compare(curname, v[i].Filename, true))
								{
									v[i].SetSize(size);
									hit = true;
									break;
								}
							}

						}
						if (!hit)
						{
							var e = new DriveMaker.FileEntry(this.Client);
							e.SetDate(DateTime.Now);
							e.SetName(curname);
							e.SetSize(size);
							e.SetType(DriveMaker.FileEntry.EntryKind.File);
							e.SetPath(parentPath);
							v.Add(e);
						}

					}
				}
			}
		}
		/// <summary>
		/// Example: "doc.FNENC" counts as encrypted because the suffix test ignores case; null
		/// gives false.
		/// </summary>
		public bool IsEncryptedFileName(string name)
		{
			bool result = false;
			if (name != null)
			{
				if (name.EndsWith(FileNameEncryptionSuffix, StringComparison.InvariantCultureIgnoreCase))
				{
					result = true;
				}
			}
			return result;
		}
		/// <summary>
		/// Joins the two parts with exactly one slash: ("/a","b") and ("/a/","b") both give "/a/b".
		/// A null path throws on EndsWith.
		/// </summary>
		public string CombinePath(string path, string name)
		{
			string result = path;
			if (!result.EndsWith("/"))
			{
				result += "/";
			}
			result += name;
			return result;
		}
		/// <summary>
		/// Returns the text after the last slash, or an empty string when the path ends with '/'.
		/// Example: "/a/b" gives "b" and "/" gives "". A path with no slash gives n = -1, so the
		/// whole path is returned.
		/// </summary>
		public string GetFileName(string path)
		{
			string result = "";
			int n = path.LastIndexOf('/');
			if (n + 1 < path.Length)
			{
				result = path.Substring(n + 1);
			}
			return result;
		}
	}
}
