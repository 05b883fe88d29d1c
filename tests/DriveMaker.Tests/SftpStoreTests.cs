/*
 * Tests the SFTP-backed drive store against a real sshd on port 2222. A class fixture either
 * reuses a server that already listens there or starts its own. To start one, it writes a config,
 * creates the user and keys through a shell, runs sshd in the foreground and polls until the port
 * answers. Each test gets a fresh writable folder and builds DriveSettings from an Sftp
 * SiteProfile whose address is the loopback host followed by that folder's path. It then uses the
 * store directly through DriveRoot items, or over HTTP through a LocalServer started for one
 * request, and checks results on the local disk, which the server shares.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DriveMaker;
using Xunit;

namespace DriveMaker.Tests
{
    /// <summary>
    /// Uses the SFTP server on 127.0.0.1:2222 (user drivesftp, password drivepass) that
    /// stubs/servers.sh starts; when nothing listens there, starts Debian's sshd itself in a temp dir.
    /// Each test serves its own folder, handed to the store as "127.0.0.1/folder".
    /// </summary>
    public class SftpServerFixture : IDisposable
    {
        /// <summary>
        /// Path of the client private key. When an outside server is reused, the key is expected in
        /// DRIVEMAKER_SERVERS_DIR or the default directory. Otherwise ssh-keygen creates it in
        /// ownDir in PEM form with an empty passphrase.
        /// </summary>
        public readonly string KeyFile;
        /// <summary>
        /// Set only when the fixture starts its own server; it stays null when an outside server is
        /// reused.
        /// </summary>
        private readonly string ownDir;
        /// <summary>
        /// Null unless this fixture started sshd, and Dispose uses that to decide whether there is
        /// anything to stop and delete.
        /// </summary>
        private readonly Process sshd;

        public SftpServerFixture()
        {
            // A listener already on 2222 is taken as the shared server, so nothing is started here
            // and nothing is cleaned up later.
            if (FtpServerFixture.IsListening(2222))
            {
                KeyFile = Path.Combine(Environment.GetEnvironmentVariable("DRIVEMAKER_SERVERS_DIR") ?? "/tmp/drivemaker-servers", "sftp_key");
                return;
            }
            ownDir = Path.Combine(Path.GetTempPath(), "sftp-fixture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ownDir);
            KeyFile = Path.Combine(ownDir, "sftp_key");
            // Every file sshd needs lives inside ownDir. StrictModes no stops sshd from rejecting
            // key files because of the temp dir's ownership or modes. Subsystem internal-sftp
            // serves SFTP from within sshd. Both password and public-key login are enabled, so
            // tests can try either.
            File.WriteAllText(Path.Combine(ownDir, "sshd_config"),
                "Port 2222\nListenAddress 127.0.0.1\nHostKey " + ownDir + "/host_key\nPidFile " + ownDir + "/sshd.pid\n" +
                "AuthorizedKeysFile " + ownDir + "/authorized_keys\nPasswordAuthentication yes\nPubkeyAuthentication yes\n" +
                "UsePAM no\nStrictModes no\nSubsystem sftp internal-sftp\n");
            // The user is created and given its password only when id fails, so a rerun on the
            // same machine does not stop the chain. The command also creates /run/sshd, which sshd
            // needs at startup. Then it makes the host key and client key and authorizes the
            // client key. Run does not check the exit status, so any failure here shows up only
            // when tests connect.
            Run("bash", "-c \"(id drivesftp || (useradd -m drivesftp && echo drivesftp:drivepass | chpasswd)) && mkdir -p /run/sshd" +
                " && ssh-keygen -q -t rsa -N '' -f " + ownDir + "/host_key && ssh-keygen -q -t rsa -m PEM -N '' -f " + KeyFile +
                " && cp " + KeyFile + ".pub " + ownDir + "/authorized_keys\"");
            // -D keeps sshd in the foreground, so this Process is the daemon itself and Kill in
            // Dispose ends it.
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -f " + ownDir + "/sshd_config") { UseShellExecute = false });
            // Polls up to 50 × 100 ms = 5 s. If the port never opens, construction still returns
            // and the tests fail when they connect.
            for (int i = 0; i < 50 && !FtpServerFixture.IsListening(2222); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Runs a program without a shell and waits for it. Standard output is read to the end
        /// before WaitForExit, so a full pipe cannot stall the child; standard error is not
        /// redirected.
        /// </summary>
        public static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }

        /// <summary>A new empty folder the server's user may write to.</summary>
        public string NewFolder()
        {
            // The folder is created by the test process's user. chmod 777 lets drivesftp, a
            // different account, create, rename and delete entries in it.
            string dir = Path.Combine(Path.GetTempPath(), "sftp-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Run("chmod", "777 " + dir);
            return dir;
        }

        public void Dispose()
        {
            // Only what this fixture started is torn down; a shared server keeps running for other
            // test runs.
            if (sshd != null)
            {
                sshd.Kill();
                sshd.WaitForExit();
                Directory.Delete(ownDir, true);
            }
        }
    }

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder while the
    /// server fixture is shared across the class.
    /// </summary>
    public class SftpStoreTests : IClassFixture<SftpServerFixture>, IDisposable
    {
        readonly SftpServerFixture server;
        readonly string folder;

        public SftpStoreTests(SftpServerFixture server)
        {
            this.server = server;
            folder = server.NewFolder();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>The store of an SFTP profile for this test's folder; a data password turns encryption on.</summary>
        global::DriveSettings Settings(string password = "drivepass", string keyFile = null, string dataPassword = null)
        {
            var profile = new SiteProfile();
            profile.Type = SiteProfile.ServerType.Sftp;
            profile.ServerAddress = "127.0.0.1" + folder;
            profile.Port = 2222;
            profile.UserName = "drivesftp";
            profile.Password = password;
            profile.SftpPrivateKeyFile = keyFile;
            profile.EncryptFiles = dataPassword != null;
            profile.DataPassword = dataPassword;
            return global::DriveSettings.FromProfile(profile);
        }

        /// <summary>Sends one request to a server that serves settings' root and returns status, headers and body.</summary>
        static HttpWebResponse Request(global::DriveSettings settings, string method, string path, out byte[] body)
        {
            // A fresh LocalServer on a free port serves only this one request. The finally block
            // stops it even when the request throws.
            int port = Connecting.FreePort();
            var http = new Vault.Server.LocalServer(new DriveRoot(settings), port, new SiteLogger(null));
            http.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + path);
                request.Method = method;
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (var ms = new MemoryStream())
                {
                    // The body is copied out before Close. The closed response is still returned
                    // so callers can read StatusCode and Headers.
                    response.GetResponseStream().CopyTo(ms);
                    body = ms.ToArray();
                }
                response.Close();
                return response;
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void ConnectWithPasswordMakesTheAddressFolderTheRoot()
        {
            // The file written on disk must be the root's only item, which shows that the
            // address's folder is the root rather than the user's home.
            File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
            var settings = Settings();
            Assert.True(settings.Connect());
            var names = new System.Collections.Generic.List<string>();
            foreach (IDriveItem item in ((DriveFolder)new DriveRoot(settings).Root).Items)
                names.Add(item.Name);
            Assert.Equal(new[] { "a.txt" }, names);
            settings.Disconnect();
        }

        [Fact]
        public void ConnectWithPrivateKeyFileAlone()
        {
            // A null password with a key file means only public-key authentication can succeed.
            var settings = Settings(null, server.KeyFile);
            Assert.True(settings.Connect());
            settings.Disconnect();
        }

        [Fact]
        public void ConnectFailsOnWrongPasswordMissingFolderOrMissingDataPassword()
        {
            Assert.False(Settings("wrong").Connect());

            var missing = Settings();
            // Host is changed after the settings were built, so Connect targets a folder that does
            // not exist and must return false rather than throw.
            missing.Host += "/nothere";
            Assert.False(missing.Connect());

            // Encryption is requested with an empty data password. Connect must fail, and
            // afterwards EncryptFiles must read false.
            var noDataPassword = Settings("wrong", null, "");
            Assert.False(noDataPassword.Connect());
            Assert.False(noDataPassword.EncryptFiles);
        }

        [Fact]
        public void GetReturnsExactBytesOfALargeFileInASubfolderAndMissingIs404()
        {
            // 4 × 1024 × 1024 + 12345 = 4,206,649 bytes, so the size is not a round multiple of
            // any power-of-two transfer buffer. The fixed seed makes the data the same on every
            // run.
            var data = new byte[4 * 1024 * 1024 + 12345];
            new Random(7).NextBytes(data);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "sub", "big.bin"), data);
            var settings = Settings();
            Assert.True(settings.Connect());

            byte[] body;
            Assert.Equal(HttpStatusCode.OK, Request(settings, "GET", "/sub/big.bin", out body).StatusCode);
            Assert.Equal(data, body);
            Assert.Equal(HttpStatusCode.NotFound, Request(settings, "GET", "/sub/none.bin", out body).StatusCode);
            // A missing parent directory must also map to 404, not to a server error.
            Assert.Equal(HttpStatusCode.NotFound, Request(settings, "GET", "/nodir/big.bin", out body).StatusCode);
            settings.Disconnect();
        }

        [Fact]
        public void GetServesAFileWrittenEncryptedAsItsPlainContent()
        {
            // 100,003 random bytes. The file is stored under its name plus ".fnenc", and the
            // stored file must have exactly the plain length but different bytes.
            var plain = new byte[100003];
            new Random(3).NextBytes(plain);
            var settings = Settings(dataPassword: "data secret");
            Assert.True(settings.Connect());

            var file = (DriveFile)((DriveFolder)new DriveRoot(settings).Root).CreateDocument("secret.bin");
            using (var stream = file.OpenWrite(true))
                file.WriteChunk(stream, plain, plain.Length);
            // The size is recorded after the stream is closed, with the plain length, which is
            // what the served file must match.
            file.UpdateSize(plain.Length);

            byte[] stored = File.ReadAllBytes(Path.Combine(folder, "secret.bin.fnenc"));
            Assert.Equal(plain.Length, stored.Length);
            Assert.NotEqual(plain, stored);
            byte[] body;
            Assert.Equal(HttpStatusCode.OK, Request(settings, "GET", "/secret.bin", out body).StatusCode);
            Assert.Equal(plain, body);
            settings.Disconnect();
        }

        [Fact]
        public void HeadAnswersOkWithTheFileDate()
        {
            string path = Path.Combine(folder, "dated.txt");
            File.WriteAllText(path, "dated");
            var date = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            // The file's write time is set to a whole-second UTC value. The HEAD test expects that
            // exact value back in Last-Modified, in RFC 1123 form ("R").
            File.SetLastWriteTimeUtc(path, date);
            var settings = Settings();
            Assert.True(settings.Connect());

            byte[] body;
            var response = Request(settings, "HEAD", "/dated.txt", out body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(date.ToString("R"), response.Headers["Last-Modified"]);
            settings.Disconnect();
        }

        [Fact]
        public void CreateOrRenameOntoAListedOrDeletedName()
        {
            File.WriteAllText(Path.Combine(folder, "a.txt"), "old");
            // The file belongs to the test user, and 666 lets drivesftp overwrite it.
            SftpServerFixture.Run("chmod", "666 " + Path.Combine(folder, "a.txt"));
            var settings = Settings();
            Assert.True(settings.Connect());
            var root = (DriveFolder)new DriveRoot(settings).Root;
            // Enumerating Items loads the folder's listing, so a.txt is already known to the store
            // when CreateDocument is called with that name.
            foreach (var item in root.Items) { }

            // Creating a document onto an existing name and writing to it must replace the old
            // content: "old" becomes "AB".
            var file = (DriveFile)root.CreateDocument("a.txt");
            using (var stream = file.OpenWrite(true))
                file.WriteChunk(stream, new byte[] { 65, 66 }, 2);
            Assert.Equal("AB", File.ReadAllText(Path.Combine(folder, "a.txt")));

            // After the delete, the name is free on disk but can still be in the folder's loaded
            // listing; the second create must work anyway.
            root.Delete(file);
            Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
            var again = (DriveFile)root.CreateDocument("a.txt");
            using (var stream = again.OpenWrite(true))
                again.WriteChunk(stream, new byte[] { 67 }, 1);
            // Renamed away and back onto the name the folder still holds for it.
            root.RenameItem(root.RenameItem(again, "b.txt"), "a.txt");
            Assert.Equal("C", File.ReadAllText(Path.Combine(folder, "a.txt")));
            settings.Disconnect();
        }
    }
}
