/*
 * Checks folder sync from a local source folder to a mapped drive on FTP, S3 and SFTP stores.
 * Syncing builds the pieces: source folders from "path=text" specs, sync pairs, profiles for the
 * local test servers, and plain GETs against a connected profile's internal HTTP port. Tests open
 * a MainForm through Connecting, click its buttons or invoke its private RunSync, and then read
 * the remote side back through the store client, the SFTP folder on disk or HTTP. The "ftp" and
 * "s3" collections keep tests that share those servers from running at once; SFTP uses
 * SftpServerFixture as a class fixture.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Host.Server.Storage.Remote;
using Server.Remote.FileSystem;
using Xunit;
using static DriveMaker.Tests.FormDriver;

namespace DriveMaker.Tests
{
    static class Syncing
    {
        /// <summary>A local folder holding the given "path=text" files.</summary>
        public static string Source(params string[] files)
        {
            string dir = Connecting.TempDir();
            foreach (string file in files)
            {
                // The part before the first '=' is a relative path that may contain subfolders,
                // which are created first. The part after it is written as the file's text.
                string path = Path.Combine(dir, file.Split('=')[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Split('=')[1]);
            }
            return dir;
        }

        public static SyncFolderPair Pair(string source, string target)
        {
            return new SyncFolderPair() { m_SourceFolder = source, m_TargetFolder = target };
        }

        /// <summary>A profile of the local FTP, S3 or SFTP server (SFTP on the given folder).</summary>
        public static SiteProfile Profile(string store, S3ServerFixture s3, string sftpFolder, string letter)
        {
            // Every store starts from the FTP profile for that letter, so shared defaults such as
            // the internal port come from it. S3 and SFTP then replace only the type and the store
            // fields. The S3 secret is kept protected, the way a saved profile holds it.
            SiteProfile profile = Connecting.FtpProfile(letter);
            if (store == "s3")
            {
                profile.Type = SiteProfile.ServerType.S3;
                profile.S3Config = new S3Settings
                {
                    StorageType = "s3compatible", ServiceUrl = S3ServerFixture.Url, AuthRegion = "us-east-1", ForcePathStyle = true,
                    UseV4Signature = true, BucketName = S3ServerFixture.Bucket, AccessKeyId = s3.AccessKey,
                    SecretAccessKey = KeyProtector.Protect(s3.SecretKey), StorageClass = "STANDARD",
                };
            }
            else if (store == "sftp")
            {
                profile.Type = SiteProfile.ServerType.Sftp;
                profile.ServerAddress = "127.0.0.1" + sftpFolder;
                profile.Port = 2222;
                profile.UserName = "drivesftp";
            }
            return profile;
        }

        /// <summary>The status of a GET through the profile's local server, and the body when it is 200.</summary>
        public static HttpStatusCode Get(SiteProfile profile, string path, out byte[] body)
        {
            // DownloadData throws WebException for non-success statuses, so the status is read
            // from the attached response and body stays null. Failures with no response propagate
            // to the test.
            body = null;
            try
            {
                using (var client = new WebClient())
                    body = client.DownloadData("http://127.0.0.1:" + profile.InternalPort + path);
                return HttpStatusCode.OK;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        public static System.Threading.Timer SyncTimer(MainForm form)
        {
            // Reads MainForm's private connections dictionary. Single requires exactly one open
            // connection, and SyncTimer is a field read by reflection on that connection's runtime
            // type.
            object connection = Get<IDictionary>(form, "connections").Values.Cast<object>().Single();
            return (System.Threading.Timer)connection.GetType().GetField("SyncTimer").GetValue(connection);
        }
    }

    [Collection("ftp")]
    public class FtpSyncTests
    {
        [Theory]
        [InlineData(@"U:\dir\sub", "/dir/sub")]
        [InlineData(@"u:\dir\sub\", "/dir/sub")]
        [InlineData(@"U:\", "")]
        public void ADriveFolderIsTheSamePathOnTheRemote(string target, string remote)
        {
            // The drive letter and any trailing backslash are dropped, backslashes become slashes
            // and letter case does not matter. So U:\dir\sub maps to /dir/sub, and a drive root
            // maps to an empty string.
            Assert.Equal(remote, FolderSync.ToRemotePath(target));
        }

        [Fact]
        public void RunSyncUploadsNewAndResizedFilesUnderTheBaseFolderAndDeletesOnlyWhenAsked()
        {
            // The remote starts with three files. a.txt holds "999", three bytes against the
            // source's one, so it must be replaced. same.txt holds "zz", the same size as the
            // source's "yy", so it must be kept. old.txt has no source file, so it survives until
            // deletions are propagated.
            RemoteFileSystem ftp = Connecting.Ftp();
            string target = "/b" + Guid.NewGuid().ToString("N");
            Assert.True(ftp.Session.CreateDirectory(target));
            Assert.True(ftp.Session.CreateDirectory(target + "/dir"));
            Assert.True(ftp.Session.CreateDirectory(target + "/dir/sub"));
            Connecting.FtpWrite(ftp, target + "/dir/sub/a.txt", "999");
            Connecting.FtpWrite(ftp, target + "/dir/sub/same.txt", "zz");
            Connecting.FtpWrite(ftp, target + "/dir/sub/old.txt", "x");

            string source = Syncing.Source("a.txt=1", "same.txt=yy", "deep/b.txt=22");
            string log = Path.Combine(Connecting.TempDir(), "site.log");
            // The FTP URL carries the base folder, so U:\dir\sub resolves under target on the
            // server.
            SiteProfile profile = Connecting.FtpProfile("U", "ftp://127.0.0.1" + target);
            profile.LogFilePath = log;
            // The first pair fails (no such source) and the second still runs.
            profile.SyncFolders = new[] { Syncing.Pair(source + "-missing", @"U:\gone"), Syncing.Pair(source, @"U:\dir\sub") };

            MainForm form = null;
            var messages = Run(() =>
            {
                form = Connecting.Form(profile);
                Connecting.Click(form, 0, "EditButton_Click");
            }, dialog => Call(dialog, "RunSyncButton_Click"));
            Assert.Empty(messages);

            Assert.Equal("1", Connecting.FtpRead(ftp, target + "/dir/sub/a.txt"));
            Assert.Equal("22", Connecting.FtpRead(ftp, target + "/dir/sub/deep/b.txt"));
            // Same size counts as unchanged.
            Assert.Equal("zz", Connecting.FtpRead(ftp, target + "/dir/sub/same.txt"));
            Assert.Equal("x", Connecting.FtpRead(ftp, target + "/dir/sub/old.txt"));
            Assert.Contains("Sync of " + source + "-missing to U:\\gone failed", File.ReadAllText(log));

            // The same profile is synced again with deletion propagation on. Then old.txt must be
            // gone, so GetFileSize throws, while the synced b.txt stays.
            form.Profiles[0].SyncPropagateDeletions = true;
            Run(() => Connecting.Invoke(form, "RunSync", form.Profiles[0]));
            Assert.Throws<System.Net.WebException>(() => ftp.Session.GetFileSize(target + "/dir/sub/old.txt"));
            Assert.Equal("22", Connecting.FtpRead(ftp, target + "/dir/sub/deep/b.txt"));
        }
    }

    [Collection("s3")]
    public class S3SyncTests
    {
        private readonly S3ServerFixture s3;

        public S3SyncTests(S3ServerFixture s3)
        {
            this.s3 = s3;
        }

        [Fact]
        public void SyncOnConnectionUploadsToTheBucketAndPropagatesDeletions()
        {
            // RunSyncUponConnection makes Connect start the sync by itself. stale.txt is written
            // under the prefix beforehand, so propagated deletions must remove it and leave only
            // a.txt (3 bytes) and sub/b.txt (2 bytes).
            SiteProfile profile = Syncing.Profile("s3", s3, null, "V");
            profile.RunSyncUponConnection = true;
            profile.SyncPropagateDeletions = true;
            string prefix = "s" + Guid.NewGuid().ToString("N");
            profile.SyncFolders = new[] { Syncing.Pair(Syncing.Source("a.txt=abc", "sub/b.txt=de"), @"V:\" + prefix) };

            StorageProvider provider = StorageProvider.FromProfile(profile);
            Assert.True(provider.Connect());
            byte[] stale = { 1 };
            provider.Client.WriteStream(null, prefix + "/stale.txt", new MemoryStream(stale), 1, DateTime.Now);

            var messages = Run(() =>
            {
                MainForm form = Connecting.Form(profile);
                Connecting.Click(form, 0, "ConnectButton_Click");
                Connecting.Click(form, 0, "DisconnectButton_Click");
            });
            Assert.Empty(messages);

            DirectoryListing top = provider.Client.GetDirectory(prefix);
            Assert.Equal(new[] { "a.txt=3" }, top.GetFiles().Select(f => f.Filename + "=" + f.Size).ToArray());
            Assert.Equal(new[] { "b.txt=2" }, provider.Client.GetDirectory(prefix + "/sub").GetFiles().Select(f => f.Filename + "=" + f.Size).ToArray());
        }
    }

    public class SftpSyncTests : IClassFixture<SftpServerFixture>
    {
        private readonly SftpServerFixture server;

        public SftpSyncTests(SftpServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void RepeatSyncUploadsWhileConnectedAndStopsOnDisconnect()
        {
            // The SFTP server is local, so its files are read here directly.
            string remote = server.NewFolder();
            string source = Syncing.Source("a.txt=abc");

            SiteProfile profile = Syncing.Profile("sftp", null, remote, "W");
            // RunSyncUponConnection is left off, so connecting alone must not upload anything.
            // Only the timer, set to one minute, does.
            profile.RepeatSync = true;
            profile.RepeatSyncMinutes = 1;
            profile.SyncFolders = new[] { Syncing.Pair(source, @"W:\up\load") };

            System.Threading.Timer timer = null;
            // Starts as true so the assertion also fails if the body stops before the check.
            bool uploadedBeforeTimer = true;
            Run(() =>
            {
                MainForm form = Connecting.Form(profile);
                Connecting.Click(form, 0, "ConnectButton_Click");
                timer = Syncing.SyncTimer(form);
                uploadedBeforeTimer = File.Exists(Path.Combine(remote, "up/load/a.txt"));
                // Lets the minute pass at once.
                timer.Change(TimeSpan.Zero, TimeSpan.FromMinutes(1));
                // The store creates the file before it writes it.
                for (int i = 0; i < 100 && !(File.Exists(Path.Combine(remote, "up/load/a.txt")) && File.ReadAllText(Path.Combine(remote, "up/load/a.txt")) == "abc"); i++)
                    Thread.Sleep(100);
                // Disconnecting must dispose the sync timer, which is why a later Change throws
                // ObjectDisposedException.
                Connecting.Click(form, 0, "DisconnectButton_Click");
            });
            Assert.False(uploadedBeforeTimer);
            Assert.Equal("abc", File.ReadAllText(Path.Combine(remote, "up/load/a.txt")));
            Assert.Throws<ObjectDisposedException>(() => timer.Change(TimeSpan.Zero, TimeSpan.FromMinutes(1)));
        }
    }

    /// <summary>Sync of a connected profile, the same for the three stores.</summary>
    [Collection("s3")]
    public class StoreSyncTests : IClassFixture<SftpServerFixture>
    {
        private readonly S3ServerFixture s3;
        private readonly SftpServerFixture sftp;

        public StoreSyncTests(S3ServerFixture s3, SftpServerFixture sftp)
        {
            this.s3 = s3;
            this.sftp = sftp;
        }

        [Theory]
        [InlineData("ftp")]
        [InlineData("s3")]
        [InlineData("sftp")]
        public void SyncedFilesAndDeletionsAreOnTheDriveAtOnceWithTheCacheOn(string store)
        {
            // Each run gets its own SFTP folder and a unique top folder, so the three stores' runs
            // do not see each other's files.
            SiteProfile profile = Syncing.Profile(store, s3, sftp.NewFolder(), "S");
            profile.SyncPropagateDeletions = true;
            string source = Syncing.Source("one.txt=one", "inner/two.bin=two");
            string top = "t" + Guid.NewGuid().ToString("N");
            profile.SyncFolders = new[] { Syncing.Pair(source, @"S:\" + top + @"\sub") };

            var status = new HttpStatusCode[3];
            byte[] one = null, two = null, gone;
            Run(() =>
            {
                MainForm form = Connecting.Form(profile);
                Connecting.Click(form, 0, "ConnectButton_Click");
                // Caches the root listing, which lacks the target.
                status[0] = Syncing.Get(profile, "/" + top + "/sub/one.txt", out gone);
                // The sync must make the new files visible through the cached drive at once.
                // Later, after two.bin is deleted locally and a second sync propagates the
                // deletion, its GET must be 404 again.
                Connecting.Invoke(form, "RunSync", profile);
                Syncing.Get(profile, "/" + top + "/sub/one.txt", out one);
                status[1] = Syncing.Get(profile, "/" + top + "/sub/inner/two.bin", out two);
                File.Delete(Path.Combine(source, "inner", "two.bin"));
                Connecting.Invoke(form, "RunSync", profile);
                status[2] = Syncing.Get(profile, "/" + top + "/sub/inner/two.bin", out gone);
                Connecting.Click(form, 0, "DisconnectButton_Click");
            });
            Assert.Equal(new[] { HttpStatusCode.NotFound, HttpStatusCode.OK, HttpStatusCode.NotFound }, status);
            Assert.Equal("one", Encoding.ASCII.GetString(one));
            Assert.Equal("two", Encoding.ASCII.GetString(two));
        }

        [Theory]
        [InlineData("ftp")]
        [InlineData("s3")]
        [InlineData("sftp")]
        public void WithEncryptionOnSyncStoresEachFileAsTheDriveWritesIt(string store)
        {
            // The same SFTP folder backs both profiles. For FTP and S3, the unique top folder
            // keeps runs apart.
            string folder = sftp.NewFolder();
            SiteProfile profile = Syncing.Profile(store, s3, folder, "S");
            profile.EncryptFiles = true;
            profile.DataPassword = "data secret";
            profile.SyncPropagateDeletions = true;
            profile.LogFilePath = Path.Combine(Connecting.TempDir(), "site.log");
            // The same server seen without encryption: stored names and bytes.
            SiteProfile raw = Syncing.Profile(store, s3, folder, "R");
            // R has no cache, so every GET shows what is on the server at that moment.
            raw.UseCache = false;
            string source = Syncing.Source("a.txt=plain text");
            // Past one chunk, with a tail that is not a whole cipher block.
            byte[] big = new byte[6 * 1024 * 1024 + 21];
            new Random(5).NextBytes(big);
            File.WriteAllBytes(Path.Combine(source, "big.bin"), big);
            string top = "/e" + Guid.NewGuid().ToString("N");
            profile.SyncFolders = new[] { Syncing.Pair(source, @"S:\" + top.Substring(1)) };

            var status = new HttpStatusCode[4];
            byte[] plain = null, stored = null, served = null, unused;
            int uploads = 0;
            Run(() =>
            {
                // Profile 0 is the encrypted one and profile 1 is the raw view. Both are connected
                // before syncing.
                MainForm form = Connecting.Form(profile, raw);
                Connecting.Click(form, 0, "ConnectButton_Click");
                Connecting.Click(form, 1, "ConnectButton_Click");
                Connecting.Invoke(form, "RunSync", profile);
                // Under the raw view, a.txt exists only as a.txt.fnenc. Its stored length equals
                // "plain text", 10 bytes, but its bytes differ, while the encrypted profile serves
                // the plain text and big.bin byte for byte.
                status[0] = Syncing.Get(raw, top + "/a.txt", out unused);
                status[1] = Syncing.Get(raw, top + "/a.txt.fnenc", out stored);
                Syncing.Get(profile, top + "/a.txt", out plain);
                Syncing.Get(profile, top + "/big.bin", out served);
                Connecting.Invoke(form, "RunSync", profile);
                // The second sync must find both files unchanged, so the log holds only the first
                // run's two uploads.
                uploads = File.ReadAllLines(profile.LogFilePath).Count(line => line.Contains("Sync upload"));
                File.Delete(Path.Combine(source, "a.txt"));
                Connecting.Invoke(form, "RunSync", profile);
                // After a.txt is deleted from the source, the third sync must remove a.txt.fnenc
                // and leave big.bin.fnenc in place.
                status[2] = Syncing.Get(raw, top + "/a.txt.fnenc", out unused);
                status[3] = Syncing.Get(raw, top + "/big.bin.fnenc", out unused);
                Connecting.Click(form, 1, "DisconnectButton_Click");
                Connecting.Click(form, 0, "DisconnectButton_Click");
            });
            Assert.Equal(new[] { HttpStatusCode.NotFound, HttpStatusCode.OK, HttpStatusCode.NotFound, HttpStatusCode.OK }, status);
            Assert.Equal("plain text", Encoding.ASCII.GetString(plain));
            Assert.Equal(10, stored.Length);
            Assert.NotEqual("plain text", Encoding.ASCII.GetString(stored));
            Assert.Equal(big, served);
            Assert.Equal(2, uploads);
        }
    }
}
