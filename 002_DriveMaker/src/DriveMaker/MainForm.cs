/*
 * Holds the site profiles in one list guarded by ProfilesLock, loads them from ProfilesFile and
 * saves them back, and shows them in a list view whose row order is the list order. Load reads the
 * settings, sets the TLS protocols, may ask for a password and then connects the startup profiles;
 * closing the window disconnects everything. Add and Edit go through SiteSettingsForm, then save,
 * refresh and may sync, while Remove saves at once. The static licence members answer Register
 * with a processor id lookup, a first-line download, and key and activation checks that accept
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Windows.Forms;

namespace DriveMaker
{
    /// <summary>
    /// The main window: the list of site profiles, kept in %APPDATA%\DriveMaker, with the buttons
    /// that edit, connect and register. The connect and disconnect sequences are in
    /// MainForm.Connect.cs.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The access password given on the command line ("AppPassword pw"), or "".
        /// </summary>
        public string AppPassword = "";
        public List<SiteProfile> Profiles = new List<SiteProfile>();
        public object ProfilesLock = new object();

        private ListView ProfileListView;
        private ColumnHeader SiteNameColumnHeader;
        private ColumnHeader TypeColumnHeader;
        private ColumnHeader ServerColumnHeader;
        private ColumnHeader DriveLetterColumnHeader;
        private ColumnHeader StatusColumnHeader;
        private FlowLayoutPanel ButtonsFlowLayoutPanel;
        private Button AddButton;
        private Button EditButton;
        private Button RemoveButton;
        private Button ConnectButton;
        private Button DisconnectButton;
        private Button AutoConnectButton;
        private Button RegisterButton;

        public MainForm(string[] args)
        {
            InitializeComponent();
            // Profiles are loaded before the list is filled, so the window opens with every saved
            // site listed.
            LoadProfiles();
            FillProfileList();
        }

        public static string DataFolder
        {
            // A per-user folder under the roaming application data, shared by the profiles file
            // and the settings file.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriveMaker"); }
        }

        public static string ProfilesFile
        {
            get { return Path.Combine(DataFolder, "Profiles.dat"); }
        }

        public static string SettingsFile
        {
            get { return Path.Combine(DataFolder, "Settings.dat"); }
        }

        private void LoadProfiles()
        {
            if (!File.Exists(ProfilesFile))
                return;
            // block stays null until the first SITEPROFILE line, so any text before it is dropped.
            // Each marker closes the block before it, and the last block is closed after the loop.
            // The lines SITEPROFILE, a, b, SITEPROFILE, c give two profiles, from "a\r\nb\r\n" and
            // "c\r\n"; a file with no marker gives none.
            string block = null;
            foreach (string line in File.ReadAllLines(ProfilesFile))
            {
                if (line == "SITEPROFILE")
                {
                    if (block != null)
                        Profiles.Add(SiteProfile.Deserialize(block));
                    block = "";
                }
                else if (block != null)
                    block += line + "\r\n";
            }
            if (block != null)
                Profiles.Add(SiteProfile.Deserialize(block));
        }

        private void SaveProfiles()
        {
            // The texts are joined with no separator added here, so LoadProfiles can split them
            // only if each serialized profile begins with the SITEPROFILE line.
            string text = "";
            lock (ProfilesLock)
            {
                foreach (SiteProfile profile in Profiles)
                    text += profile.Serialize();
            }
            // Creates the folder on the first save; File.WriteAllText then replaces the whole
            // file.
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(ProfilesFile, text);
        }

        private void FillProfileList()
        {
            // Rebuilt from scratch in Profiles order, so row i always shows Profiles[i], which
            // SelectedProfile and EditButton_Click rely on.
            ProfileListView.Items.Clear();
            lock (ProfilesLock)
            {
                foreach (SiteProfile profile in Profiles)
                {
                    ListViewItem item = new ListViewItem(profile.SiteName);
                    // FTP with UseFtps shows FTPS; every other type shows its enum name in upper
                    // case.
                    item.SubItems.Add(profile.Type == SiteProfile.ServerType.Ftp && profile.UseFtps ? "FTPS" : profile.Type.ToString().ToUpper());
                    item.SubItems.Add(profile.ServerAddress);
                    item.SubItems.Add(profile.DriveLetter);
                    item.SubItems.Add(IsConnected(profile) ? "Connected" : "");
                    ProfileListView.Items.Add(item);
                }
            }
        }

        private SiteProfile SelectedProfile()
        {
            if (ProfileListView.SelectedIndices.Count == 0)
                return null;
            // MultiSelect is off, so the first selected index is the whole selection.
            return Profiles[ProfileListView.SelectedIndices[0]];
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            string error;
            DriveSettings settings = DriveSettings.Load(SettingsFile, out error);
            // Set before AutoConnect, so every store opened at startup uses these protocols.
            ServicePointManager.SecurityProtocol = settings.Protocol;
            // The password form appears only when UseKey is on and the command-line AppPassword
            // differs from the stored key. Refusing it closes the window before any profile
            // connects.
            if (settings.UseKey && AppPassword != settings.SecretKey)
            {
                PasswordForm passwordForm = new PasswordForm();
                passwordForm.ExpectedPassword = settings.SecretKey;
                if (passwordForm.ShowDialog() != DialogResult.OK)
                {
                    Close();
                    return;
                }
            }
            AutoConnect();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unmaps the drives, stops the local servers and closes the stores before the window
            // goes away.
            DisconnectAll();
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            SiteSettingsForm dialog = new SiteSettingsForm();
            dialog.Profiles = Profiles;
            dialog.ProfilesLock = ProfilesLock;
            dialog.SelectedProfileIndex = -1;
            // A new profile with index -1, appended to the list only on OK.
            dialog.CurrentProfile = new SiteProfile();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                lock (ProfilesLock)
                    Profiles.Add(dialog.CurrentProfile);
                ProfileSaved(dialog);
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (ProfileListView.SelectedIndices.Count == 0)
                return;
            int index = ProfileListView.SelectedIndices[0];
            SiteSettingsForm dialog = new SiteSettingsForm();
            dialog.Profiles = Profiles;
            dialog.ProfilesLock = ProfilesLock;
            dialog.SelectedProfileIndex = index;
            // The dialog edits CurrentProfile in place, so it gets a copy that replaces the
            // listed profile only on OK.
            dialog.CurrentProfile = Profiles[index].Clone();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                lock (ProfilesLock)
                    Profiles[index] = dialog.CurrentProfile;
                ProfileSaved(dialog);
            }
        }

        private void ProfileSaved(SiteSettingsForm dialog)
        {
            // Saves before the optional sync, so the edited profile is on disk before the sync
            // starts.
            SaveProfiles();
            FillProfileList();
            if (dialog.RunSyncRequested)
                RunSync(dialog.CurrentProfile);
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            SiteProfile profile = SelectedProfile();
            if (profile == null)
                return;
            // Removed and saved at once, with no confirmation step.
            lock (ProfilesLock)
                Profiles.Remove(profile);
            SaveProfiles();
            FillProfileList();
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            SiteProfile profile = SelectedProfile();
            if (profile != null)
                ConnectProfile(profile);
        }

        private void DisconnectButton_Click(object sender, EventArgs e)
        {
            SiteProfile profile = SelectedProfile();
            if (profile != null)
                DisconnectProfile(profile);
        }

        private void AutoConnectButton_Click(object sender, EventArgs e)
        {
            AutoConnect();
        }

        private void RegisterButton_Click(object sender, EventArgs e)
        {
            using (Register register = new Register())
                register.ShowDialog(this);
        }

        //
        // Licence statics called by Register
        //

        public static string GetProcessorId()
        {
            // Any failure of the WMI query, not only missing WMI, falls back to the machine name.
            try
            {
                return ReadProcessorId();
            }
            catch
            {
                // WMI is missing where the program does not run on Windows.
                return Environment.MachineName;
            }
        }

        private static string ReadProcessorId()
        {
            // Returns the ProcessorId of the first processor found, or the machine name when none
            // is found.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
            {
                foreach (ManagementBaseObject processor in searcher.Get())
                    return Convert.ToString(processor["ProcessorId"]);
            }
            return Environment.MachineName;
        }

        /// <summary>
        /// The licence key format is not part of this program, so no key is accepted.
        /// </summary>
        public static bool ReadKey(string key, out DateTime expireDate, out int version, out int type, out int maxClients,
                                   out int maxDaysPerClient, out DateTime timeIssued, out DateTime startTime)
        {
            // Every key gets the same result: fixed empty out values, maxClients of -1, and false.
            expireDate = DateTime.MinValue;
            version = 0;
            type = 0;
            maxClients = -1;
            maxDaysPerClient = 0;
            timeIssued = DateTime.MinValue;
            startTime = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Reads the first line the URL answers with; Register asks without a proxy. Any failure
        /// returns false.
        /// </summary>
        public static bool TryDownloadFirstLine(string url, bool useProxy, string proxyAddress, string proxyUser,
                                                string proxyPassword, string proxyDomain, out string firstLine)
        {
            // firstLine stays empty on failure, and is also empty when the reply has no line.
            firstLine = "";
            try
            {
                // The client and the reader are both disposed, on success and when a call throws.
                using (WebClient client = new WebClient())
                using (StreamReader reader = new StreamReader(client.OpenRead(url)))
                    firstLine = reader.ReadLine() ?? "";
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The offline (OEM) reply is made from the licence key, whose format is not part of this
        /// program, so no reply is made.
        /// </summary>
        public static string EncryptActivationPayload(string key, string encryptedMachineId)
        {
            return "";
        }

        /// <summary>
        /// The activation reply format is not part of this program, so no reply is accepted.
        /// </summary>
        public static bool TryParseActivationData(string plain, out string field, out string machineKey, out string status,
                                                  out string message)
        {
            field = null;
            machineKey = null;
            status = null;
            message = null;
            return false;
        }

        private void InitializeComponent()
        {
            this.ProfileListView = new System.Windows.Forms.ListView();
            this.SiteNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.TypeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ServerColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.DriveLetterColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.StatusColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ButtonsFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.AddButton = new System.Windows.Forms.Button();
            this.EditButton = new System.Windows.Forms.Button();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.ConnectButton = new System.Windows.Forms.Button();
            this.DisconnectButton = new System.Windows.Forms.Button();
            this.AutoConnectButton = new System.Windows.Forms.Button();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.ButtonsFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProfileListView
            // 
            this.ProfileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.SiteNameColumnHeader, this.TypeColumnHeader, this.ServerColumnHeader,
                this.DriveLetterColumnHeader, this.StatusColumnHeader});
            this.ProfileListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProfileListView.FullRowSelect = true;
            this.ProfileListView.HideSelection = false;
            this.ProfileListView.MultiSelect = false;
            this.ProfileListView.Name = "ProfileListView";
            this.ProfileListView.TabIndex = 0;
            this.ProfileListView.View = System.Windows.Forms.View.Details;
            this.SiteNameColumnHeader.Text = "Site Name";
            this.SiteNameColumnHeader.Width = 160;
            this.TypeColumnHeader.Text = "Type";
            this.TypeColumnHeader.Width = 60;
            this.ServerColumnHeader.Text = "Server";
            this.ServerColumnHeader.Width = 200;
            this.DriveLetterColumnHeader.Text = "Drive Letter";
            this.DriveLetterColumnHeader.Width = 80;
            this.StatusColumnHeader.Text = "Status";
            this.StatusColumnHeader.Width = 100;
            // 
            // ButtonsFlowLayoutPanel
            // 
            this.ButtonsFlowLayoutPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.AddButton, this.EditButton, this.RemoveButton, this.ConnectButton,
                this.DisconnectButton, this.AutoConnectButton, this.RegisterButton});
            this.ButtonsFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonsFlowLayoutPanel.Height = 35;
            this.ButtonsFlowLayoutPanel.Name = "ButtonsFlowLayoutPanel";
            this.AddButton.Name = "AddButton";
            this.AddButton.Text = "&Add";
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            this.EditButton.Name = "EditButton";
            this.EditButton.Text = "&Edit";
            this.EditButton.Click += new System.EventHandler(this.EditButton_Click);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Text = "&Remove";
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            this.ConnectButton.Name = "ConnectButton";
            this.ConnectButton.Text = "&Connect";
            this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
            this.DisconnectButton.Name = "DisconnectButton";
            this.DisconnectButton.Text = "&Disconnect";
            this.DisconnectButton.Click += new System.EventHandler(this.DisconnectButton_Click);
            this.AutoConnectButton.Name = "AutoConnectButton";
            this.AutoConnectButton.Text = "Auto Connect";
            this.AutoConnectButton.Width = 90;
            this.AutoConnectButton.Click += new System.EventHandler(this.AutoConnectButton_Click);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Text = "Re&gister";
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(640, 300);
            this.Controls.Add(this.ProfileListView);
            this.Controls.Add(this.ButtonsFlowLayoutPanel);
            this.Name = "MainForm";
            this.Text = "DriveMaker";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ButtonsFlowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
