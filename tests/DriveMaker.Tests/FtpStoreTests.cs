/*
 * Tests RemoteFileSystem against the test FTP server, both directly and as served by LocalServer
 * over a RootProvider. Files are uploaded through the FTP session, plain, over FTPS and encrypted,
 * then read back with HTTP GET or HEAD. Folder create, delete and rename go through RemoteFolder.
 * Other tests cover the ways Connect fails and how the listing cache behaves. Every test makes its
 * own "/t<guid>" folder, so the tests share one server without clashing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Server.Remote.FileSystem;
using Vault.Server;
using Vault.Server.Stores;
using Xunit;

namespace DriveMaker.Tests
{
    [Collection("ftp")]
    public class FtpStoreTests
    {
        /// <summary>
        /// Returns an unconnected client whose default credentials match the fixture.
        /// </summary>
        static RemoteFileSystem Store(string password = "drivepass", int port = FtpServerFixture.Port)
        {
            return new RemoteFileSystem(new SiteLogger(null))
            {
                Host = "ftp://127.0.0.1", Port = port, UserName = "drive", Password = password, PassiveMode = true
            };
        }

        static RemoteFileSystem Connected(string dataPassword = null)
        {
            var fs = Store();
            // Encryption settings go in before Connect, which fails when encryption is on without
            // a password.
            if (dataPassword != null) { fs.EncryptFiles = true; fs.EncryptionPassword = dataPassword; }
            Assert.True(fs.Connect());
            return fs;
        }

        // A fresh folder "/t<guid>" on the server, made through the FTP client.
        static string NewFolder(RemoteFileSystem fs)
        {
            string folder = "/t" + Guid.NewGuid().ToString("N");
            Assert.True(fs.Session.CreateDirectory(folder));
            return folder;
        }

        static void Upload(RemoteFileSystem fs, string path, byte[] data)
        {
            using (Stream s = fs.Session.OpenWrite(path))
                s.Write(data, 0, data.Length);
        }

        // Serves fs through RootProvider and LocalServer, runs the request, stops the server.
        static HttpWebResponse Request(RemoteFileSystem fs, string method, string path, out byte[] body)
        {
            // Every request gets a fresh port and server, and the finally block stops the server
            // even when the request throws.
            int port = Connecting.FreePort();
            var server = new LocalServer(new RootProvider(fs), port, fs.Log);
            server.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + path);
                request.Method = method;
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
                using (var ms = new MemoryStream())
                {
                    using (Stream s = response.GetResponseStream()) s.CopyTo(ms);
                    body = ms.ToArray();
                }
                response.Close();
                // The status code and headers stay readable on the closed response.
                return response;
            }
            finally
            {
                server.Stop();
            }
        }

        static byte[] Random(int length, int seed)
        {
            var data = new byte[length];
            // A fixed seed makes the same bytes every run.
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void GetReturnsTheTextFile()
        {
            var fs = Connected();
            string folder = NewFolder(fs);
            byte[] text = System.Text.Encoding.UTF8.GetBytes("hello from the store\r\nsecond line\r\n");
            Upload(fs, folder + "/read me.txt", text);

            byte[] body;
            // The space is sent escaped as %20, and the file served is the one whose name holds a
            // space.
            var response = Request(fs, "GET", folder + "/read%20me.txt", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(text, body);
        }

        [Fact]
        public void GetReturnsTheFileStoredOverFtps()
        {
            var fs = Store(port: FtpServerFixture.FtpsPort);
            fs.UseSecureConnection = true;
            Assert.True(fs.Connect());
            string folder = NewFolder(fs);
            // 300001 bytes from seed 3.
            byte[] data = Random(300001, 3);
            Upload(fs, folder + "/tls.bin", data);

            byte[] body;
            var response = Request(fs, "GET", folder + "/tls.bin", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(data.SequenceEqual(body));
        }

        [Fact]
        public void FtpsRefusesACertificateForAnotherName()
        {
            string log = Path.GetTempFileName();
            var fs = Store(port: FtpServerFixture.FtpsPort);
            // The name localhost does not match the certificate's host name, so TLS authentication
            // must fail, and the reason goes to the log file.
            fs.Host = "ftp://localhost";
            fs.UseSecureConnection = true;
            fs.Log = new SiteLogger(log);
            Assert.False(fs.Connect());
            string text = File.ReadAllText(log);
            File.Delete(log);
            Assert.Contains("Error connecting: Authentication failed", text);
        }

        [Fact]
        public void GetReturnsABinaryFileOver4MBInASubfolder()
        {
            var fs = Connected();
            string folder = NewFolder(fs);
            Assert.True(fs.Session.CreateDirectory(folder + "/sub"));
            // 4194304 + 300001 = 4494305 bytes, more than 4 MB.
            byte[] data = Random(4 * 1024 * 1024 + 300001, 1);
            Upload(fs, folder + "/sub/data.bin", data);

            byte[] body;
            var response = Request(fs, "GET", folder + "/sub/data.bin", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(data.Length, body.Length);
            Assert.True(data.SequenceEqual(body));
        }

        [Fact]
        public void MissingPathsAnswer404AndOtherMethods405()
        {
            var fs = Connected();
            string folder = NewFolder(fs);
            byte[] body;
            Assert.Equal(HttpStatusCode.NotFound, Request(fs, "GET", folder + "/missing.txt", out body).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Request(fs, "GET", folder + "/nofolder/a.txt", out body).StatusCode);
            // GET on a folder path is also 404.
            Assert.Equal(HttpStatusCode.NotFound, Request(fs, "GET", folder, out body).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Request(fs, "HEAD", folder + "/missing.txt", out body).StatusCode);
            // DELETE has no handler, so it gets 405.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Request(fs, "DELETE", folder, out body).StatusCode);
        }

        [Fact]
        public void HeadAnswers200WithLastModified()
        {
            var fs = Connected();
            string folder = NewFolder(fs);
            Upload(fs, folder + "/a.txt", new byte[] { 1, 2, 3 });

            byte[] body;
            var response = Request(fs, "HEAD", folder + "/a.txt", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            DateTime listed = fs.GetListing(folder).FindFile("a.txt").FileDateTime;
            // Last-Modified must be the listed time converted to UTC in RFC 1123 ("R") format, and
            // within 24 h of now.
            Assert.Equal(listed.ToUniversalTime().ToString("R"), response.Headers["Last-Modified"]);
            Assert.True(Math.Abs((DateTime.UtcNow - DateTime.Parse(response.Headers["Last-Modified"]).ToUniversalTime()).TotalHours) < 24);
        }

        [Fact]
        public void EncryptedFileIsServedUnderItsPlainName()
        {
            var fs = Connected("data secret");
            string folder = NewFolder(fs);
            // Written the way the store writes: 6 MB chunks through WriteChunk, the last one with a tail
            // that is not a whole block.
            byte[] plain = Random(6 * 1024 * 1024 + 1005, 2);
            // The child is looked up by the folder name without its leading slash.
            var parent = (IDriveCollection)new RootProvider(fs).Root.GetChild(folder.Substring(1));
            var file = (RemoteFile)((RemoteFolder)parent).CreateDocument("secret.bin");
            using (Stream s = file.OpenWrite(true))
            {
                // 6291456 bytes in the first chunk, then the 1005-byte tail.
                file.WriteChunk(s, plain, 6 * 1024 * 1024);
                file.WriteChunk(s, plain.Skip(6 * 1024 * 1024).ToArray(), 1005);
            }

            byte[] stored;
            // The server holds the file under its name plus ".fnenc". It is the same length as the
            // plain data, but its first 4096 bytes differ from it.
            using (Stream s = fs.Session.OpenRead(folder + "/secret.bin.fnenc"))
            using (var ms = new MemoryStream()) { s.CopyTo(ms); stored = ms.ToArray(); }
            Assert.Equal(plain.Length, stored.Length);
            Assert.False(stored.Take(4096).SequenceEqual(plain.Take(4096)));

            byte[] body;
            // A new connection with the same data password reads it back under the plain name.
            var response = Request(Connected("data secret"), "GET", folder + "/secret.bin", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(plain.SequenceEqual(body));
        }

        [Fact]
        public void FolderOperationsReuseNamesAndLogFailures()
        {
            var fs = Connected();
            string name = NewFolder(fs).Substring(1);
            var folder = (RemoteFolder)new RootProvider(fs).Root.GetChild(name);

            // Create, delete and create again under one name; create a document twice.
            folder.Delete((IDriveItem)folder.CreateCollection("d"));
            Assert.NotNull(folder.CreateCollection("d"));
            var file = (RemoteFile)folder.CreateDocument("f.txt");
            using (Stream s = file.OpenWrite(true)) file.WriteChunk(s, new byte[] { 7, 8 }, 2);
            // Creating a document whose name already exists must not throw.
            folder.CreateDocument("f.txt");

            var renamed = folder.RenameItem((IDriveItem)folder.GetChild("f.txt"), "g.txt");
            Assert.Equal("/" + name + "/g.txt", renamed.ItemPath);
            Assert.Null(folder.GetChild("f.txt"));
            Assert.NotNull(folder.GetChild("g.txt"));
            // Renamed back onto the name the folder still holds for its first document.
            Assert.Equal("/" + name + "/f.txt", folder.RenameItem(renamed, "f.txt").ItemPath);

            // A folder already gone on the server: the failure is thrown.
            var gone = (IDriveItem)folder.CreateCollection("gone");
            Assert.True(fs.Session.RemoveDirectory("/" + name + "/gone"));
            // Deleting a folder already removed on the server throws StorageException.
            Assert.Throws<Vault.Server.Exceptions.StorageException>(() => folder.Delete(gone));
        }

        [Fact]
        public void ConnectFailsOnWrongPasswordClosedPortOrMissingDataPassword()
        {
            // A wrong password makes Connect return false.
            Assert.False(Store("wrong").Connect());

            // A closed port; later failures of the client are logged with their details.
            string log = Path.GetTempFileName();
            var closed = Store(port: Connecting.FreePort());
            closed.Log = new SiteLogger(log);
            Assert.False(closed.Connect());
            // After a failed connect, session calls return false and write their error to the log.
            Assert.False(closed.Session.CreateDirectory("/x"));
            string text = File.ReadAllText(log);
            File.Delete(log);
            Assert.Contains("Error connecting: ", text);
            // "(?s)" lets ".*" span line breaks; either wording of a refused connection is
            // accepted.
            Assert.Matches("(?s)Error details: .*(refused|Unable to connect)", text);

            var fs = Store();
            fs.EncryptFiles = true;
            // With encryption on and no data password, Connect fails, switches encryption off and
            // leaves Cipher null.
            Assert.False(fs.Connect());
            Assert.False(fs.EncryptFiles);
            Assert.Null(fs.Cipher);
        }

        [Fact]
        public void ListingCacheUsesUpperCasedKeysHandsOutClonesAndExpires()
        {
            var fs = Connected();
            string folder = NewFolder(fs);
            Upload(fs, folder + "/a.txt.fnenc", new byte[] { 1 });

            // GetListing hands out a copy, so stripping a suffix and removing an entry here leave
            // the cached listing as it was.
            var first = fs.GetListing(folder);
            first.FindFile("a.txt.fnenc").StripSuffix(".fnenc");
            first.RemoveAt(0);
            // b.txt is uploaded after the listing was cached, so the cached copy does not show it.
            Upload(fs, folder + "/b.txt", new byte[] { 2 });

            // Same key whatever the casing; the cached copy is untouched by the caller's changes.
            var second = fs.GetListing(folder.ToUpper());
            Assert.Equal(new[] { "a.txt.fnenc" }, second.Select(e => e.Filename));
            // The entry is added through the lower-case path into the same cached listing, so it
            // holds a.txt.fnenc and C.TXT.
            fs.AddFileToCache(folder.ToLower() + "/C.TXT");
            Assert.Equal(2, fs.GetListing(folder).Count);

            // With CacheMinutes 0 and a short pause the entry has expired. The next call reads the
            // server, which has a.txt.fnenc and b.txt, while C.TXT lived only in the cache.
            fs.CacheMinutes = 0;
            System.Threading.Thread.Sleep(20);
            Assert.Equal(new[] { "a.txt.fnenc", "b.txt" }, fs.GetListing(folder).Select(e => e.Filename).OrderBy(n => n));
        }
    }
}
