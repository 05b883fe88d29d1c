/*
 * Drives MainForm through reflection to connect FTP site profiles against the test FTP fixture.
 * After each step it checks the status column, the order in which hook scripts ran, that the
 * profile's local HTTP port serves the stored file, and whether the drive mapping exists.
 * Connecting builds the profiles, forms, hooks and probes. Each test runs the form code inside
 * FormDriver's Run and asserts on the messages Run returns. Disconnecting, a failed login, closing
 * the form and reloading it must each leave no listener and no mapping behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Server.Remote.FileSystem;
using Xunit;
using static DriveMaker.Tests.FormDriver;

namespace DriveMaker.Tests
{
    /// <summary>
    /// Helpers for driving connections from MainForm: profiles against the local servers, hook
    /// scripts that append their name to a file, and a probe of the stand-in's mapping table.
    /// </summary>
    static class Connecting
    {
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port, which is read and then
            // released for the caller to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string TempDir()
        {
            // The GUID in "N" form is 32 hex digits with no dashes, so every call gets its own
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), "dm-connect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Credentials and passive mode match the fixture. Each profile gets its own free
        /// InternalPort, so several can be connected at once, and no file explorer window is
        /// opened.
        /// </summary>
        public static SiteProfile FtpProfile(string letter, string address = "ftp://127.0.0.1")
        {
            var profile = new SiteProfile();
            profile.SiteName = "ftp " + letter;
            profile.ServerAddress = address;
            profile.Port = FtpServerFixture.Port;
            profile.UserName = "drive";
            profile.Password = "drivepass";
            profile.PassiveMode = true;
            // For example, letter "Q" gives drive "Q:\".
            profile.DriveLetter = letter + ":\\";
            profile.InternalPort = FreePort();
            profile.OpenFileExplorer = false;
            return profile;
        }

        public static RemoteFileSystem Ftp(string address = "ftp://127.0.0.1")
        {
            var fs = new RemoteFileSystem(new SiteLogger(null))
            {
                Host = address, Port = FtpServerFixture.Port, UserName = "drive", Password = "drivepass", PassiveMode = true
            };
            // Connecting here lets the callers use fs.Session right away.
            Assert.True(fs.Connect());
            return fs;
        }

        public static void FtpWrite(RemoteFileSystem fs, string path, string text)
        {
            // The text is encoded as ASCII, so only ASCII text round-trips unchanged.
            byte[] data = Encoding.ASCII.GetBytes(text);
            using (Stream s = fs.Session.OpenWrite(path))
                s.Write(data, 0, data.Length);
        }

        public static string FtpRead(RemoteFileSystem fs, string path)
        {
            using (var reader = new StreamReader(fs.Session.OpenRead(path)))
                return reader.ReadToEnd();
        }

        /// <summary>A hook script that appends its name to ran.txt in dir.</summary>
        public static string Hook(string dir, string name)
        {
            string path = Path.Combine(dir, name + ".sh");
            // The script writes one line, its own name, at the end of ran.txt; chmod then makes it
            // executable.
            File.WriteAllText(path, "#!/bin/sh\necho " + name + " >> " + Path.Combine(dir, "ran.txt") + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        /// <summary>The hook names in ran.txt once count of them ran (or after 10 s).</summary>
        public static string[] Ran(string dir, int count)
        {
            string file = Path.Combine(dir, "ran.txt");
            // Polls at most 100 times, 100 ms apart, and stops early once count lines exist. After
            // the time runs out it returns whatever lines are there, even fewer than count.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(file) && File.ReadAllLines(file).Length >= count)
                    break;
                Thread.Sleep(100);
            }
            // Returns an empty array when no hook has written the file.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// True when the stand-in's table holds a mapping of the profile's server, found through
        /// NetworkDrive's own enumeration: Map then finds it and connects nothing itself.
        /// </summary>
        public static bool Mapped(SiteProfile profile)
        {
            var probe = new NetworkDrive() { LocalName = "Z:", RemoteName = @"\\127.0.0.1@" + profile.InternalPort + @"\DavWWWRoot" };
            Assert.True(probe.Map());
            bool found = !probe.isConnected;
            probe.Disconnect();
            return found;
        }

        public static string Get(SiteProfile profile, string path)
        {
            // A plain GET to the profile's internal port. It throws WebException when nothing
            // listens there or the server answers with an error status.
            using (var client = new WebClient())
                return client.DownloadString("http://127.0.0.1:" + profile.InternalPort + path);
        }

        public static MainForm Form(params SiteProfile[] profiles)
        {
            FreshAppData();
            var form = new MainForm(new string[0]);
            form.Profiles.AddRange(profiles);
            // Profiles added straight to the list do not show until the private FillProfileList
            // turns them into rows.
            Invoke(form, "FillProfileList");
            return form;
        }

        public static object Invoke(MainForm form, string method, params object[] args)
        {
            // Only private instance methods are searched, so a public name or a misspelt one is
            // not found.
            return typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        public static string Status(MainForm form, int row)
        {
            // Sub-item 4 of a row holds the status text, which these tests expect to be
            // "Connected" or empty.
            return Get<ListView>(form, "ProfileListView").Items[row].SubItems[4].Text;
        }

        public static void Click(MainForm form, int row, string button)
        {
            ListView list = Get<ListView>(form, "ProfileListView");
            // Mono keeps no selection in a list whose handle was never made.
            IntPtr handle = list.Handle;
            list.Items[row].Selected = true;
            // The handler then acts on the row just selected.
            Call(form, button);
        }
    }

    [Collection("ftp")]
    public class ConnectTests
    {
        const string KeyPath = @"SYSTEM\CurrentControlSet\Services\WebClient\Parameters";

        [Fact]
        public void ConnectServesTheStoreOnTheDriveAndDisconnectUndoesIt()
        {
            // The value is removed so the registry assertion below sees only what connecting
            // wrote.
            using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
                key.DeleteValue("FileSizeLimitInBytes", false);
            string dir = Connecting.TempDir();
            RemoteFileSystem ftp = Connecting.Ftp();
            // A fresh folder per run keeps this test's file apart from other runs on the same
            // server.
            string folder = "/c" + Guid.NewGuid().ToString("N");
            Assert.True(ftp.Session.CreateDirectory(folder));
            Connecting.FtpWrite(ftp, folder + "/hello.txt", "hello drive");

            SiteProfile profile = Connecting.FtpProfile("Q");
            profile.RunProgramBeforeConnection = true;
            profile.RunBeforeProgram = Connecting.Hook(dir, "before");
            profile.RunProgramAfterConnection = true;
            profile.RunAfterProgram = Connecting.Hook(dir, "after");
            profile.RunProgramBeforeClosingConnection = true;
            profile.RunBeforeClosingProgram = Connecting.Hook(dir, "closing");

            // Values are captured inside Run and asserted only after Run returns.
            string[] connectedStatus = null, disconnectedStatus = null;
            var messages = Run(() =>
            {
                MainForm form = Connecting.Form(profile);
                Connecting.Click(form, 0, "ConnectButton_Click");
                connectedStatus = new[] { Connecting.Status(form, 0) };
                // Both hooks must have run, "before" first, by the time connecting is done.
                Assert.Equal(new[] { "before", "after" }, Connecting.Ran(dir, 2));
                Assert.Equal("hello drive", Connecting.Get(profile, folder + "/hello.txt"));
                Assert.True(Connecting.Mapped(profile));

                Connecting.Click(form, 0, "DisconnectButton_Click");
                disconnectedStatus = new[] { Connecting.Status(form, 0) };
            });
            Assert.Empty(messages);
            Assert.Equal(new[] { "Connected" }, connectedStatus);
            // "4 GB" is the WebClient limit's largest DWORD.
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
                Assert.Equal(unchecked((int)uint.MaxValue), key.GetValue("FileSizeLimitInBytes"));

            Assert.Equal(new[] { "" }, disconnectedStatus);
            // The closing hook's name is appended after the two from connecting.
            Assert.Equal(new[] { "before", "after", "closing" }, Connecting.Ran(dir, 3));
            Assert.False(Connecting.Mapped(profile));
            // Nothing listens on the port after disconnecting, so the GET must fail.
            Assert.Throws<WebException>(() => Connecting.Get(profile, folder + "/hello.txt"));
        }

        [Fact]
        public void AWrongPasswordRunsTheFailedProgramAndShowsTheError()
        {
            string dir = Connecting.TempDir();
            SiteProfile profile = Connecting.FtpProfile("R");
            // The profile is otherwise valid, so only the login can fail.
            profile.Password = "wrong";
            profile.RunProgramWhenConnectionFailed = true;
            profile.RunWhenConnectionFailedProgram = Connecting.Hook(dir, "failed");
            profile.RunProgramAfterConnection = true;
            profile.RunAfterProgram = Connecting.Hook(dir, "after");

            string status = null;
            var messages = Run(() =>
            {
                MainForm form = Connecting.Form(profile);
                Connecting.Click(form, 0, "ConnectButton_Click");
                status = Connecting.Status(form, 0);
            });
            // Exactly one message is shown, naming the server address.
            Assert.Equal(new[] { "Connection to ftp://127.0.0.1 failed." }, messages);
            Assert.Equal("", status);
            // The pause gives a hook that started late time to write, so the check below proves
            // "after" never ran.
            Thread.Sleep(500);
            Assert.Equal(new[] { "failed" }, Connecting.Ran(dir, 1));
            // A failed connect leaves no local server on the profile's port.
            Assert.False(FtpServerFixture.IsListening(profile.InternalPort));
            Assert.False(Connecting.Mapped(profile));
        }

        [Fact]
        public void AutoConnectAndProgramStartConnectTheMarkedProfilesAndClosingDisconnectsAll()
        {
            SiteProfile marked = Connecting.FtpProfile("S");
            marked.ConnectAtStartup = true;
            SiteProfile unmarked = Connecting.FtpProfile("T");

            string[] afterButton = null, afterClose = null, afterStart = null;
            Run(() =>
            {
                MainForm form = Connecting.Form(marked, unmarked);
                // Auto-connect acts only on profiles marked ConnectAtStartup; row 1 stays empty.
                Call(form, "AutoConnectButton_Click");
                afterButton = new[] { Connecting.Status(form, 0), Connecting.Status(form, 1) };
                Assert.True(Connecting.Mapped(marked));

                // The closing handler is called directly with a user-closing reason, so the form
                // is torn down without really closing.
                typeof(MainForm).GetMethod("MainForm_FormClosing", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { null, new FormClosingEventArgs(CloseReason.UserClosing, false) });
                afterClose = new[] { Connecting.Status(form, 0), Connecting.Status(form, 1) };
                Assert.False(Connecting.Mapped(marked));
                Assert.False(FtpServerFixture.IsListening(marked.InternalPort));

                // Loading the form again connects the marked profile once more.
                Call(form, "MainForm_Load");
                afterStart = new[] { Connecting.Status(form, 0), Connecting.Status(form, 1) };
                // Everything is disconnected so the test leaves no mapping or listener for later
                // tests.
                Connecting.Invoke(form, "DisconnectAll");
            });
            Assert.Equal(new[] { "Connected", "" }, afterButton);
            Assert.Equal(new[] { "", "" }, afterClose);
            Assert.Equal(new[] { "Connected", "" }, afterStart);
            // The unmarked profile was never mapped at any step.
            Assert.False(Connecting.Mapped(unmarked));
        }
    }
}
