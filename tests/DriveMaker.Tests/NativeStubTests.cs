/*
 * Mapping tests check that Map and Disconnect return true in several situations, while
 * lastErrorCode and lastErrorMessage record what actually happened. Because a mapping lasts until
 * Disconnect, every mapping test disconnects what it mapped, and each uses its own drive letters
 * and port. LocalFiles subclasses FtpClient only to reach its protected file helpers. The file
 * tests use a fresh temporary name and delete what they create.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DriveMaker.Tests
{
    /// <summary>
    /// NetworkDrive and FtpClient's local file calls against the stand-in in stubs/native (mapped by
    /// App.config). Each test uses its own drive letters.
    /// </summary>
    public class NativeStubTests
    {
        /// <summary>
        /// Makes FtpClient's protected local-file helpers callable from the tests.
        /// </summary>
        class LocalFiles : FtpClient
        {
            public LocalFiles() : base(false, "/") { }
            /// <summary>
            /// Read passes the name through ToExtendedPath first, while the other helpers take the
            /// plain path.
            /// </summary>
            public FileStream Read(string name) { return OpenReadStream(ToExtendedPath(name), FileShare.Read); }
            public FileStream Create(string name) { return CreateWriteStream(name); }
            public FileStream Append(string name) { return OpenAppendStream(name); }
            public long Size(string name) { return GetLocalFileSize(name); }
            public void Delete(string name) { DeleteLocalFile(name); }
        }

        static NetworkDrive Drive(string local, string remote)
        {
            return new NetworkDrive() { LocalName = local, RemoteName = remote, UserName = "u", Password = "p" };
        }

        [Fact]
        public void MapIsListedUntilDisconnected()
        {
            NetworkDrive first = Drive("M:", @"\\127.0.0.1@9101\DavWWWRoot");
            Assert.True(first.Map());
            Assert.True(first.isConnected);

            // The same remote under another letter is found by enumeration, so nothing is added.
            NetworkDrive second = Drive("N:", @"\\127.0.0.1@9101\davwwwroot");
            Assert.True(second.Map());
            // Map returns true but isConnected stays false, because this object reused an existing
            // mapping instead of making one.
            Assert.False(second.isConnected);

            Assert.True(first.Disconnect());
            Assert.Equal(0u, first.lastErrorCode);
            // Success still fills the message, with the system text and its trailing CRLF.
            Assert.Equal("The operation completed successfully.\r\n", first.lastErrorMessage);

            // With the first mapping gone, the same remote is no longer found, so the second
            // object now connects under N:.
            Assert.True(second.Map());
            Assert.True(second.isConnected);
            Assert.True(second.Disconnect());
        }

        [Fact]
        public void TakenLetterAndMissingConnectionCountAsSuccess()
        {
            NetworkDrive owner = Drive("P:", @"\\127.0.0.1@9102\DavWWWRoot");
            Assert.True(owner.Map());

            // The lower-case p: names the letter that owner already holds, with a different
            // remote.
            NetworkDrive other = Drive("p:", @"\\127.0.0.1@9103\DavWWWRoot");
            Assert.True(other.Map());
            // Map still returns true, and the in-use code 85 and its text are kept for the caller
            // to read.
            Assert.Equal(85u, other.lastErrorCode);
            Assert.Equal("The local device name is already in use.\r\n", other.lastErrorMessage);

            Assert.True(owner.Disconnect());
            // other never made a connection, yet Disconnect returns true and records code 2250.
            Assert.True(other.Disconnect());
            Assert.Equal(2250u, other.lastErrorCode);
            Assert.Equal("This network connection does not exist.\r\n", other.lastErrorMessage);
        }

        [Fact]
        public void LocalFilesAreCreatedAppendedMeasuredReadAndDeleted()
        {
            var files = new LocalFiles();
            // A GUID in the name keeps runs and tests from colliding in the shared temp folder.
            string name = Path.Combine(Path.GetTempPath(), "stub-" + Guid.NewGuid().ToString("N") + ".txt");

            // Append creates the file when it is missing. The first call writes "abc" to a new
            // file and the second adds "de", so the size is 5.
            using (FileStream stream = files.Append(name))
                stream.Write(Encoding.ASCII.GetBytes("abc"), 0, 3);
            using (FileStream stream = files.Append(name))
                stream.Write(Encoding.ASCII.GetBytes("de"), 0, 2);
            Assert.Equal(5, files.Size(name));
            using (var reader = new StreamReader(files.Read(name)))
                Assert.Equal("abcde", reader.ReadToEnd());

            files.Delete(name);
            Assert.False(File.Exists(name));
            // After the delete, Create succeeds on the free name. The error test shows Create
            // refusing an existing file.
            using (FileStream stream = files.Create(name))
                stream.Write(Encoding.ASCII.GetBytes("x"), 0, 1);
            Assert.Equal("x", File.ReadAllText(name));
            files.Delete(name);
        }

        [Fact]
        public void LocalFileErrorsCarryTheWindowsCodeAndText()
        {
            var files = new LocalFiles();
            string name = Path.Combine(Path.GetTempPath(), "stub-" + Guid.NewGuid().ToString("N") + ".txt");

            var missing = Assert.Throws<NetworkDriveException>(() => files.Read(name));
            Assert.Equal(2, missing.ErrorCode);
            Assert.Equal("Failed to Open File: The system cannot find the file specified.\r\n", missing.Message);
            // Size wraps the same failure with a "Windows Error: " prefix and the code, unlike the
            // open-failure wording of Read.
            Assert.Equal("Windows Error: 2 The system cannot find the file specified.\r\n", Assert.ThrowsAny<Exception>(() => files.Size(name)).Message);
            Assert.Contains("The system cannot find the file specified.", Assert.ThrowsAny<Exception>(() => files.Delete(name)).Message);

            // A path that runs through a file gives code 3, not the code 2 of a missing file.
            var noFolder = Assert.Throws<NetworkDriveException>(() => files.Append(Path.Combine(name, "x.txt")));
            Assert.Equal(3, noFolder.ErrorCode);

            File.WriteAllText(name, "old");
            var exists = Assert.Throws<NetworkDriveException>(() => files.Create(name));
            // Create refuses a file that already exists with code 80 and the system text.
            Assert.Equal(80, exists.ErrorCode);
            Assert.Equal("Failed to create file: The file exists.\r\n", exists.Message);
            File.Delete(name);
        }
    }
}
