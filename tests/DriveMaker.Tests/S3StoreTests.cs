/*
 * Runs StorageProvider against a local S3-compatible server. A shared fixture makes credentials
 * and a bucket, and each test writes under its own random prefix so tests can share that bucket.
 * Tests connect with a profile and write objects through the client. They then check listings and
 * dates directly, or serve the store through LocalServer and DriveFileSystem and fetch it over
 * HTTP. Encryption is checked by reading the raw stored object and comparing it with the plain
 * data served back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Drive.Server.Storage;
using Host.Server.Storage.Remote;
using Vault.Server;
using Xunit;

namespace DriveMaker.Tests
{
    using DriveFolder = Host.Server.Storage.Remote.DriveFolder;

    /// <summary>
    /// The S3 replacement (moto on 127.0.0.1:5055, started through s3server.py when nothing listens
    /// there yet) with signatures checked: an IAM user with a fresh access key and the bucket are
    /// made while auth is off, then auth is switched on through moto's reset-auth call.
    /// </summary>
    public class S3ServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5055";
        public const string Bucket = "drivebucket";
        /// <summary>
        /// Filled from the CreateAccessKey answer and used by every profile the tests build.
        /// </summary>
        public readonly string AccessKey, SecretKey;
        private readonly Process process;

        public S3ServerFixture()
        {
            // A server already on the port is reused. process then stays null, so Dispose does not
            // try to kill it.
            if (!FtpServerFixture.IsListening(5055))
            {
                // The path is relative to the test output folder, five levels up.
                string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/s3server.py");
                process = Process.Start(new ProcessStartInfo("python3", script + " -H 127.0.0.1 -p 5055")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
                // Reading both redirected streams asynchronously keeps the child from blocking on
                // full pipes.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                // Waits at most 150 × 100 ms = 15 seconds for the port. If it never opens, setup
                // continues and the first request fails.
                for (int i = 0; i < 150 && !FtpServerFixture.IsListening(5055); i++)
                    Thread.Sleep(100);
            }
            // The reset-auth body is sent as given, "inf" before the unsigned setup requests and
            // "0" after them.
            Post("/moto-api/reset-auth", "inf", null);
            // An 8-character random suffix keeps the user name new when an already running server
            // is reused.
            string user = "drive" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Iam("CreateUser&UserName=" + user);
            // The policy allows every action on every resource, so the key can do all the bucket
            // work the tests need.
            Iam("PutUserPolicy&UserName=" + user + "&PolicyName=all&PolicyDocument=" + Uri.EscapeDataString(
                "{\"Version\":\"2012-10-17\",\"Statement\":[{\"Effect\":\"Allow\",\"Action\":\"*\",\"Resource\":\"*\"}]}"));
            string key = Iam("CreateAccessKey&UserName=" + user);
            // The lazy match stops at the next tag. When there is no match, Groups[1].Value is an
            // empty string.
            AccessKey = Regex.Match(key, "<AccessKeyId>(.*?)<").Groups[1].Value;
            SecretKey = Regex.Match(key, "<SecretAccessKey>(.*?)<").Groups[1].Value;
            try { Send("PUT", "/" + Bucket, null, "s3"); } catch (WebException) { } // already there
            Post("/moto-api/reset-auth", "0", null);
        }

        private static string Iam(string action)
        {
            return Send("POST", "/", "Action=" + action + "&Version=2010-05-08", "iam");
        }

        private static string Post(string path, string body, string service)
        {
            return Send("POST", path, body, service);
        }

        // Unsigned requests, taken while auth is off; the Authorization header only names the service.
        private static string Send(string method, string path, string body, string service)
        {
            // A null service sends a plain text body without an Authorization header, as the
            // reset-auth calls use.
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Method = method;
            request.ContentType = service == null ? "text/plain" : "application/x-www-form-urlencoded";
            if (service != null)
                request.Headers["Authorization"] = "AWS4-HMAC-SHA256 Credential=test/20200101/us-east-1/" + service + "/aws4_request, SignedHeaders=host, Signature=0";
            // A null body is sent as zero bytes with ContentLength 0.
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            request.ContentLength = data.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(data, 0, data.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            // Errors are ignored so that Dispose always goes on to stop the process.
            try { Post("/moto-api/reset-auth", "inf", null); } catch { }
            if (process == null)
                return;
            // Waits up to 5 seconds after Kill. Errors are ignored, for example when the process
            // has already ended.
            try { process.Kill(); process.WaitForExit(5000); } catch { }
        }
    }

    /// <summary>
    /// xUnit builds one S3ServerFixture for every class in collection "s3" and does not run that
    /// collection's tests in parallel with each other.
    /// </summary>
    [CollectionDefinition("s3")]
    public class S3Collection : ICollectionFixture<S3ServerFixture>
    {
    }

    [Collection("s3")]
    public class S3StoreTests
    {
        private readonly S3ServerFixture s3;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own key prefix.
        /// </summary>
        private readonly string prefix = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public S3StoreTests(S3ServerFixture s3)
        {
            this.s3 = s3;
        }

        /// <summary>
        /// The secret is passed through KeyProtector.Protect because the profile holds it in
        /// protected form.
        /// </summary>
        private SiteProfile Profile(bool preserveFileDate = false, string secret = null, string bucket = S3ServerFixture.Bucket)
        {
            var profile = new SiteProfile();
            // The local server is reached by IP over plain HTTP, which is why path-style
            // addressing is used and SSL is off.
            profile.S3Config = new S3Settings
            {
                StorageType = "s3compatible",
                ServiceUrl = S3ServerFixture.Url,
                AuthRegion = "us-east-1",
                UseSsl = false,
                ForcePathStyle = true,
                UseV4Signature = true,
                BucketName = bucket,
                AccessKeyId = s3.AccessKey,
                SecretAccessKey = KeyProtector.Protect(secret ?? s3.SecretKey),
                StorageClass = "STANDARD",
                PreserveFileDate = preserveFileDate,
            };
            return profile;
        }

        private StorageProvider Connected(SiteProfile profile)
        {
            // FromProfile does not connect. Connect reports failure by returning false, as the
            // failure test relies on.
            StorageProvider provider = StorageProvider.FromProfile(profile);
            Assert.True(provider.Connect());
            return provider;
        }

        private static void Put(StorageProvider provider, string key, byte[] data)
        {
            // Writes straight through the client with a null first argument and the current time
            // as the file date.
            provider.Client.WriteStream(null, key, new MemoryStream(data), data.Length, DateTime.Now);
        }

        // Serves the store of the profile and hands the base URL of the local server to use.
        private static void Serve(StorageProvider provider, Action<string> use)
        {
            // The server is stopped in finally, so a failing assert inside use does not leave it
            // listening.
            int port = Connecting.FreePort();
            var server = new LocalServer(new DriveFileSystem(provider), port, null);
            server.Start();
            try { use("http://127.0.0.1:" + port + "/"); }
            finally { server.Stop(); }
        }

        private static HttpStatusCode Status(Func<WebResponse> call)
        {
            // Both success and error responses yield a status code. A WebException without a
            // response, such as a refused connection, still propagates.
            try { using (var r = (HttpWebResponse)call()) return r.StatusCode; }
            catch (WebException e) when (e.Response != null) { return ((HttpWebResponse)e.Response).StatusCode; }
        }

        private static byte[] Random(int length, int seed)
        {
            var data = new byte[length];
            // A fixed seed gives the same bytes on every run.
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void Connect_and_disconnect_a_profile()
        {
            StorageProvider provider = Connected(Profile());
            Assert.NotNull(provider.GetDirectory("/"));

            provider.Client.Disconnect();
            // Assert.Throws requires exactly Exception, not a subclass, once the client is
            // disconnected.
            Assert.Throws<Exception>(() => provider.Client.GetDirectory("/"));
        }

        [Fact]
        public void Connect_fails_on_a_wrong_secret_a_missing_bucket_or_a_missing_data_password()
        {
            // A wrong secret fails the signature check and a missing bucket fails too. Both return
            // false instead of throwing.
            Assert.False(StorageProvider.FromProfile(Profile(secret: "wrong" + s3.SecretKey)).Connect());
            Assert.False(StorageProvider.FromProfile(Profile(bucket: "no-such-bucket")).Connect());

            SiteProfile profile = Profile();
            profile.EncryptFiles = true;
            // EncryptFiles with an empty DataPassword must refuse to connect and leave
            // EncryptionEnabled off.
            profile.DataPassword = "";
            StorageProvider provider = StorageProvider.FromProfile(profile);
            Assert.False(provider.Connect());
            Assert.False(provider.EncryptionEnabled);
        }

        [Fact]
        public void Get_serves_exact_bytes_at_the_root_and_in_a_folder_and_404_for_a_missing_key()
        {
            StorageProvider provider = Connected(Profile());
            byte[] small = Encoding.UTF8.GetBytes("hello from the bucket");
            // 4 × 1024 × 1024 + 4097 = 4,198,401 bytes, an odd length over 4 MiB, which must come
            // back byte for byte.
            byte[] big = Random(4 * 1024 * 1024 + 4097, 1);
            Put(provider, prefix + ".txt", small);
            Put(provider, prefix + "/sub dir/big.bin", big);

            Serve(provider, url =>
            {
                using (var web = new WebClient())
                {
                    Assert.Equal(small, web.DownloadData(url + prefix + ".txt"));
                    // The space in the key is sent as %20 and must resolve to the "sub dir"
                    // folder.
                    Assert.Equal(big, web.DownloadData(url + prefix + "/sub%20dir/big.bin"));
                }
                Assert.Equal(HttpStatusCode.NotFound, Status(() => WebRequest.Create(url + prefix + "/missing.bin").GetResponse()));
                // A key that exists at the root must still give 404 when asked for under a folder
                // that does not exist.
                Assert.Equal(HttpStatusCode.NotFound, Status(() => WebRequest.Create(url + "no-folder/" + prefix + ".txt").GetResponse()));
            });
        }

        // A file of the store written through its own WriteContent (multipart, with the given date).
        private static void Write(StorageProvider provider, string path, byte[] data, DateTime date)
        {
            // The writer is built directly with a null first argument. The NonSeekable stream
            // makes it rely on the length argument.
            new IChunkWriter(null, provider, path, new DriveEntryInfo(null), false).WriteContent(new NonSeekable(data), data.Length, date);
        }

        private class NonSeekable : MemoryStream
        {
            public NonSeekable(byte[] data) : base(data) { }
            public override bool CanSeek { get { return false; } }
            /// <summary>
            /// Length throws, so any code that asks the stream for its length fails the test.
            /// </summary>
            public override long Length { get { throw new NotSupportedException(); } }
        }

        [Fact]
        public void Get_serves_a_file_stored_encrypted_as_its_plain_content()
        {
            SiteProfile profile = Profile(preserveFileDate: true);
            profile.EncryptFiles = true;
            profile.DataPassword = "data password";
            // 6,291,456 + 16,000 + 5 = 6,307,845 bytes, which leaves a remainder of 5 when divided
            // by 16, so the data does not end on a 16-byte boundary.
            byte[] plain = Random(6 * 1024 * 1024 + 1000 * 16 + 5, 2);
            var date = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);

            StorageProvider writer = Connected(profile);
            // The file is written through DriveFileSystem's root folder, as the server would write
            // it, not through the client.
            var folder = (DriveFolder)((DriveFolder)new DriveFileSystem(writer).Root).CreateCollection(prefix);
            var document = (IChunkWriter)folder.CreateDocument("secret.bin");
            document.WriteContent(new NonSeekable(plain), plain.Length, date);

            // A second provider, connected from the same profile, reads with no state shared with
            // the writer.
            StorageProvider reader = Connected(profile);
            var stored = new MemoryStream();
            // The stored object has ".fnenc" appended to its name, while the served URL uses the
            // plain name.
            using (Stream raw = reader.Client.OpenRead(prefix + "/secret.bin.fnenc"))
                raw.CopyTo(stored);
            // The stored length equals the plain length, so nothing is added to it, yet the first
            // 64 bytes differ.
            Assert.Equal(plain.Length, stored.Length);
            Assert.NotEqual(plain.Take(64), stored.ToArray().Take(64));
            // With PreserveFileDate, the listing gives the date passed to WriteContent instead of
            // the upload time.
            Assert.Equal(date, reader.GetDirectory("/" + prefix).Single().FileDateTime);

            Serve(reader, url =>
            {
                using (var web = new WebClient())
                    Assert.Equal(plain, web.DownloadData(url + prefix + "/secret.bin"));
            });
        }

        [Fact]
        public void Head_answers_200_with_the_objects_last_modified()
        {
            StorageProvider provider = Connected(Profile());
            // The two-second margins absorb clock differences and the whole-second precision of
            // Last-Modified.
            DateTime before = DateTime.UtcNow.AddSeconds(-2);
            Put(provider, prefix + "/dated.txt", new byte[] { 1, 2, 3 });
            DateTime after = DateTime.UtcNow.AddSeconds(2);

            Serve(provider, url =>
            {
                var request = (HttpWebRequest)WebRequest.Create(url + prefix + "/dated.txt");
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    // The header is parsed and converted to UTC so it compares with the UTC
                    // window.
                    DateTime modified = DateTime.Parse(response.Headers["Last-Modified"]).ToUniversalTime();
                    Assert.InRange(modified, before, after);
                }
            });
        }

        [Fact]
        public void Listing_gives_direct_children_collapsed_folders_markers_and_the_stored_date()
        {
            StorageProvider provider = Connected(Profile(preserveFileDate: true));
            var date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Put(provider, prefix + "/a.txt", new byte[] { 1 });
            Put(provider, prefix + "/deep/er/b.txt", new byte[] { 2 });
            Put(provider, prefix + "/deep/c.txt", new byte[] { 3 });
            // CreateDirectory leaves a folder marker that lists as a directory even though it
            // holds no files.
            provider.Client.CreateDirectory(prefix + "/marker");
            Write(provider, "/" + prefix + "/dated.bin", new byte[] { 4, 5 }, date);
            // The path uses backslashes and the body is empty with length 0. The listing shows it
            // under the same prefix, so backslashes act as separators.
            provider.Client.WriteStream(null, "\\" + prefix + "\\empty.txt", Stream.Null, 0, date);

            DirectoryListing listing = provider.Client.GetDirectory("/" + prefix);
            // Only direct children are listed. deep/er/b.txt and deep/c.txt collapse into one
            // "deep" entry. Ordinal sorting keeps the expected order fixed.
            Assert.Equal(new[] { "/" + prefix + "/a.txt", "/" + prefix + "/dated.bin", "/" + prefix + "/deep", "/" + prefix + "/empty.txt", "/" + prefix + "/marker" },
                listing.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(new[] { "deep", "marker" },
                listing.Where(e => e.Kind == DriveEntryInfo.EntryKind.Directory).Select(e => e.Filename).OrderBy(n => n));
            Assert.Equal(date, listing.Single(e => e.Filename == "dated.bin").FileDateTime);
            // a.txt was written through Put, which passes the current time, so its date must fall
            // within a minute of now.
            Assert.InRange(listing.Single(e => e.Filename == "a.txt").FileDateTime.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            Assert.Equal(new[] { "/" + prefix + "/deep/c.txt", "/" + prefix + "/deep/er" },
                provider.Client.GetDirectory(prefix + "/deep/").Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void Listing_without_preserve_file_date_gives_the_objects_own_date()
        {
            StorageProvider provider = Connected(Profile(preserveFileDate: false));
            Write(provider, "/" + prefix + "/dated.bin", new byte[] { 4 }, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));

            // Without PreserveFileDate, the date given at write time is ignored and the object's
            // own time near now is shown.
            Assert.InRange(provider.Client.GetDirectory(prefix).Single().FileDateTime.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}
