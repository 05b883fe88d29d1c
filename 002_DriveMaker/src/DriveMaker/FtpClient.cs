/*
 * Gives one FTP server a file-system style interface over FtpWebRequest: listing, sizing,
 * uploading, downloading, renaming and deleting, with local files opened through kernel32
 * CreateFileW on \\?\ extended paths. Remote names are resolved against CurrentDirectory and
 * BasePath, rewritten by BuildRequestUri onto Hostname:Port with escaped segments, and turned into
 * a configured request by GetRequest, which also throttles most calls through this instance's
 * one-second window of request times. Upload and Download retry from scratch only while no data
 * has moved; after a partial transfer they wait ReadWriteTimeoutSeconds plus 20 seconds and call
 * ResumeUpload or ResumeDownload, which continue from the remote or local size. AbortRequested,
 * set from outside, is checked during the resume waits and sampled by the upload and resume copy
 * loops, and Upload and Download delete their target when they finally fail.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Cache;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Threading;
using Win32ErrorHelper = ErrorLogging.NativeErrors;

namespace DriveMaker
{
    /// <summary>
    /// Holds connection settings, the remote working directory and per-instance request timing;
    /// Clone produces another instance on the same connection group and credentials.
    /// </summary>
    public class FtpClient
    {
        /// <summary>
        /// Passed to CreateFileW alongside FileAttributes.Normal as a hint that the file is read
        /// front to back.
        /// </summary>
        private const int FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000;
        /// <summary>
        /// Win32 code that OpenAppendStream checks after a failed open to decide whether to create
        /// the file instead.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 2;
        /// <summary>
        /// Set from another thread to ask a transfer to give up; volatile so polling loops read the
        /// current value. Upload, ResumeUpload and ResumeDownload sample it once per chunk, and
        /// both resume waits check it once per second.
        /// </summary>
        public volatile bool AbortRequested = false;
        public int RetryCount = 0;

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE, -1, on failure, which the callers here detect by comparing
        /// handle.ToInt64() with -1; SetLastError lets them read the Win32 error code afterwards.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static public extern IntPtr CreateFileW(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);
        /// <summary>
        /// The one-string extern and the two-argument public DeleteFile method below are overloads;
        /// a call with a single string reaches the kernel32 function, as DeleteLocalFile does.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DeleteFile(string fileName);
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// Returns nonzero on success and writes the 64-bit size into fileSize; GetLocalFileSize
        /// relies on that.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetFileSizeEx(IntPtr handle, ref Int64 fileSize);

        /// <summary>
        /// 4 MiB (4,194,304 bytes); sizes every transfer buffer and each request's ServicePoint
        /// receive buffer.
        /// </summary>
        public int BufferSize = 4194304;
        /// <summary>
        /// Copied onto every request except the SIZE request in GetFileSize, which turns it off
        /// because SIZE opens no data channel.
        /// </summary>
        public bool UsePassive = true;
        /// <summary>
        /// Passed to DirectoryListing when a listing comes back empty.
        /// </summary>
        protected bool ListDetailed = false;
        /// <summary>
        /// Also sets how long Upload and Download wait before each resume: with the default 240,
        /// that wait is 260 seconds.
        /// </summary>
        public int ReadWriteTimeoutSeconds = 4 * 60;  // # of seconds to wait for a timeout
        /// <summary>
        /// Converted to milliseconds for FtpWebRequest.Timeout, so the default gives 60,000 ms;
        /// Timeout below reads and writes this same field.
        /// </summary>
        public int TimeoutSeconds = 1 * 60;
        public int Timeout { get { return TimeoutSeconds; } set { TimeoutSeconds = value; } }
        /// <summary>
        /// QueueRequest waits only while more than this many requests fall in the last second, so
        /// up to one more than this value can start within any second.
        /// </summary>
        public int MaxRequestsPerSecond = 10; // max number of requests per second
        /// <summary>
        /// Decodes listing and reply text in GetResponseText.
        /// </summary>
        public System.Text.Encoding Encoding = System.Text.Encoding.UTF8;
        public int LastError = -1;
        /// <summary>
        /// When true, EncodePath escapes the listed reserved characters as ! plus two characters
        /// and DecodePathSegment reverses it; when false both return their input.
        /// </summary>
        public bool EncodePaths = false;
        /// <summary>
        /// Handed to DirectoryListing by GetListing and copied by Clone.
        /// </summary>
        protected string InitialDirectory = "";
        /// <summary>
        /// Copied onto each request; Upload, Download and ResumeDownload switch it off on a request
        /// after a failure.
        /// </summary>
        public bool KeepAlive = true;
        /// <summary>
        /// Chooses how GetFileSize asks: the FTP SIZE command when true, otherwise a search of the
        /// parent directory's listing.
        /// </summary>
        public bool UseSizeRequest = true;

        // times of the recent requests, used for throttling
        private List<DateTime> requestTimes = new List<DateTime>();

        /// <summary>
        /// Random per instance and copied by Clone, so a client and its clones share pooled
        /// connections in one group; Disconnect closes that whole group.
        /// </summary>
        private string connectionGroupName = Guid.NewGuid().ToString();
        /// <summary>
        /// Built lazily by GetCredentials and then reused for every request.
        /// </summary>
        private System.Net.NetworkCredential credentials = null;
        /// <summary>
        /// No-cache policy applied to each request and also installed as
        /// FtpWebRequest.DefaultCachePolicy by GetRequest.
        /// </summary>
        private HttpRequestCachePolicy cachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
        /// <summary>
        /// Keeps GetRequest from reinstalling the process-wide certificate callback; Clone copies
        /// it.
        /// </summary>
        private bool certificateCallbackSet = false;
        /// <summary>
        /// Written by GetDirectoryUri and read by GetListing to tell DirectoryListing which
        /// directory the listing text describes.
        /// </summary>
        private string lastListedDirectory = "";
        private string host;
        /// <summary>
        /// The Username getter maps an empty value to anonymous; a null value passes through
        /// unchanged.
        /// </summary>
        private string userName;  // blank should be anonymous
        private string password;
        private bool enableSsl = false;
        private int port = 21;
        /// <summary>
        /// Kept as set; the CurrentDirectory getter adds the trailing slash.
        /// </summary>
        private string currentDirectory = "/";
        /// <summary>
        /// Path prefix from the constructor URI, inserted between Hostname and every remote path;
        /// empty when the URI names only the root.
        /// </summary>
        public string BasePath = "";
        /// <summary>
        /// Must be set before any error is logged, since LogException calls it without a null
        /// check.
        /// </summary>
        public SiteLogger Logger;

        /// <summary>
        /// Leaves host unset, so Hostname must be assigned before requests are made; Disconnect
        /// does nothing while host is empty.
        /// </summary>
        public FtpClient(bool listDetailed, string initialDirectory)
        {
            this.ListDetailed = listDetailed;
            InitialDirectory = initialDirectory;
        }

        public FtpClient(string Hostname, bool listDetailed, string initialDirectory)
        {
            System.Uri uri = new System.Uri(Hostname);
            Port = 21;
            if (!uri.IsDefaultPort) { Port = uri.Port; }
            host = uri.Host;
            BasePath = (uri.LocalPath + uri.Fragment) != "/" ? uri.LocalPath + uri.Fragment : "";

            this.ListDetailed = listDetailed;
            InitialDirectory = initialDirectory;
        }

        /// <summary>
        /// Same URI parsing as the constructor above, plus the login; an empty Username later
        /// becomes anonymous.
        /// </summary>
        public FtpClient(string Hostname, string Username, string Password, bool listDetailed, string initialDirectory)
        {
            System.Uri uri = new Uri(Hostname);
            Port = 21; // default port
            if (!uri.IsDefaultPort) { Port = uri.Port; }
            host = uri.Host;
            userName = Username;
            password = Password;
            BasePath = (uri.LocalPath + uri.Fragment) != "/" ? uri.LocalPath + uri.Fragment : "";

            this.ListDetailed = listDetailed;
            InitialDirectory = initialDirectory;
        }
        /// <summary>
        /// Prefers the server's own status text for FtpWebResponse failures, flattened to one line
        /// by turning newlines into ", ", and falls back to ExceptionFormatter's full text for any
        /// other exception or an empty status; a null exception logs nothing.
        /// </summary>
        public void LogException(Exception exception)
        {
            if (exception != null)
            {
                bool useDetails = true;
                if (exception is System.Net.WebException && ((System.Net.WebException)exception).Response != null && ((System.Net.WebException)exception).Response is System.Net.FtpWebResponse)
                {
                    string statusDescription = ((System.Net.FtpWebResponse)((System.Net.WebException)exception).Response).StatusDescription;
                    if (statusDescription != null && statusDescription.Length > 0)
                    {
                        Logger.Log(statusDescription.Replace("\n", ", "));
                        useDetails = false;
                    }
                }
                if (useDetails)
                {
                    ExceptionFormatter formatter = new ExceptionFormatter();
                    string message = formatter.BuildLogText(ref exception);
                    Logger.Log("Error details: " + message);
                }
            }
        }

        // directories must end with / since no wildcards
        public List<string> ListDirectory(string directory)
        {
            // The slash is appended so the URI names a directory for NLST; a null directory is
            // passed on unchanged.
            if (directory != null && !directory.EndsWith("/")) { directory += "/"; }
            FtpWebRequest request = GetRequest(GetDirectoryUri(directory));
            request.UseBinary = true;
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            string listing = GetResponseText(request);

            // Example: "a\r\nb\r\n" becomes "a\rb\r", loses the trailing \r and splits into a and
            // b; an empty reply gives a list holding one empty string.
            listing = listing.Replace("\r\n", "\r").TrimEnd('\r');
            List<string> result = new List<string>();
            result.AddRange(listing.Split('\r'));
            return result;
        }

        // directories must end with / since no wildcards
        public bool DirectoryExists(string directory)
        {
            // Any failure, including a lost connection, counts as not existing; only a successful
            // NLST proves existence.
            bool exists = false;
            try
            {
                if (directory != null && !directory.EndsWith("/")) { directory += "/"; }
                FtpWebRequest request = GetRequest(GetDirectoryUri(directory));
                request.UseBinary = false;
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                GetResponseText(request);
                exists = true;
            }
            catch (Exception)
            {
            }
            return exists;
        }

        // returns the present working directory
        public string GetWorkingDirectory()
        {
            // Returns an empty string when the request fails or the reply code is outside 200–299.
            string result = "";
            try
            {
                // An empty URI is rebuilt by BuildRequestUri into Hostname:Port with no path.
                System.Net.FtpWebRequest request = GetRequest("");
                request.UseBinary = false;
                request.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();
                if ((int)response.StatusCode >= 200 && (int)response.StatusCode <= 299)
                {
                    string description = response.StatusDescription;
                    // PWD replies put the path in quotes, so 257 "/pub" is current directory
                    // yields /pub; a reply with no quotes is returned whole.
                    int pos = description.IndexOf('\"');
                    if (pos > 0)
                    {
                        description = description.Substring(pos + 1);
                        pos = description.IndexOf('\"');
                        if (pos > 0) { description = description.Substring(0, pos); }
                    }
                    result = description;
                }
                response.Close();
            }
            catch (Exception)
            {
            }
            return result;
        }

        public DirectoryListing GetListing(string dir)
        {
            // Up to four LIST attempts, 500 ms apart; a ConnectFailure is rethrown at once without
            // retrying, and the fourth failure is rethrown.
            bool retry;
            int attempt = 0;
            string listing = "";
            string directoryUri;
            do
            {
                attempt++;
                retry = false;
                directoryUri = GetDirectoryUri(dir);
                // GetDirectoryUri never returns null, so directoryUri always ends with a slash
                // after this line.
                if (directoryUri != null && !directoryUri.EndsWith("/")) { directoryUri += "/"; }
                System.Net.FtpWebRequest request = GetRequest(directoryUri);
                request.UseBinary = true;
                request.Method = System.Net.WebRequestMethods.Ftp.ListDirectoryDetails;

                try
                {
                    listing = GetResponseText(request);
                }
                catch (Exception ex)
                {
                    // propagate failure to connect
                    if (ex is System.Net.WebException && ((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ConnectFailure) { throw; }

                    try
                    {
                        if (attempt < 4)
                        {
                            retry = true;
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }
                    }
                    catch { }
                    throw;
                }
            }
            while (retry);

            // Normalizes CRLF to CR and drops the trailing terminator before the text is handed to
            // DirectoryListing.
            listing = listing.Replace("\r\n", "\r").TrimEnd('\r');
            // Because directoryUri ends with a slash, the text after its last slash is empty, so
            // this branch matches only an empty listing and returns the DirectoryListing built
            // from the client settings instead of parsed text.
            if (directoryUri.LastIndexOf('/') >= 0)
            {
                string lastSegment = directoryUri.Substring(directoryUri.LastIndexOf('/') + 1);
                if (lastSegment == listing) { return new DirectoryListing(this, ListDetailed, InitialDirectory); }
            }
            // lastListedDirectory was recorded by GetDirectoryUri during the last attempt. It is
            // instance state, so one instance should list only one directory at a time.
            return new DirectoryListing(listing, lastListedDirectory, this);
        }

        /// <summary>
        /// Same as GetListing.
        /// </summary>
        public DirectoryListing ReadDirectory(string dir) { return GetListing(dir); }

        /// <summary>
        /// Returns bare Filename values, not full paths, of the entries GetFileEntries yields.
        /// </summary>
        public List<string> GetFiles(string directory)
        {
            List<string> result = new List<string>();
            DirectoryListing listing = GetListing(directory);
            foreach (DriveEntryInfo entry in listing.GetFileEntries())
            {
                result.Add(entry.Filename);
            }
            return result;
        }

        /// <summary>
        /// Returns the Filename of each entry from GetFileEntries, as GetFiles does.
        /// </summary>
        public List<string> GetFileNames(string directory)
        {
            List<string> result = new List<string>();
            DirectoryListing listing = GetListing(directory);
            foreach (DriveEntryInfo entry in listing.GetFileEntries())
            {
                result.Add(entry.Filename);
            }
            return result;
        }


        /// <summary>
        /// Turns a local path into \\?\ form: C:\dir\f becomes \\?\C:\dir\f and \\server\share\f
        /// becomes \\?\UNC\server\share\f. An already-prefixed path keeps its prefix and only has
        /// doubled backslashes after the first character collapsed, so applying this twice gives
        /// the same result.
        /// </summary>
        protected string ToExtendedPath(string fileName)
        {
            if (fileName.StartsWith(@"\\?\") == false)
            {
                if (fileName.StartsWith(@"\\"))
                {
                    // For a UNC path the leading pair is kept by collapsing doubles only after the
                    // first character: \\srv\\a becomes \\srv\a.
                    fileName = @"\" + fileName.Substring(1).Replace(@"\\", @"\");
                }
                else { fileName = fileName.Replace(@"\\", @"\"); }

                if (fileName.StartsWith(@"\\"))
                {
                    fileName = @"\\?\UNC" + fileName.Substring(1);
                }
                else
                {
                    fileName = @"\\?\" + fileName;
                }
            }
            else
            {
                fileName = @"\" + fileName.Substring(1).Replace(@"\\", @"\");
            }
            return fileName;
        }

        // fileName MUST include complete path
        public bool Upload(string fileName, string sourceFolder, string targetName, bool logErrors, out bool aborted)
        {
            aborted = false;

            return Upload(ToExtendedPath(fileName), targetName, logErrors, out aborted);
        }

        /// <summary>
        /// Opens an existing file through CreateFileW, passing the managed FileAccess, FileShare
        /// and FileMode values as the raw Win32 arguments; FileMode.Open has the value of
        /// OPEN_EXISTING. Failure throws NetworkDriveException carrying the Win32 error code.
        /// </summary>
        protected System.IO.FileStream OpenReadStream(string fileName, System.IO.FileShare share)
        {
            IntPtr handle = CreateFileW(fileName, (uint)(FileAccess.Read), (uint)share, IntPtr.Zero, (uint)FileMode.Open, (uint)((int)FileAttributes.Normal | FILE_FLAG_SEQUENTIAL_SCAN), IntPtr.Zero);
            if (handle.ToInt64() == -1)
            {
                throw new NetworkDriveException(Marshal.GetLastWin32Error(), "Failed to Open File: " + Win32ErrorHelper.GetLastErrorMessage());
            }
            return new System.IO.FileStream(handle, FileAccess.Read);
        }

        // returns false if transfer failed
        protected bool Upload(string fileName, string targetName, bool logErrors, out bool aborted)
        {
            // started means the local file opened; dataSent is set after the first Read, even one
            // that returns nothing. Together they decide whether a failure is retried from
            // scratch, resumed, or given up.
            bool started = false;
            aborted = false;
            bool dataSent = false;
            bool succeeded = false;
            long bytesSent = 0;
            int attempt = 0;

            string targetFile;
            // Target rules: blank uses CurrentDirectory plus the local file name, a name with a
            // slash is absolute from the root, anything else is relative to CurrentDirectory.
            // Example: CurrentDirectory /docs/ and target a.txt give /docs/a.txt.
            if (targetName.Trim() == "")
            {
                targetFile = this.CurrentDirectory + System.IO.Path.GetFileName(fileName);
            }
            else if (targetName.Contains("/"))
            {
                targetFile = EnsureLeadingSlash(targetName);
            }
            else
            {
                targetFile = CurrentDirectory + targetName;
            }
            string remoteUri = Hostname + BasePath + targetFile;
            // Throws before any request when the local file cannot be opened to read its size.
            long fileSize = GetLocalFileSize(fileName);
            // retry while the transfer started but nothing has been sent
            do
            {
                attempt += 1;

                // Each attempt gets a new request, since an FtpWebRequest serves only one command.
                FtpWebRequest request = GetRequest(remoteUri);
                try
                {
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.UseBinary = true;
                    fileSize = GetLocalFileSize(fileName);
                    // ContentLength comes from a fresh size read on every attempt.
                    request.ContentLength = fileSize;
                    if (fileSize == 0) { fileSize = 1; }

                    int buffLength = BufferSize;
                    byte[] buff = new byte[buffLength];

                    int contentLen;
                    bool stopRequested = false;
                    int chunkCount = 0;

                    // A failed open here goes to the outer catch while dataSent is still false, so
                    // the exception leaves Upload.
                    System.IO.Stream localStream = OpenReadStream(fileName, System.IO.FileShare.Read);
                    try
                    {
                        // transfer has started
                        started = true;
                        // Failures opening or writing the request stream are logged when asked and
                        // become succeeded = false; the retry loop below decides what follows.
                        try
                        {
                            System.IO.Stream requestStream = request.GetRequestStream();
                            try
                            {
                                do
                                {
                                    // read file in buffer-sized blocks
                                    contentLen = localStream.Read(buff, 0, buffLength);

                                    // pass a chunk to the FTP site
                                    if (contentLen > 0) { requestStream.Write(buff, 0, contentLen); }
                                    // dataSent becomes true once the first Read returns, so after
                                    // a request stream opens and one read completes, this loop no
                                    // longer restarts from the beginning.
                                    dataSent = true;
                                    bytesSent += contentLen;
                                    // Records the latest abort request for the retry conditions;
                                    // the copy itself runs until Read returns 0.
                                    aborted = AbortRequested;
                                    chunkCount += 1;
                                } while (contentLen > 0 && !stopRequested);

                                requestStream.Close();
                                requestStream.Dispose();
                            }
                            finally
                            {
                                if (requestStream != null) requestStream.Dispose();
                            }

                            succeeded = !stopRequested;
                        }
                        catch (Exception ex)
                        {
                            if (logErrors) { LogException(ex); }
                            succeeded = false;
                        }
                    }
                    finally
                    {
                        try
                        {
                            localStream.Close();
                            localStream.Dispose();
                        }
                        catch { }
                    }

                    if (stopRequested)
                    {
                        // don't leave an unfinished file
                        try
                        {
                            request.KeepAlive = false;
                            request.GetResponse().Close();
                        }
                        catch { }
                        try
                        {
                            DeleteRemoteFile(targetFile, false);
                        }
                        catch { }
                    }

                    buff = null;
                }
                catch (Exception _ex)
                {
                    // Reached when opening the request or the local file fails; the response is
                    // requested and closed with KeepAlive off so the connection is not kept, and
                    // the error is rethrown only when nothing was sent.
                    succeeded = false;
                    // ensure any socket resources are free.
                    try
                    {
                        request.KeepAlive = false;
                        request.GetResponse().Close();
                    }
                    catch { }

                    if (!dataSent) { throw _ex; }
                }

                try
                {
                    // Collects the server's final reply for this attempt; errors are ignored and
                    // leave succeeded as already decided.
                    request.GetResponse().Close();
                }
                catch { }

                // Restarts only while the attempt got as far as opening the local file but sent
                // nothing and was not aborted: up to 30 attempts, one second apart.
                if (!succeeded) { if (started && attempt < 30 && !dataSent && !aborted) { System.Threading.Thread.Sleep(1000); } }
            }
            while (!succeeded && started && attempt < 30 && !dataSent && !aborted);

            if (!succeeded)
            {
                // After a partial send, waits ReadWriteTimeoutSeconds + 20 seconds (260 with
                // defaults) before each ResumeUpload, checking AbortRequested once a second.
                if (dataSent && !aborted)
                {
                    int maxTry = 30;
                    int failedTries = 0;
                    do
                    {
                        bool waitAborted = false;
                        for (int k = (ReadWriteTimeoutSeconds + 20), j = 0; !waitAborted && j < k; j++)
                        {
                            if (!waitAborted) { System.Threading.Thread.Sleep(1000); aborted = waitAborted = AbortRequested; }
                        }
                        if (waitAborted) { succeeded = false; break; }

                        try
                        {
                            succeeded = ResumeUpload(fileName, targetName, logErrors, out dataSent, out bytesSent, out aborted);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                            succeeded = false;
                        }
                        if (succeeded) { break; }
                        // A resume that wrote data resets the count, so only consecutive resumes
                        // that wrote nothing are limited; the loop quits after 31 of those in a
                        // row.
                        if (dataSent) { failedTries = 0; }
                        failedTries += 1;
                    }
                    while (failedTries <= maxTry && !aborted);
                }
            }

            // delete file if the destination has incomplete data
            if (!succeeded) { try { DeleteRemoteFile(targetFile, false); } catch { } }

            return succeeded;
        }

        /// <summary>
        /// FileMode.CreateNew fails when the file exists, which is why Download deletes a partial
        /// file before each fresh retry.
        /// </summary>
        protected System.IO.FileStream CreateWriteStream(string fileName)
        {
            // 128 FILE_ATTRIBUTE_NORMAL
            // 1 CREATE_NEW
            // 1 FILE_SHARE_READ

            IntPtr handle = CreateFileW(ToExtendedPath(fileName), (uint)(FileAccess.Write), (uint)FileShare.Read, IntPtr.Zero, (uint)FileMode.CreateNew, (uint)(FileAttributes.Normal), IntPtr.Zero);
            if (handle.ToInt64() == -1)
            {
                throw new NetworkDriveException(Marshal.GetLastWin32Error(), "Failed to create file: " + Win32ErrorHelper.GetLastErrorMessage());
            }

            return new System.IO.FileStream(handle, FileAccess.Write);
        }

        // if sourceName does not contain "/", CurrentDirectory is prepended
        public bool Download(string sourceName, string targetName, bool logErrors, out bool aborted)
        {
            bool succeeded = false;
            bool stopRequested = false;
            bool dataReceived = false;
            long bytesReceived = 0;
            aborted = false;
            byte[] buffer = new byte[BufferSize];
            bool transferStarted = false;
            int attempt = 0;

            // A blank name throws before any request; otherwise the name resolves like Upload's
            // target, without the local-name fallback.
            if (sourceName.Trim() == "") { throw new System.ApplicationException("File not specified"); }
            string sourceFile;
            if (sourceName.Contains("/"))
            {
                sourceFile = EnsureLeadingSlash(sourceName);
            }
            else
            {
                sourceFile = CurrentDirectory + sourceName;
            }
            string remoteUri = Hostname + BasePath + sourceFile;

            // if zero-length file is received, probably connectivity was lost
            do
            {
                // Each of up to 27 attempts builds a new request.
                FtpWebRequest request = GetRequest(remoteUri);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                int chunkCount = 0;

                transferStarted = false;
                attempt += 1;
                try
                {
                    // transferStarted turns true only once the server's data stream is open, so
                    // failures to connect or to be served leave it false.
                    using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
                    {
                        try
                        {
                            using (System.IO.Stream responseStream = response.GetResponseStream())
                            {
                                // transfer has started
                                transferStarted = true;
                                try
                                {
                                    // targetName is made extended here and again inside
                                    // CreateWriteStream; ToExtendedPath returns an
                                    // already-prefixed path as it is, so both calls give the same
                                    // path.
                                    using (System.IO.FileStream localStream = CreateWriteStream(ToExtendedPath(targetName)))
                                    {
                                        try
                                        {
                                            int bytesRead;
                                            do
                                            {
                                                // read file in buffer-sized blocks.
                                                bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                                bytesReceived += bytesRead;

                                                localStream.Write(buffer, 0, bytesRead);
                                                dataReceived = true;
                                                chunkCount += 1;
                                            } while (bytesRead != 0 && !stopRequested);

                                            responseStream.Close();
                                            localStream.Flush();
                                            localStream.Close();
                                            localStream.Dispose();
                                            succeeded = !stopRequested;
                                        }
                                        catch (Exception)
                                        {
                                            // Closes both streams and the response and marks the
                                            // request not to keep its connection, then rethrows to
                                            // the outer catch so the retry logic runs.
                                            try
                                            {
                                                succeeded = false;
                                            }
                                            catch { }
                                            try
                                            {
                                                localStream.Close();
                                            }
                                            catch { }
                                            try
                                            {
                                                localStream.Dispose();
                                            }
                                            catch { }
                                            try
                                            {
                                                responseStream.Close();
                                                responseStream.Dispose();
                                            }
                                            catch { }
                                            try
                                            {
                                                response.Close();
                                            }
                                            catch { }
                                            try
                                            {
                                                request.KeepAlive = false;
                                            }
                                            catch { }
                                            throw;
                                        }
                                    }
                                }
                                finally { }

                                responseStream.Close();
                                responseStream.Dispose();
                            }
                        }
                        finally { }

                        response.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Only logs while nothing has arrived; failures after data arrived are handled
                    // by the resume phase below.
                    if (!dataReceived) { LogException(ex); }
                    succeeded = false;
                }

                if (!stopRequested && !succeeded)
                {
                    // Restarts only when no bytes arrived or the data stream never opened: the
                    // partial local file is deleted because CreateWriteStream will not open an
                    // existing file, then the loop waits 10 seconds.
                    if (bytesReceived == 0 || !transferStarted)
                    {
                        if (attempt < 27)
                        {
                            // ensure that no downloaded data is included in file
                            try
                            {
                                DeleteLocalFile(targetName);
                            }
                            catch { }
                            System.Threading.Thread.Sleep(10000);
                        }
                    }
                }

                // don't retry if data sent
                if (bytesReceived != 0) {
                    if (transferStarted) {
                        break;
                    }
                }
            }
            while (!stopRequested && !succeeded && attempt < 27);

            buffer = null;

            if (!succeeded)
            {
                if (!aborted)
                {
                    if (dataReceived)
                    {
                        // Same wait-and-resume scheme as Upload: ReadWriteTimeoutSeconds + 20
                        // seconds between ResumeDownload calls, a reset of the failure count
                        // whenever a call completed a read from the server, and an exit after 31
                        // consecutive calls that read nothing.
                        int maxTry = 30;
                        int failedTries = 0;
                        do
                        {
                            // a synchronous retry loop that sleeps for the time interval corresponding to timeout minutes.
                            bool waitAborted = false;
                            for (int k = (ReadWriteTimeoutSeconds + 20), j = 0; !waitAborted && j < k; j++)
                            {
                                // the thread sleeps to allow parent thread to cancel
                                if (!waitAborted) { System.Threading.Thread.Sleep(1000); aborted = waitAborted = AbortRequested; }
                            }
                            if (waitAborted) {
                                succeeded = false;
                                break;
                            }

                            try
                            {
                                succeeded = ResumeDownload(sourceName, targetName, out dataReceived, out bytesReceived, out aborted);
                            }
                            catch (Exception ex)
                            {
                                // Logs only on the last allowed try, when failedTries has reached
                                // 30, so earlier failures stay quiet.
                                if (failedTries == maxTry) { LogException(ex); }
                                succeeded = false;
                            }
                            if (succeeded) { break; }
                            if (dataReceived) { failedTries = 0; }
                            failedTries += 1;
                        }
                        while (failedTries <= maxTry && !aborted);
                    }
                }
            }

            // delete file if the destination has incomplete data
            if (!succeeded) { try { DeleteLocalFile(targetName); } catch { } }

            return succeeded;
        }

        /// <summary>
        /// DeleteFileW returns nonzero on success; on failure this throws with the Win32 message,
        /// and callers that only tidy up swallow that.
        /// </summary>
        protected void DeleteLocalFile(string fileName)
        {
            bool deleted = DeleteFile(ToExtendedPath(fileName)) != 0;
            if (!deleted)
            {
                throw new System.Exception("Failed deleting file: " + fileName + ", error: " + Win32ErrorHelper.GetLastErrorMessage());
            }
        }


        // for remote file management use a System.Net.FtpWebRequest
        public FtpTransfer OpenRead(string sourceName)
        {
            // Up to three attempts, 500 ms apart, on SystemException; after the third the
            // exception propagates. On success the caller receives the request, its response and
            // the open data stream, and is left to close them.
            int attempt = 0;
            FtpTransfer transfer = null;
            for (; ; )
            {
                ++attempt;
                transfer = new FtpTransfer();

                if (sourceName.Trim() == "") { throw new System.ApplicationException("File not specified"); }
                string sourceFile;
                if (sourceName.Contains("/"))
                {
                    sourceFile = EnsureLeadingSlash(sourceName);
                }
                else
                {
                    sourceFile = CurrentDirectory + sourceName;
                }
                string URI = Hostname + BasePath + sourceFile;
                transfer.Request = GetRequest(URI);
                transfer.Request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                transfer.Request.UseBinary = true;
                try
                {
                    System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)transfer.Request.GetResponse();
                    transfer.Response = response;
                    transfer.DataStream = response.GetResponseStream();
                }
                catch (SystemException ex)
                {
                    // Requests and closes the response so a failed attempt's response is closed
                    // before the next attempt.
                    try { transfer.Request.GetResponse().Close(); } catch { }
                    if (ex != null && ex.Message != null && attempt < 3) { System.Threading.Thread.Sleep(500); }
                    else { throw; }
                    continue;
                }
                catch (Exception)
                {
                    throw;
                }
                break;
            }
            return transfer;
        }

        // for remote file management use a System.Net.FtpWebRequest
        public FtpTransfer OpenWrite(string targetName)
        {
            // Same three-attempt retry as OpenRead, but returns the upload request stream;
            // Response stays null because FtpWebRequest yields an upload's reply only from
            // GetResponse after the stream is written and closed.
            FtpTransfer transfer = null;
            int attempt = 0;
            for (; ; )
            {
                ++attempt;
                transfer = new FtpTransfer();

                if (targetName.Trim() == "") { throw new System.ApplicationException("File not specified"); }
                string targetFile;
                if (targetName.Contains("/"))
                {
                    targetFile = EnsureLeadingSlash(targetName);
                }
                else
                {
                    targetFile = CurrentDirectory + targetName;
                }
                string remoteUri = Hostname + BasePath + targetFile;
                try
                {
                    transfer.Request = GetRequest(remoteUri);
                    transfer.Request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
                    transfer.Request.UseBinary = true;
                    transfer.Response = null;
                    transfer.DataStream = transfer.Request.GetRequestStream();
                }
                catch (SystemException ex)
                {
                    try { transfer.Request.GetResponse().Close(); } catch { }
                    if (ex != null && ex.Message != null && attempt < 3) { System.Threading.Thread.Sleep(500); }
                    else { throw; }
                    continue;
                }
                catch (Exception)
                {
                    throw;
                }
                break;
            }
            return transfer;
        }

        protected System.IO.FileStream OpenAppendStream(string fileName)
        {
            // Opens the file for writing at its end, creating it when the open failed with
            // ERROR_FILE_NOT_FOUND; any other open error, or a failed create, throws
            // NetworkDriveException.
            FileStream stream = null;
            bool opened = false;
            IntPtr handle = IntPtr.Zero;
            try
            {
                // 128 FILE_ATTRIBUTE_NORMAL
                // 3 OPEN_EXISTING
                // 1 FILE_SHARE_READ
                handle = CreateFileW(ToExtendedPath(fileName), (uint)(FileAccess.Write), (uint)FileShare.Read, IntPtr.Zero, (uint)FileMode.Open, (uint)(FileAttributes.Normal), IntPtr.Zero);
                if (handle.ToInt64() != -1) { opened = true; }
            }
            catch { }
            if (!opened) {
                // GetLastWin32Error still holds the code from the first CreateFileW call here.
                if (Marshal.GetLastWin32Error() == ERROR_FILE_NOT_FOUND)
                {
                    handle = CreateFileW(ToExtendedPath(fileName), (uint)(FileAccess.Write), (uint)FileShare.Read, IntPtr.Zero, (uint)FileMode.CreateNew, (uint)(FileAttributes.Normal), IntPtr.Zero);
                }
            }

            if (handle.ToInt64() == -1)
            {
                throw new NetworkDriveException(Marshal.GetLastWin32Error(), "Failed to open or create file: " + Win32ErrorHelper.GetLastErrorMessage());
            }
            stream = new System.IO.FileStream(handle, FileAccess.Write);
            // Positions at the end so every write appends to the bytes already on disk.
            stream.Position = stream.Length;

            return stream;
        }

        // returns false if failed
        // assumes that the directory has already been created
        protected bool ResumeDownload(string sourceName, string targetName, out bool dataReceived, out long bytesReceived, out bool aborted)
        {
            // Resumes by asking the server to start at the local file's current length and
            // appending from there. Errors before the copy begins, such as a missing local file or
            // a rejected request, are rethrown; errors during the copy return false.
            bytesReceived = 0L;
            bool succeeded = false;
            bool stopRequested = false;
            aborted = false;
            dataReceived = false;

            if (sourceName.Trim() == "") { throw new System.ApplicationException("File not specified"); }
            string sourceFile;
            if (sourceName.Contains("/"))
            {
                sourceFile = EnsureLeadingSlash(sourceName);
            }
            else
            {
                sourceFile = CurrentDirectory + sourceName;
            }
            string remoteUri = Hostname + BasePath + sourceFile;
            FtpWebRequest request = GetRequest(remoteUri);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.UseBinary = true;

            // continue reading where the failed read stopped.
            long localSize = GetLocalFileSize(targetName);
            // ContentOffset makes the request start at localSize; with 3,000,000 bytes on disk the
            // server sends from offset 3,000,000 and the data is appended.
            bytesReceived = request.ContentOffset = localSize;

            int chunkCount = 0;
            byte[] buffer = new byte[BufferSize];

            try
            {
                using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
                {
                    using (System.IO.Stream responseStream = response.GetResponseStream())
                    {
                        using (System.IO.FileStream localStream = OpenAppendStream(targetName))
                        {
                            try
                            {
                                long prevEnd = localStream.Length;
                                // bytesReceived counts the whole file, starting from the length on
                                // disk rather than from zero.
                                bytesReceived = prevEnd;

                                int bytesRead;
                                do
                                {
                                    // read file in buffer-sized blocks.
                                    bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                    bytesReceived = (prevEnd = prevEnd + bytesRead);

                                    localStream.Write(buffer, 0, bytesRead);
                                    dataReceived = true;
                                    aborted = AbortRequested;
                                    chunkCount += 1;
                                } while (bytesRead != 0 && !stopRequested);

                                responseStream.Close();
                                localStream.Flush();
                                localStream.Close();
                                localStream.Dispose();
                                succeeded = !stopRequested;
                            }
                            catch (Exception)
                            {
                                succeeded = false;
                            }
                        }

                        responseStream.Close();
                        responseStream.Dispose();
                    }

                    response.Close();
                }
            }
            catch (Exception)
            {
                buffer = null;
                succeeded = false;

                // KeepAlive is turned off so this request's connection is not kept for reuse after
                // the failure.
                try { request.KeepAlive = false; } catch { }
                throw;
            }

            buffer = null;

            return succeeded;
        }

        protected long GetLocalFileSize(string fileName)
        {
            // Opens the file with read access and shared reads only to ask for its 64-bit size,
            // then closes the handle; a failure to open or to query throws a Win32 exception, so
            // -1 is never returned.
            long size = -1;

            IntPtr handle = CreateFileW(ToExtendedPath(fileName), (uint)FileAccess.Read, (uint)FileShare.Read, IntPtr.Zero, (uint)FileMode.Open, (uint)(FileAttributes.Normal), IntPtr.Zero);

            if (handle.ToInt64() != -1)
            {
                try
                {
                    Int64 fileSize = 0;
                    if (GetFileSizeEx(handle, ref fileSize) != 0) { size = fileSize; }
                    else
                    {
                        try { CloseHandle(handle); } catch { }
                        throw Win32ErrorHelper.CreateWin32Exception();
                    }
                }
                catch (Exception ex)
                {
                    CloseHandle(handle);
                    throw ex;
                }
                CloseHandle(handle);
            }
            else { var error = Win32ErrorHelper.CreateWin32Exception(); CloseHandle(handle); throw error; }
            return size;
        }

        // assumes that the directory has already been created
        // if targetName == "" then the target is CurrentDirectory + Path.GetFileName(localFile)
        protected bool ResumeUpload(string localFile, string targetName, bool logErrors, out bool dataSent, out long bytesSent, out bool aborted)
        {
            // Continues an upload with APPE: asks the server for the remote size, seeks the local
            // file to that offset and sends only the rest. Example: a 10,485,760-byte file with
            // 4,194,304 bytes on the server gets ContentLength 6,291,456 and is read from offset
            // 4,194,304.
            bool succeeded = false;
            dataSent = false;
            bytesSent = 0L;
            aborted = false;

            string targetFile;
            if (targetName.Trim() == "")
            {
                targetFile = this.CurrentDirectory + System.IO.Path.GetFileName(localFile);
            }
            else if (targetName.Contains("/"))
            {
                targetFile = EnsureLeadingSlash(targetName);
            }
            else
            {
                targetFile = CurrentDirectory + targetName;
            }

            // GetFileSize throws when the remote file cannot be sized, which ends this call with
            // an exception before the append request is made.
            long remoteSize = GetFileSize(targetFile);
            string remoteUri = Hostname + BasePath + targetFile;
            System.Net.FtpWebRequest request = GetRequest(remoteUri);
            request.Method = System.Net.WebRequestMethods.Ftp.AppendFile;
            request.UseBinary = true;

            long localSize = GetLocalFileSize(localFile);
            request.ContentLength = localSize - remoteSize;

            int bufferSize = BufferSize;
            byte[] buffer = new byte[bufferSize];

            try
            {
                long fileSize = localSize;
                if (fileSize == 0) { fileSize = 1; }
                long totalSent = 0;
                bool stopRequested = false;
                int chunkCount = 0;

                int contentLen;
                System.IO.Stream localStream = OpenReadStream(localFile, System.IO.FileShare.Read);
                try
                {
                    // bytesSent starts at the remote size so it reports progress through the whole
                    // file.
                    bytesSent = totalSent = remoteSize;
                    localStream.Seek(remoteSize, SeekOrigin.Begin);
                    using (System.IO.Stream requestStream = request.GetRequestStream())
                    {
                        do
                        {
                            contentLen = localStream.Read(buffer, 0, bufferSize);

                            // pass a chunk to the FTP site
                            requestStream.Write(buffer, 0, contentLen);
                            dataSent = true;
                            totalSent += contentLen;
                            bytesSent = totalSent;
                            aborted = AbortRequested;
                            chunkCount += 1;
                        } while (contentLen > 0 && !stopRequested);

                        requestStream.Close();
                        requestStream.Dispose();
                    }

                    succeeded = !stopRequested;
                }
                catch (Exception _ex)
                {
                    // Copy failures are logged when asked and return false; failures before the
                    // local file opens are rethrown below.
                    if (logErrors) { LogException(_ex); }
                    succeeded = false;
                }
                finally
                {
                    try
                    {
                        localStream.Close();
                        localStream.Dispose();
                    }
                    catch { }
                }

                if (stopRequested)
                {
                    // don't leave an unfinished file
                    try { DeleteRemoteFile(targetFile, false); } catch { }
                }

                buffer = null;

                try
                {
                    request.GetResponse().Close();
                }
                catch { }
            }
            catch (Exception _ex)
            {
                // throw it on so the caller knows that there was a problem
                succeeded = false;
                // ensure any socket resources are free.
                try
                {
                    request.KeepAlive = false;
                }
                catch { }
                throw _ex;
            }
            return succeeded;
        }

        public bool DeleteRemoteFile(string filename, bool log)
        {
            // Deletes a remote file with up to three attempts, 500 ms apart, when the failure is
            // an UnknownError status or a 500 command-syntax reply. Any other failure returns
            // false, logged when log is true.
            bool retry;
            int attempt = 0;
            do
            {
                attempt += 1;
                retry = false;

                string remoteUri = Hostname + BasePath + this.GetFullPath(filename);
                // throttle is false, so deletes skip QueueRequest and are not counted in the
                // request window.
                System.Net.FtpWebRequest request = GetRequest(remoteUri, false);
                request.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;

                try
                {
                    GetResponseText(request);
                }
                catch (Exception ex)
                {
                    // ignore error if it was successful
                    try
                    {
                        // A protocol-violation error whose reply code is still 250 (FileActionOK)
                        // means the file was deleted, so it counts as success; the casts sit in a
                        // try so other exception types fall through.
                        if (ex is System.Net.WebException && ((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ServerProtocolViolation && ((System.Net.FtpWebResponse)((System.Net.WebException)ex).Response).StatusCode == System.Net.FtpStatusCode.FileActionOK)
                        {
                            return true;
                        }
                    }
                    catch { }

                    // check to see if it is a time-out
                    if (attempt < 3)
                    {
                        try
                        {
                            // The casts throw for non-WebException errors or a missing response,
                            // and the catch then turns retry off.
                            if (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.UnknownError)
                            {
                                retry = true;
                                System.Threading.Thread.Sleep(500);
                            }
                            else if (((System.Net.FtpWebResponse)((System.Net.WebException)ex).Response).StatusCode == System.Net.FtpStatusCode.CommandSyntaxError)
                            {
                                System.Threading.Thread.Sleep(500);
                                retry = true;
                            }
                        }
                        catch { retry = false; }
                    }
                    if (!retry)
                    {
                        if (log) { LogException(ex); }
                        return false;
                    }
                    continue;
                }
                break;
            } while (retry);

            return true;
        }

        /// <summary>
        /// Deletes a remote file; the one-argument extern DeleteFile is a different overload.
        /// </summary>
        public bool DeleteFile(string filename, bool log) { return DeleteRemoteFile(filename, log); }

        public bool FileExists(string filename, out string errorMessage)
        {
            // Existence is probed through GetFileSize. A WebException mentioning 550 means not
            // found and returns false; both exceptions GetFileSize raises itself start with 550,
            // so a size of -1 or any failure on the listing path also returns false. Other errors
            // are logged and rethrown, with their message in errorMessage.
            errorMessage = "";
            try
            {
                GetFileSize(filename);
                return true;
            }
            catch (Exception ex)
            {
                if (ex != null && ex.Message != null) { errorMessage = ex.Message; }
                if (ex is System.Net.WebException)
                {
                    if (ex.Message.Contains("550")) { return false; }
                    LogException(ex);// show error if any
                    throw; // for the caller to handle errors
                }
                LogException(ex);// show error if any
                throw; // for the caller to handle errors
            }
        }

        // e.g. /folder/subfolder/file.xxx -> /folder/subfolder
        // e.g. /folder/subfolder/file.xxx/ -> /folder/subfolder/file.xxx
        // e.g. /folder/subfolder/ -> /folder/subfolder
        public static string GetParentPath(string fullPath)
        {
            // A root-level path like "/f.txt" yields "". GetDirectoryUri treats "" as
            // CurrentDirectory, not the root.
            string path = fullPath;
            if (path.EndsWith("/")) { path = path.Substring(0, path.Length - 1); }
            else
            {
                // A path with no slash, such as f.txt, comes back unchanged.
                int pos = path.LastIndexOf('/');
                if (pos >= 0) { path = path.Substring(0, pos); }
            }

            return path;
        }

        public long GetFileSize(string filename)
        {
            // Resolves the name like Download, then sizes it by SIZE or by listing according to
            // UseSizeRequest; a missing file or any listing failure ends in a WebException whose
            // message starts with 550.
            string targetFile;
            if (filename.Contains("/"))
            {
                targetFile = EnsureLeadingSlash(filename);
            }
            else
            {
                targetFile = CurrentDirectory + filename;
            }
            string remoteUri = Hostname + BasePath + targetFile;

            long size = -1;

            if (UseSizeRequest)
            {
                System.Net.FtpWebRequest request = GetRequest(remoteUri, false);
                request.UseBinary = true;
                request.UsePassive = false; // no data channel is used
                request.Method = WebRequestMethods.Ftp.GetFileSize;
                // GetSize returns the reply's ContentLength; a result of -1 is turned into the 550
                // exception by the check below.
                size = GetSize(request);

                try
                {
                    request.GetResponse().Close();
                }
                catch { }
            }
            else
            {
                try
                {
                    DirectoryListing listing = GetListing(GetParentPath(targetFile));
                    if (listing != null)
                    {
                        foreach (DriveEntryInfo entry in listing.GetFileEntries())
                        {
                            // Matches only file entries, comparing full names without regard to
                            // case; the first match wins.
                            if (entry.FileType == DriveEntryInfo.EntryKind.File && string.Compare(entry.FullName, targetFile, true) == 0)
                            {
                                size = entry.Size;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string statusDescription = "";
                    try
                    {
                        statusDescription = ((System.Net.FtpWebResponse)((System.Net.WebException)ex).Response).StatusDescription;
                        if (statusDescription == null) { statusDescription = ""; }
                    }
                    catch { }
                    // Wraps any listing error, adding the server's status text when the error
                    // carries an FTP response.
                    throw new System.Net.WebException("550 file not found or connection error: " + ex.Message + ", " + statusDescription);
                }
            }
            if (size == -1)
            {
                throw new System.Net.WebException("550 file not found or connection error");
            }

            return size;
        }

        // returns part after last /
        public string GetFileNameFromPath(string fullpath)
        {
            // Example: /a/b.txt gives b.txt, /a/ gives an empty string, and a name without a slash
            // is returned whole.
            string path = fullpath;
            int pos = fullpath.LastIndexOf('/');
            if (pos >= 0) { path = path.Substring(pos + 1); }
            return path;
        }

        public bool RenameFile(string sourceName, string newName, bool logErrors)
        {
            string fromName = GetFullPath(sourceName);
            // RenameTo does not pass through BuildRequestUri, so BasePath is added here. Example:
            // BasePath /root, CurrentDirectory /docs/, renaming a.txt to b.txt sends the request
            // to Hostname/root/docs/a.txt with RenameTo /root/docs/b.txt.
            string toName = BasePath + GetFullPath(newName);
            // Identical source and target throw before any request; failures of the rename itself
            // return false.
            if (toName == BasePath + fromName) { throw new System.ApplicationException("Source and target are the same"); }
            string remoteUri = Hostname + BasePath + fromName;
            FtpWebRequest request = GetRequest(remoteUri, false);
            request.UseBinary = false;
            request.Method = WebRequestMethods.Ftp.Rename;
            request.RenameTo = toName;
            try
            {
                GetResponseText(request);
            }
            catch (Exception ex)
            {
                if (logErrors) { LogException(ex); }
                return false;
            }

            return true;
        }

        public bool Move(string sourceName, string newName, bool logErrors) { return RenameFile(sourceName, newName, logErrors); }

        public bool CreateFolder(string directory) { return CreateDirectory(directory); }

        public bool CreateDirectory(string directory)
        {
            // Creates one directory level with MKD; if that fails, a successful NLST of the path
            // means it already exists and counts as success. Up to four attempts, 500 ms apart,
            // are made when the inner exception's type is named InternalException; otherwise the
            // error is logged and false is returned.
            bool retry;
            int attempt = 0;
            do
            {
                attempt += 1;
                retry = false;

                if (directory != null && !directory.EndsWith("/")) { directory += "/"; }
                string directoryPath = EnsureLeadingSlash(directory);
                string remoteUri = Hostname + BasePath + directoryPath;

                FtpWebRequest request = GetRequest(remoteUri, false);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;

                try
                {
                    GetResponseText(request);
                }
                catch (Exception ex)
                {
                    // if the exception was thrown because the directory already exists, we are fine.
                    try
                    {
                        ListDirectory(directory);
                        retry = false;
                        return true;
                    }
                    catch { }

                    // check to see if it is a time-out
                    try
                    {
                        retry = false;
                        // A null InnerException throws here and is caught, leaving retry false.
                        if (ex.InnerException.GetType().UnderlyingSystemType.Name == "InternalException"
                            && attempt < 4)
                        {
                            retry = true;
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    catch { }

                    if (!retry)
                    {
                        LogException(ex);
                        return false;
                    }
                }
            } while (retry);

            return true;
        }

        public bool RemoveDirectory(string directory)
        {
            // Same retry rule as CreateDirectory, without the existence check: any other failure
            // is logged and returns false.
            bool retry;
            int attempt = 0;
            do
            {
                retry = false;
                attempt += 1;

                if (directory != null && !directory.EndsWith("/")) { directory += "/"; }
                string directoryPath = EnsureLeadingSlash(directory);
                string remoteUri = Hostname + BasePath + directoryPath;

                FtpWebRequest request = GetRequest(remoteUri, false);
                request.Method = WebRequestMethods.Ftp.RemoveDirectory;

                try
                {
                    GetResponseText(request);
                }
                catch (Exception ex)
                {
                    // check to see if it is a time-out
                    try
                    {
                        retry = false;
                        if (ex.InnerException.GetType().UnderlyingSystemType.Name == "InternalException"
                            && attempt < 4)
                        {
                            retry = true;
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    catch { }

                    if (!retry)
                    {
                        LogException(ex);
                        return false;
                    }
                }
            } while (retry);
            return true;
        }

        /// <summary>
        /// Accepts a server certificate only when the platform's checks reported no policy errors.
        /// GetRequest installs it on ServicePointManager, a process-wide setting.
        /// </summary>
        public static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public string EncodePath(string text)
        {
            string fileName = text;
            // ! is replaced first so the ! introduced by later replacements is not escaped again.
            // Example: a b#c becomes a!20b!23c.
            if (EncodePaths)
            {
                fileName = fileName.Replace("!", "!21");
                fileName = fileName.Replace("#", "!23");
                fileName = fileName.Replace("&", "!26");
                fileName = fileName.Replace(":", "!3a");
                fileName = fileName.Replace("=", "!3d");
                fileName = fileName.Replace("@", "!40");

                fileName = fileName.Replace("<", "!3c");
                fileName = fileName.Replace(">", "!3e");
                fileName = fileName.Replace("\"", "!22");
                fileName = fileName.Replace(",", "!2c");
                fileName = fileName.Replace("+", "!2b");

                fileName = fileName.Replace(";", "!3b");
                fileName = fileName.Replace(" ", "!20");

                fileName = fileName.Replace("%", "!25");
                fileName = fileName.Replace("{", "!7b");
                fileName = fileName.Replace("}", "!7d");
                fileName = fileName.Replace("|", "!7c");
                fileName = fileName.Replace("\\", "!5c");
                fileName = fileName.Replace("^", "!5e");
                fileName = fileName.Replace("[", "!5b");
                fileName = fileName.Replace("]", "!5d");
                fileName = fileName.Replace("`", "!60");
                fileName = fileName.Replace("-", "!2d");
            }
            return fileName;
        }

        public string DecodeFullPath(string text)
        {
            string fileName = text;
            // Decodes each slash-separated segment and rejoins them, restoring a leading slash;
            // /a!20b/c gives /a b/c.
            if (EncodePaths)
            {
                string[] parts = fileName.Split('/');

                fileName = "";
                for (int i = 0; i < parts.Length; i++)
                {
                    if (fileName.Length == 0)
                    { fileName += DecodePathSegment(parts[i]); }
                    else { fileName = fileName + '/' + DecodePathSegment(parts[i]); }
                }
                if (text.StartsWith("/")) { fileName = "/" + fileName; }
            }
            return fileName;
        }
        protected string DecodePathSegment(string text)
        {
            string fileName = text;
            // !21 is restored last so an escaped ! cannot combine with following text into another
            // code: a name a!20 encodes to a!2120, which decodes back to a!20 here, whereas
            // decoding !21 first would yield a!20 and then a space.
            if (EncodePaths)
            {
                fileName = fileName.Replace("!23", "#");
                fileName = fileName.Replace("!26", "&");
                fileName = fileName.Replace("!3a", ":");
                fileName = fileName.Replace("!3d", "=");
                fileName = fileName.Replace("!40", "@");

                fileName = fileName.Replace("!3c", "<");
                fileName = fileName.Replace("!3e", ">");
                fileName = fileName.Replace("!22", "\"");
                fileName = fileName.Replace("!2c", ",");
                fileName = fileName.Replace("!2b", "+");

                fileName = fileName.Replace("!3b", ";");
                fileName = fileName.Replace("!20", " ");

                fileName = fileName.Replace("!25", "%");
                fileName = fileName.Replace("!7b", "{");
                fileName = fileName.Replace("!7d", "}");
                fileName = fileName.Replace("!7c", "|");
                fileName = fileName.Replace("!5c", "\\");
                fileName = fileName.Replace("!5e", "^");
                fileName = fileName.Replace("!5b", "[");
                fileName = fileName.Replace("!5d", "]");
                fileName = fileName.Replace("!60", "`");
                fileName = fileName.Replace("!2d", "-");
                fileName = fileName.Replace("!21", "!");
            }
            return fileName;
        }

        protected string NormalizePath(string text)
        {
            string[] separators = new string[] { "/" };
            // Example: a//b becomes /a/b, /a/ stays /a/, and each segment is escaped by
            // EncodePath; one Replace pass turns a run of three slashes into two.
            string fileName = text.Replace("//", "/");
            string[] segments = fileName.Split(separators, System.StringSplitOptions.None);
            fileName = "";
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = EncodePath(segments[i]);
                if (fileName.Length > 0) { fileName = fileName + '/' + segments[i]; }
                else { fileName += segments[i]; }
            }
            return "/" + fileName;
        }

        private string BuildRequestUri(string URI)
        {
            string[] separators = new string[] { "/" };
            string[] baseSegments = BasePath.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);

            if (URI.StartsWith(Hostname + ":" + Port.ToString() + "/") == false)
            {
                if (URI.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase)) { URI = URI.Substring(6); }
                int pos = URI.IndexOf('/');
                // When there is no slash, as for the empty string GetWorkingDirectory passes, the
                // text is appended whole, so an empty string becomes Hostname:Port.
                if (pos > 0) { URI = URI.Substring(pos); }
                URI = Hostname + ":" + Port.ToString() + URI;
            }
            if (URI.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase))
            {
                string[] segments = URI.Substring(6).Split(separators, System.StringSplitOptions.None);
                string path = "";
                for (int i = 0; i < segments.Length; i++)
                {
                    // Segment 0 is host:port and stays as is; every segment after it goes through
                    // EncodeSegment.
                    if (i > baseSegments.Length) { segments[i] = SizeFormatter.EncodeSegment(segments[i]); }
                    else if (i > 0) { segments[i] = SizeFormatter.EncodeSegment(segments[i]); }
                    if (path.Length > 0) { path = path + '/' + segments[i]; }
                    else { path += segments[i]; }
                }
                URI = "ftp://" + path;
            }
            else if (URI.StartsWith("ftps://", StringComparison.InvariantCultureIgnoreCase))
            {
                char[] pathSeparators = new char[] { '/' };
                string[] segments = URI.Substring(7).Split(pathSeparators);
                string path = "";
                for (int i = 0; i < segments.Length; i++)
                {
                    if (i > baseSegments.Length) { segments[i] = segments[i]; }
                    else if (i > 0) { segments[i] = segments[i]; }
                    if (path.Length > 0) { path = path + '/' + segments[i]; }
                    else { path += segments[i]; }
                }
                URI = "ftps://" + path;
            }
            else if (URI.StartsWith("ftpes://", StringComparison.InvariantCultureIgnoreCase))
            {
                char[] pathSeparators = new char[] { '/' };
                string[] segments = URI.Substring(8).Split(pathSeparators);
                string path = "";
                for (int i = 0; i < segments.Length; i++)
                {
                    if (i > baseSegments.Length) { segments[i] = segments[i]; }
                    else if (i > 0) { segments[i] = segments[i]; }
                    if (path.Length > 0) { path = path + '/' + segments[i]; }
                    else { path += segments[i]; }
                }
                URI = "ftpes://" + path;
            }

            return URI;
        }

        // after limit is hit will wait
        private void QueueRequest()
        {
            // Sliding one-second window: timestamps older than a second are dropped, and while
            // more than MaxRequestsPerSecond remain the caller sleeps in 10 ms steps, holding the
            // lock so other threads on this instance wait too. With the default 10, ten recent
            // requests let the next one through at once, making eleven, and the twelfth waits
            // until the oldest ages out.
            lock (requestTimes)
            {
                DateTime now = DateTime.Now;
                // removes every request older than 1 second
                while (requestTimes.Count > 0 && (now - requestTimes[0]).TotalSeconds > 1)
                {
                    requestTimes.RemoveAt(0);
                }

                if (requestTimes.Count > MaxRequestsPerSecond)
                {
                    while (requestTimes.Count > MaxRequestsPerSecond)
                    {
                        System.Threading.Thread.Sleep(10);
                        now = DateTime.Now;
                        while (requestTimes.Count > 0 && (now - requestTimes[0]).TotalSeconds > 1)
                        {
                            requestTimes.RemoveAt(0);
                        }
                    }
                }

                requestTimes.Add(now);
            }
        }

        private FtpWebRequest GetRequest(string URI)
        {
            return GetRequest(URI, true);
        }

        private FtpWebRequest GetRequest(string URI, bool throttle)
        {
            // Builds a request for one FTP command: normalizes the address, throttles unless
            // throttle is false, and copies the client settings; timeouts become milliseconds,
            // 240,000 read-write and 60,000 to open with defaults.
            URI = BuildRequestUri(URI);
            // DefaultCachePolicy is static, so this sets the no-cache policy for every
            // FtpWebRequest in the process.
            if (FtpWebRequest.DefaultCachePolicy != cachePolicy) { FtpWebRequest.DefaultCachePolicy = cachePolicy; }
            if (throttle) { QueueRequest(); }

            FtpWebRequest request;
            request = (FtpWebRequest)WebRequest.Create(URI);
            request.CachePolicy = cachePolicy;
            // the property specifies a read-write timeout for a FtpWebRequest. The Timeout property specifies a timeout for opening the stream.
            request.ReadWriteTimeout = ReadWriteTimeoutSeconds * 1000;
            request.UsePassive = this.UsePassive;
            // The shared group name keeps the connections of this client and its clones together
            // in the ServicePoint pool, up to the limit of 10 set next.
            request.ConnectionGroupName = connectionGroupName;
            request.ServicePoint.ConnectionLimit = 10;
            request.ServicePoint.ReceiveBufferSize = BufferSize;
            request.Timeout = TimeoutSeconds * 1000;
            request.EnableSsl = EnableSsl;
            request.Credentials = this.GetCredentials();
            request.KeepAlive = this.KeepAlive;
            // A null proxy sends requests directly to the server.
            request.Proxy = null;

            if (EnableSsl)
            {
                // Installed at most once per instance, and not again in a clone copied after it
                // was set, but the callback applies to the whole process.
                if (!certificateCallbackSet)
                {
                    certificateCallbackSet = true;
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
            }

            return request;
        }

        private System.Net.ICredentials GetCredentials()
        {
            // Built once from Username and Password; assigning either property afterwards does not
            // change the credentials already cached.
            if (credentials == null) { credentials = new System.Net.NetworkCredential(Username, Password); }
            return credentials;
        }

        private string GetFullPath(string file)
        {
            // A name with a slash is taken as absolute, gaining a leading slash if missing; a bare
            // name is placed in CurrentDirectory, so a.txt under /docs/ gives /docs/a.txt.
            if (file.Contains("/")) {
                return EnsureLeadingSlash(file);
            } else {
                return CurrentDirectory + file;
            }
        }

        private string EnsureLeadingSlash(string path)
        {
            return (path.StartsWith("/") ? "" : "/") + path;
        }

        protected string EnsureTrailingSlash(string text)
        {
            string result = text;
            if (result.EndsWith("/") == false) { result += "/"; } return result;
        }

        // must start with /
        // if directory = "" then directory = CurrentDirectory
        private string GetDirectoryUri(string directory)
        {
            // An empty directory means CurrentDirectory; anything else must start with a slash or
            // this throws. Both branches record lastListedDirectory and include the port, so /pub/
            // gives Hostname:21 plus BasePath plus /pub/ with defaults.
            string directoryUri;
            if (directory == "")
            {
                directoryUri = Hostname + ":" + Port.ToString() + BasePath + CurrentDirectory;
                lastListedDirectory = CurrentDirectory;
            }
            else
            {
                if (directory.StartsWith("/") == false) { throw new System.ApplicationException("Directory should start with /"); }
                directoryUri = Hostname + ":" + Port.ToString() + BasePath + directory;
                lastListedDirectory = directory;
            }
            return directoryUri;
        }

        // Returns the listing of the directory and of each subdirectory
        // List[0] is the top-level directory
        public List<DirectoryListing> GetRecursiveListing(string directory)
        {
            // Depth-first: each directory's listing precedes those of its subdirectories, whose
            // paths are built from directory plus the entry's Filename, and every level issues its
            // own LIST.
            List<DirectoryListing> result = new List<DirectoryListing>();
            DirectoryListing listing = GetListing(directory);
            result.Add(listing);
            foreach (DriveEntryInfo entry in listing.GetDirectoryEntries())
            {
                if (entry.FileType == DriveEntryInfo.EntryKind.Directory)
                {
                    result.AddRange(GetRecursiveListing(EnsureTrailingSlash(directory) + entry.Filename));
                }
            }
            return result;
        }

        private string GetResponseText(FtpWebRequest request)
        {
            // Reads the whole reply body as text in Encoding and throws a plain Exception naming
            // the status code when it lies outside 200–299; the NLST, LIST, DELE, MKD, RMD and
            // rename requests here all go through this method.
            string responseContent = "";
            bool checkError = false;
            int errorCode = 0;
            using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream, Encoding))
                    {
                        responseContent = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                    }
                    responseStream.Close();
                    responseStream.Dispose();
                }

                if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299) { errorCode = (int)response.StatusCode; checkError = true; }
                response.Close();
            }

            if (checkError) throw new Exception("FTP Error: " + errorCode);
            return responseContent;
        }


        public void Disconnect()
        {
            // Closes the pooled connections of this client's connection group, which clones share,
            // by issuing one last request with KeepAlive off; all errors are ignored, and nothing
            // happens while no host is set.
            try
            {
                if (host != null && host.Length > 0)
                {
                    FtpWebRequest request = GetRequest(GetDirectoryUri("/"));
                    request.KeepAlive = false;
                    request.ServicePoint.CloseConnectionGroup(request.ConnectionGroupName);
                    request.Timeout = 0;
                    request.GetResponse().Close();
                    request = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private long GetSize(FtpWebRequest request)
        {
            // Returns the ContentLength of the SIZE reply as the file size.
            long size;
            using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
            {
                size = response.ContentLength;
                response.Close();
            }
            return size;
        }

        public string Hostname
        {
            get
            {
                if (host.StartsWith("ftp://")) { return host; }
                else { return "ftp://" + host; }
            }
            set
            {
                host = value;
            }
        }

        public string Username
        {
            get
            {
                // An empty user name becomes anonymous; null is returned unchanged.
                return userName == "" ? "anonymous" : userName;
            }
            set
            {
                userName = value;
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        public bool EnableSsl
        {
            get
            {
                return enableSsl;
            }
            set
            {
                enableSsl = value;
            }
        }
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        // should always start and end in /
        public string CurrentDirectory
        {
            get
            {
                // Example: a stored /docs is returned as /docs/, so callers can append a file name
                // directly.
                return currentDirectory + (currentDirectory.EndsWith("/") ? "" : "/");
            }
            set
            {
                // Only the leading slash is enforced here; the trailing one is supplied by the
                // getter.
                if (value.StartsWith("/") == false) { throw new System.ApplicationException("Directory should start with /"); }
                currentDirectory = value;
            }
        }

        /// <summary>
        /// Fields not assigned here, such as BufferSize and AbortRequested, keep their defaults.
        /// The clone also gets its own request-time list, so throttling is counted per instance.
        /// </summary>
        public FtpClient Clone()
        {
            FtpClient clone = new FtpClient(this.ListDetailed, InitialDirectory);
            clone.BasePath = BasePath;
            clone.Logger = Logger;

            clone.KeepAlive = this.KeepAlive;
            clone.UseSizeRequest = this.UseSizeRequest;

            // Sharing the group name puts the clone's connections in the same pool, so Disconnect
            // on either closes both.
            clone.connectionGroupName = this.connectionGroupName;
            clone.EncodePaths = this.EncodePaths;
            clone.RetryCount = this.RetryCount;
            clone.UsePassive = this.UsePassive;
            clone.ReadWriteTimeoutSeconds = this.ReadWriteTimeoutSeconds;
            clone.TimeoutSeconds = this.TimeoutSeconds;
            clone.MaxRequestsPerSecond = this.MaxRequestsPerSecond;
            clone.Encoding = this.Encoding;

            // The cached credential object and cache policy are shared, not rebuilt; while
            // credentials is still null the clone builds its own from the copied user name and
            // password.
            clone.credentials = this.credentials;
            clone.cachePolicy = this.cachePolicy;
            // When the flag is already set, copying it stops the clone from installing the
            // process-wide certificate callback again.
            clone.certificateCallbackSet = this.certificateCallbackSet;
            clone.host = this.host;
            clone.userName = this.userName;
            clone.password = this.password;
            clone.enableSsl = this.enableSsl;
            clone.port = this.port;
            clone.currentDirectory = this.currentDirectory;
            clone.LastError = this.LastError;
            return clone;
        }
    }
}
