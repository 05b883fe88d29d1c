/*
 * Connects and disconnects site profiles: it opens the remote store that fits the profile type,
 * serves it through a local server on the profile's port, and maps a drive letter to that server
 * through the WebDAV redirector. Every live connection sits in one dictionary keyed by InstanceId,
 * which IsConnected, the list's status column, RunSync and both disconnect paths consult.
 * Connecting builds store, server and drive in that order and tears down what it built if a step
 * fails; disconnecting undoes them in reverse. The user's before, after, failure and closing
 * programs run at the matching steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Drive.Server.Storage;
using Host.Server.Storage.Remote;
using Server.Remote.FileSystem;
using Vault.Server;

namespace DriveMaker
{
    public partial class MainForm
    {
        /// <summary>
        /// What a connected profile holds: its store, the local server over it, the mapped drive
        /// and the repeat-sync timer.
        /// </summary>
        private class SiteConnection
        {
            public SiteProfile Profile;
            public RemoteFileSystem Store;
            public LocalServer Server;
            public NetworkDrive Drive;
            /// <summary>
            /// Null unless RepeatSync is set; it is disposed first on disconnect, so no new timed
            /// sync starts on a store that is being closed.
            /// </summary>
            public System.Threading.Timer SyncTimer;
        }

        /// <summary>
        /// Keyed by InstanceId, which the edit dialog's copy of a profile keeps.
        /// </summary>
        private Dictionary<Guid, SiteConnection> connections = new Dictionary<Guid, SiteConnection>();

        private bool IsConnected(SiteProfile profile)
        {
            return connections.ContainsKey(profile.InstanceId);
        }

        private void ConnectProfile(SiteProfile profile)
        {
            if (IsConnected(profile))
                return;
            // Does nothing for a profile that is already connected. The log file is made first
            // because every later step writes to profile.Logger, including a before-program that
            // fails to start.
            profile.CreateLogFile();
            RunProgram(profile, profile.RunProgramBeforeConnection, profile.RunBeforeProgram);
            SiteConnection connection = new SiteConnection();
            connection.Profile = profile;
            try
            {
                // The store must be open before the server that serves its root, and the file size
                // limit is set before the drive is mapped. Any exception in these steps lands in
                // the catch below.
                connection.Store = OpenStore(profile);
                if (connection.Store == null)
                    throw new Exception("Connection to " + profile.ServerAddress + " failed.");
                connection.Server = new LocalServer(StoreRootOf(connection.Store), profile.InternalPort, profile.Logger);
                connection.Server.Start();
                RunAssistant(MaxFileSizeBytes(profile.MaxFileSize));
                // The WebDAV redirector's name for http://127.0.0.1:<port>/.
                connection.Drive = new NetworkDrive();
                // Both Z: and Z:\ give Z: here.
                connection.Drive.LocalName = profile.DriveLetter.TrimEnd('\\');
                connection.Drive.RemoteName = @"\\127.0.0.1@" + profile.InternalPort + @"\DavWWWRoot";
                if (!connection.Drive.Map())
                    throw new Exception("Mapping " + connection.Drive.LocalName + " failed: " + connection.Drive.lastErrorMessage);
            }
            catch (Exception ex)
            {
                // Undoes what was built so far; the drive is never mapped at this point because
                // Map is the last step. The connection is not recorded, so IsConnected stays false
                // and a later try starts over.
                profile.Logger.Log(ex.Message);
                if (connection.Server != null)
                    connection.Server.Stop();
                if (connection.Store != null)
                    CloseStore(connection.Store);
                RunProgram(profile, profile.RunProgramWhenConnectionFailed, profile.RunWhenConnectionFailedProgram);
                MessageBox.Show(ex.Message, "Connection failed");
                return;
            }
            // Recorded only after every step has succeeded, under the same lock the other readers
            // of the dictionary take.
            lock (connections)
                connections[profile.InstanceId] = connection;
            // The list is refreshed after recording, so the Status column shows Connected.
            FillProfileList();
            RunProgram(profile, profile.RunProgramAfterConnection, profile.RunAfterProgram);
            if (profile.OpenFileExplorer)
                RunProgram(profile, true, "explorer.exe", profile.DriveLetter);
            if (profile.RunSyncUponConnection)
                new FolderSync(profile, connection.Store).Run();
            if (profile.RepeatSync)
            {
                TimeSpan interval = TimeSpan.FromMinutes(profile.RepeatSyncMinutes);
                // Callbacks run on a thread-pool thread and use the store captured here. The first
                // one fires one interval after connecting: 15 minutes gives syncs at 15, 30, 45
                // minutes and so on. With RepeatSyncMinutes 0, both times are zero and the timer
                // fires once, at once.
                connection.SyncTimer = new System.Threading.Timer(state => new FolderSync(profile, connection.Store).Run(), null, interval, interval);
            }
        }

        /// <summary>
        /// Takes the entry out of the dictionary under the lock before any teardown, so a second
        /// call for the same profile returns at once. Teardown then runs in reverse of connecting:
        /// timer, drive, server, store.
        /// </summary>
        private void DisconnectProfile(SiteProfile profile)
        {
            SiteConnection connection;
            lock (connections)
            {
                if (!connections.TryGetValue(profile.InstanceId, out connection))
                    return;
                connections.Remove(profile.InstanceId);
            }
            RunProgram(profile, profile.RunProgramBeforeClosingConnection, profile.RunBeforeClosingProgram);
            if (connection.SyncTimer != null)
                connection.SyncTimer.Dispose();
            connection.Drive.Disconnect();
            connection.Server.Stop();
            CloseStore(connection.Store);
            FillProfileList();
        }

        private void AutoConnect()
        {
            List<SiteProfile> profiles;
            // Works on a copy, so ProfilesLock is not held while connections are made or message
            // boxes are open.
            lock (ProfilesLock)
                profiles = new List<SiteProfile>(Profiles);
            foreach (SiteProfile profile in profiles)
            {
                if (profile.ConnectAtStartup)
                    ConnectProfile(profile);
            }
        }

        private void DisconnectAll()
        {
            List<SiteConnection> connected;
            // Copies the values first because DisconnectProfile removes entries, and changing a
            // Dictionary while enumerating it throws.
            lock (connections)
                connected = new List<SiteConnection>(connections.Values);
            foreach (SiteConnection connection in connected)
                DisconnectProfile(connection.Profile);
            ConnectionRegistry.DisconnectAll();
        }

        /// <summary>
        /// Syncs through the connected store of the profile, or through one opened for this run.
        /// </summary>
        private void RunSync(SiteProfile profile)
        {
            SiteConnection connection;
            lock (connections)
                connections.TryGetValue(profile.InstanceId, out connection);
            if (connection != null)
            {
                new FolderSync(profile, connection.Store).Run();
                return;
            }
            // An unconnected profile gets its log file and a store for this run only, which is
            // closed after the sync. A failed open is only logged, with no message box.
            profile.CreateLogFile();
            RemoteFileSystem store = OpenStore(profile);
            if (store == null)
            {
                profile.Logger.Log("Sync: connection to " + profile.ServerAddress + " failed.");
                return;
            }
            new FolderSync(profile, store).Run();
            CloseStore(store);
        }

        /// <summary>
        /// The connected store of the profile, or null when connecting failed (the profile's log
        /// holds the reason).
        /// </summary>
        private static RemoteFileSystem OpenStore(SiteProfile profile)
        {
            // The S3 and SFTP providers connect themselves and are returned as the store; every
            // other type goes through the FTP client below.
            if (profile.Type == SiteProfile.ServerType.S3)
            {
                StorageProvider provider = StorageProvider.FromProfile(profile);
                return provider.Connect() ? provider : null;
            }
            if (profile.Type == SiteProfile.ServerType.Sftp)
            {
                global::DriveSettings settings = global::DriveSettings.FromProfile(profile);
                return settings.Connect() ? settings : null;
            }
            RemoteFileSystem store = new RemoteFileSystem(profile.Logger);
            // The address carries the folder ("ftp://host/folder"), which the client keeps as its
            // base path.
            store.Host = profile.ServerAddress;
            store.Port = profile.Port;
            store.UserName = profile.UserName;
            store.Password = profile.Password;
            store.PassiveMode = profile.PassiveMode;
            store.UseSecureConnection = profile.UseFtps;
            store.TakeCacheAndEncryption(profile);
            // Session options are applied only after Connect succeeds. An unknown ServerCharSet
            // name makes GetEncoding throw, so OpenStore then throws instead of returning null.
            if (!store.Connect())
                return null;
            store.Session.KeepAlive = profile.KeepAlive;
            store.Session.Encoding = System.Text.Encoding.GetEncoding(profile.ServerCharSet);
            store.Session.TimeoutSeconds = profile.ConnectionTimeoutSecs;
            store.Session.ReadWriteTimeoutSeconds = profile.TransmissionTimeoutSecs;
            store.Session.MaxRequestsPerSecond = profile.MaxRequestsPerSecond;
            store.Session.EncodePaths = profile.NameTranscription;
            return store;
        }

        /// <summary>
        /// Picks the StoreRoot wrapper by the store's actual type, testing the two provider classes
        /// that OpenStore can return before falling back to RootProvider.
        /// </summary>
        internal static StoreRoot StoreRootOf(RemoteFileSystem store)
        {
            if (store is StorageProvider)
                return new DriveFileSystem((StorageProvider)store);
            if (store is global::DriveSettings)
                return new DriveRoot((global::DriveSettings)store);
            return new RootProvider(store);
        }

        /// <summary>
        /// Uses the same type test as StoreRootOf, so each kind of store is disconnected through
        /// its own client or session.
        /// </summary>
        private static void CloseStore(RemoteFileSystem store)
        {
            if (store is StorageProvider)
                ((StorageProvider)store).Client.Disconnect();
            else if (store is global::DriveSettings)
                ((global::DriveSettings)store).Disconnect();
            else
                store.Session.Disconnect();
        }

        /// <summary>
        /// "10 MB", "100 MB", "1 GB" or "4 GB" in bytes. The WebClient limit is a DWORD, so "4 GB"
        /// is its largest value.
        /// </summary>
        private static long MaxFileSizeBytes(string maxFileSize)
        {
            // Number and unit are split at the space, and any unit other than GB counts as MB.
            // "100 MB" gives 100 * 1048576 = 104857600. "4 GB" gives 4294967296, which is clamped
            // to uint.MaxValue, 4294967295.
            string[] parts = maxFileSize.Split(' ');
            long bytes = long.Parse(parts[0]) * (parts[1] == "GB" ? 1024L * 1024 * 1024 : 1024L * 1024);
            return Math.Min(bytes, uint.MaxValue);
        }

        /// <summary>
        /// Sets the WebClient service's file size limit through the DriveMakerAssistant beside
        /// this program, and waits for it: up to a minute, the time its service stop and start
        /// may take.
        /// </summary>
        private static void RunAssistant(long maxFileSize)
        {
            string assistant = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "DriveMakerAssistant.exe");
            // Runs hidden with the argument "check <bytes>". WaitForExit returns after 60 seconds
            // at most without stopping the assistant, and the connection then goes on.
            ProcessStartInfo startInfo = new ProcessStartInfo(assistant, "check " + maxFileSize);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
                process.WaitForExit(60000);
        }

        /// <summary>
        /// Starts the user's program when its run flag is set; a failure to start is logged.
        /// </summary>
        private static void RunProgram(SiteProfile profile, bool run, string program, string arguments = "")
        {
            // A program that fails to start is logged and the error is swallowed, so it never
            // stops a connect or disconnect sequence.
            if (!run)
                return;
            try
            {
                Process.Start(program, arguments);
            }
            catch (Exception ex)
            {
                profile.Logger.Log("Cannot run " + program + ": " + ex.Message);
            }
        }
    }
}
