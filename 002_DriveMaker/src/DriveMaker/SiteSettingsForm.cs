/*
 * Edits one connection profile in a modal dialog. On Load, the form fills its lists (free drive
 * letters, S3 endpoints, storage classes) and then copies CurrentProfile into the controls, while
 * the server-type, S3-type and checkbox handlers show, hide or enable the dependent controls. Save
 * reads the controls back into the profile and checks ports, timeouts, cache lifetime, charset and
 * sync minutes. It also compares the drive letter and internal port against the other entries of
 * Profiles while holding ProfilesLock. Values are written into the profile as they are read, so
 * only DialogResult (and RunSyncRequested after the sync button) tells the caller whether every
 * check passed.
 */
namespace DriveMaker
{
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Management;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The caller must set Profiles and ProfilesLock before Save can run, because Save locks on one
    /// and iterates the other; CurrentProfile and SelectedProfileIndex should be set before
    /// ShowDialog so Load can fill the controls from them.
    /// </summary>
    public class SiteSettingsForm : Form
    {
        /// <summary>
        /// Set to true only by RunSyncButton_Click, and only after a save has passed every check;
        /// the caller reads it after the dialog closes, together with DialogResult.OK.
        /// </summary>
        public bool RunSyncRequested = false;
        /// <summary>
        /// The complete profile list that Save scans for clashing drive letters and internal ports;
        /// it is only read here, under ProfilesLock.
        /// </summary>
        public List<SiteProfile> Profiles;
        /// <summary>
        /// Taken by Save around the duplicate scan so that other code using the same lock cannot
        /// change Profiles mid-check; a null value makes the lock statement throw, which Save's
        /// outer catch reports.
        /// </summary>
        public object ProfilesLock;
        public string Notes;

        /// <summary>
        /// Position of the edited profile inside Profiles, skipped during the duplicate scan so a
        /// profile does not clash with itself; with -1 no index matches, so a new profile is
        /// compared against all entries.
        /// </summary>
        public int SelectedProfileIndex = -1;
        /// <summary>
        /// Source for Load and target for Save: Save writes into this same object, so the caller's
        /// reference sees the edited values; it starts as a fresh SiteProfile so both methods have
        /// an object to work on.
        /// </summary>
        public SiteProfile CurrentProfile = new SiteProfile();

        private IContainer components = null;

        private Label ServerTypeLabel;
        private Label SiteDescriptionLabel;
        private TextBox SiteNameTextBox;
        private Label InternalPortLabel;
        private TextBox InternalPortTextBox;
        private Label FTPServerPasswordLabel;
        private TextBox PasswordTextBox;
        private Label FTPServerUserLabel;
        private TextBox UserNameTextBox;
        private Label FTPServerPortLabel;
        private TextBox PortTextBox;
        private Label FTPInfoLabel;
        private Label FTPServerNameLabel;
        private TextBox ServerTextBox;
        private Label InternalPortInfoLabel;
        private TabControl OptionsTabControl;
        private TabPage BasicTabPage;
        private TabPage AdvancedTabPage;
        private Label DriveLetterLabel;
        private ComboBox DriveLetterComboBox;
        private CheckBox ConnectAtStartupCheckbox;
        private Label ServerCharSetLabel;
        private TextBox ServerCharSetTextBox;
        private Label ServerTimeZoneShiftLabel;
        private TextBox ServerTimeZoneShiftTextBox;
        private Label MaxRequestsLabel;
        private TextBox MaxRequestsTextBox;
        private Label DataPasswordLabel;
        private TextBox DataPasswordTextBox;
        private CheckBox EncryptFilesOnServerCheckBox;
        private CheckBox NameTranscriptionCheckBox;
        private Label TransmissionTimeoutLabel;
        private TextBox TransmissionTimeoutTextBox;
        private Label ConnectionTimeoutLabel;
        private TextBox ConnectionTimeoutTextBox;
        private Button SaveButton;
        private Button MyCancelButton;
        private Button SFTPPrivateKeyBrowseButton;
        private TextBox SFTPPrivateKeyTextBox;
        private Label SFTPPrivateKeyLabel;
        private CheckBox OpenFileExplorerCheckbox;
        private TabPage SyncTabPage;
        private ListView FolderSyncListListView;
        private ColumnHeader SourceFolderColumnHeader;
        private ColumnHeader TargetFolderColumnHeader;
        private Label SyncInfoLabel;
        private Button RemoveSyncFolderButton;
        private Button AddSyncFolderButton;
        private Button RunSyncButton;
        private Label MinutesLabel;
        private TextBox RunSyncEveryN_MinutesTextBox;
        private CheckBox RepeatSyncCheckBox;
        private CheckBox RunSyncUponConnectionCheckBox;
        private FlowLayoutPanel SettingsFlowLayoutPanel;
        private Panel FTPPanel;
        private CheckBox KeepAliveCheckBox;
        private CheckBox PassiveModeCheckBox;
        private Panel S3Panel;
        private ComboBox S3TypeComboBox;
        private Label S3TypeLabel;
        private CheckBox MountAsReadOnlyCheckBox;
        private ComboBox S3NewFileStorageClassComboBox;
        private Label S3StorageClassLabel;
        private Label S3BucketNameLabel;
        private TextBox S3BucketNameTextBox;
        private CheckBox S3_SSL_CheckBox;
        private Label S3SecretAccessKeyLabel;
        private TextBox S3SecretAccessKeyTextBox;
        private Label S3AccessKeyIDLabel;
        private TextBox S3AccessKeyIDTextBox;
        private CheckBox S3ServerSideFileEncryptionCheckBox;
        private Panel S3CompatiblePanel;
        private Label S3CompatibleRegionLabel;
        private TextBox S3CompatibleRegionTextbox;
        private Label S3ServiceURLExampleLabel;
        private Label S3ServiceURLLabel;
        private TextBox S3ServiceURLTextbox;
        private CheckBox S3ForcePathStyleCheckBox;
        private CheckBox S3UseV4SignatureCheckBox;
        private ComboBox ServerTypeComboBox;
        private CheckBox PreserveFileDateCheckBox;
        private Label NoteLabel;
        private CheckBox SyncPropagateDeletionsCheckBox;
        private LinkLabel SFTPKeyFileNotesLinkLabel;
        private TabPage UtilitiesTabPage;
        private Button BrowseRunBeforeClosingConnectionButton;
        private TextBox RunClosingConnectionProgramTextBox;
        private CheckBox RunProgramBeforeClosingConnectionCheckBox;
        private Button BrowseRunAfterConnectionButton;
        private TextBox RunAfterProgramTextBox;
        private CheckBox RunProgramAfterConnectionCheckBox;
        private Button RunProgramWhenConnectionAttemptFailedBrowseButton;
        private TextBox RunProgramWhenConnectionAttemptFailedTextBox;
        private CheckBox RunProgramWhenConnectionAttemptFailedCheckBox;
        private Button BrowseRunBeforeConnectionButton;
        private TextBox RunBeforeProgramTextBox;
        private CheckBox RunProgramBeforeConnectionCheckBox;
        private Label ConfirmPasswordLabel;
        private TextBox ConfirmPasswordTextBox;
        private ComboBox MaxFileSizeComboBox;
        private Label MaxFileSizeLabel;
        private TabPage CacheTabPage;
        private GroupBox CacheStrategyGroupBox;
        private RadioButton CustomCachingRadioButton;
        private RadioButton MultipleUsersCachingRadioButton;
        private RadioButton SingleUserRadioButton;
        private RadioButton NoCachingRadioButton;
        private Label CacheLifetimeLabel;
        private TextBox CustomCacheLifeInSecsTextBox;
        private Button BrowseLogFileButton;
        private TextBox LogFilePathTextBox;
        private CheckBox UseLogFileCheckBox;
        private Label AdvancedInfoLabel;

        public SiteSettingsForm()
        {
            this.InitializeComponent();
            this.MountAsReadOnlyCheckBox.Visible = false;
        }

        private void ServerCharSetLabel_Click(object sender, System.EventArgs e)
        {
        }

        private void ServerCharSetTextBox_TextChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Validates the form and copies it into the profile in one pass, accumulating failures in
        /// hasError so each bad field shows its own message; the dialog closes with OK only if
        /// nothing failed, otherwise it stays open for correction.
        /// </summary>
        private void SaveButton_Click(object sender, System.EventArgs args)
        {
            try
            {
                // A password mismatch stops everything: no other field is read or checked, and
                // only the mismatch message is shown.
                if (this.PasswordTextBox.Text == this.ConfirmPasswordTextBox.Text)
                {
                    // Set by each failed check instead of returning early, so one click reports
                    // every problem and the profile still receives the fields that did parse.
                    var hasError = false;

                    SiteProfile profile;
                    // When CurrentProfile is set, edits go into that object in place; the caller's
                    // reference is the result, not a copy.
                    if (this.CurrentProfile != null)
                    {
                        profile = this.CurrentProfile;
                    }
                    else
                    {
                        profile = new SiteProfile();
                    }

                    // The address is trimmed before checking, so text made only of spaces counts
                    // as no address.
                    profile.ServerAddress = this.ServerTextBox.Text.Trim();
                    if (profile.ServerAddress.Length == 0)
                    {
                        MessageBox.Show("No address entered! Enter FTP server address in this form: ftp.myserver.com/myfolder or myftpserver.com");
                        hasError = true;
                    }
                    else if (this.ServerTypeComboBox.Text == "FTP" || this.ServerTypeComboBox.Text == "FTPS (FTP over TLS/SSL)")
                    {
                        if (!profile.ServerAddress.StartsWith("ftp://", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            profile.ServerAddress = "ftp://" + profile.ServerAddress;
                            // Writing the prefixed address back shows the user the stored form;
                            // Load strips the prefix again when the form is next opened.
                            this.ServerTextBox.Text = profile.ServerAddress;
                        }
                    }

                    try
                    {
                        // The port check runs for every server type, S3 included; int.Parse throws
                        // on non-numeric text and the catch below turns that into the message.
                        profile.Port = int.Parse(this.PortTextBox.Text);
                        if (profile.Port < 1 || profile.Port > 65535)
                        {
                            // Throwing sends out-of-range values into the same catch, so "70000",
                            // which parses, and "abc", which does not, both produce one message.
                            throw new System.Exception();
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Enter a valid port number");
                    }

                    // A user name is required for FTP, FTPS and SFTP only; S3 profiles
                    // authenticate with the access keys read further down.
                    if (this.ServerTypeComboBox.Text == "FTP" || this.ServerTypeComboBox.Text == "FTPS (FTP over TLS/SSL)" ||
                        this.ServerTypeComboBox.Text == "SFTP")
                    {
                        if (string.IsNullOrEmpty(this.UserNameTextBox.Text.Trim()))
                        {
                            hasError = true;
                            MessageBox.Show("Please enter a user name");
                        }
                    }

                    try
                    {
                        // If parsing throws, the assignment never happens and InternalPort keeps
                        // its previous value, which is the value the duplicate scan below then
                        // compares.
                        profile.InternalPort = int.Parse(this.InternalPortTextBox.Text);
                        if (profile.InternalPort < 1 || profile.InternalPort > 65535)
                        {
                            throw new System.Exception();
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Enter a valid internal port number");
                    }

                    // The text is the combo entry, in the "E:\" form that Load builds.
                    profile.DriveLetter = this.DriveLetterComboBox.Text.Trim();
                    if (profile.DriveLetter.Length == 0)
                    {
                        MessageBox.Show("No drive letter entered!");
                        hasError = true;
                    }

                    // The scan reads every other profile, so it runs under the shared lock to see
                    // a stable list.
                    lock (this.ProfilesLock)
                    {
                        // Stops at the first clash found, so at most one duplicate message appears
                        // even if several profiles conflict.
                        for (int i = 0; i < this.Profiles.Count; i++)
                        {
                            if (i != this.SelectedProfileIndex)
                            {
                                // The comparison ignores case, so "e:\" and "E:\" count as the
                                // same drive letter.
                                if (string.Compare(profile.DriveLetter, this.Profiles[i].DriveLetter, true) ==
                                    0)
                                {
                                    MessageBox.Show("Enter a unique drive letter for each profile!");
                                    hasError = true;
                                    break;
                                }

                                // Internal ports must differ between profiles: two profiles both
                                // on 65000 (the designer default) would make the second one fail
                                // here.
                                if (profile.InternalPort == this.Profiles[i].InternalPort)
                                {
                                    MessageBox.Show("Enter a unique internal port number for each profile!");
                                    hasError = true;
                                    break;
                                }
                            }
                        }
                    }

                    profile.OpenFileExplorer = this.OpenFileExplorerCheckbox.Checked;
                    // Stored as the display text, such as "4 GB"; Load restores the choice by
                    // matching that exact text.
                    profile.MaxFileSize = this.MaxFileSizeComboBox.Text;

                    profile.PassiveMode = this.PassiveModeCheckBox.Checked;
                    profile.KeepAlive = this.KeepAliveCheckBox.Checked;
                    // Type below maps both FTP and FTPS to ServerType.Ftp, so this flag is the
                    // only thing that separates them; Load reads it to reselect the FTPS entry.
                    profile.UseFtps = this.ServerTypeComboBox.Text == "FTPS (FTP over TLS/SSL)";
                    profile.UserName = this.UserNameTextBox.Text;
                    // Reaching this point means the password and confirm boxes matched, so either
                    // one holds the value.
                    profile.Password = this.PasswordTextBox.Text;

                    profile.NameTranscription = this.NameTranscriptionCheckBox.Checked;
                    profile.EncryptFiles = this.EncryptFilesOnServerCheckBox.Checked;
                    profile.DataPassword = this.DataPasswordTextBox.Text;

                    // Caching is off only when the No caching radio is checked; the other three
                    // radios all leave UseCache true.
                    profile.UseCache = !this.NoCachingRadioButton.Checked;

                    // Cleared first so that an unchecked box or a blank path removes any log path
                    // saved earlier.
                    profile.LogFilePath = "";
                    if (this.UseLogFileCheckBox.Checked)
                    {
                        if (this.LogFilePathTextBox.Text.Trim().Length > 0)
                        {
                            profile.LogFilePath = this.LogFilePathTextBox.Text.Trim();
                        }
                    }

                    // Presets map to fixed lifetimes: Single User is 600 seconds and Multiple
                    // Users is 60. Load maps those numbers back to the radios, so a custom
                    // lifetime of exactly 600 reopens as Single User.
                    if (this.SingleUserRadioButton.Checked)
                    {
                        profile.CacheLifetimeSecs = 600;
                    }
                    else if (this.MultipleUsersCachingRadioButton.Checked)
                    {
                        profile.CacheLifetimeSecs = 60;
                    }
                    else if (this.CustomCachingRadioButton.Checked)
                    {
                        try
                        {
                            // A custom lifetime must parse and be at least 1; both failures give
                            // the same message, and a value of 0 is stored but blocks the save.
                            profile.CacheLifetimeSecs = int.Parse(this.CustomCacheLifeInSecsTextBox.Text);
                            if (profile.CacheLifetimeSecs < 1)
                            {
                                hasError = true;
                                MessageBox.Show("Enter a valid custom cache lifetime in seconds");
                            }
                        }
                        catch
                        {
                            hasError = true;
                            MessageBox.Show("Enter a valid custom cache lifetime in seconds");
                        }
                    }

                    // Entries other than S3, FTP and FTPS fall through to Sftp, so only the "SFTP"
                    // entry reaches that branch in practice.
                    if (this.ServerTypeComboBox.Text == "S3 & Compatible")
                    {
                        profile.Type = SiteProfile.ServerType.S3;
                    }
                    else
                    {
                        profile.Type = this.ServerTypeComboBox.Text == "FTP" || this.ServerTypeComboBox.Text == "FTPS (FTP over TLS/SSL)"
                                                           ? SiteProfile.ServerType.Ftp
                                                           : SiteProfile.ServerType.Sftp;
                    }

                    // These defaults reach the profile only when parsing throws, and in that case
                    // hasError is already set and the save is refused.
                    var connectionTimeoutSecs = 60;
                    var transmissionTimeoutSecs = 120;

                    try
                    {
                        connectionTimeoutSecs = int.Parse(this.ConnectionTimeoutTextBox.Text.Trim());
                        // Both timeouts accept 1 to 600 seconds inclusive; for example, 600 passes
                        // and 601 fails.
                        if (connectionTimeoutSecs < 1 || connectionTimeoutSecs > 600)
                        {
                            hasError = true;
                            MessageBox.Show("Enter a valid connection timeout in seconds (1-600)");
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Enter a valid connection timeout in seconds (1-600)");
                    }

                    try
                    {
                        transmissionTimeoutSecs = int.Parse(this.TransmissionTimeoutTextBox.Text.Trim());
                        if (transmissionTimeoutSecs < 1 || transmissionTimeoutSecs > 600)
                        {
                            hasError = true;
                            MessageBox.Show("Enter a valid transmission timeout in seconds (1-600)");
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Enter a valid transmission timeout in seconds (1-600)");
                    }

                    profile.ConnectionTimeoutSecs = connectionTimeoutSecs;
                    profile.TransmissionTimeoutSecs = transmissionTimeoutSecs;

                    try
                    {
                        // Parsing is required for every server type, so non-numeric text fails
                        // even where the range check does not apply.
                        profile.MaxRequestsPerSecond = int.Parse(this.MaxRequestsTextBox.Text);
                        if (profile.Type == SiteProfile.ServerType.Ftp)
                        {
                            // The range check applies only to FTP profiles, where 1 to 35 is
                            // accepted. For other types, any integer passes as long as it parses.
                            if (profile.MaxRequestsPerSecond < 1 || profile.MaxRequestsPerSecond > 35)
                            {
                                throw new System.Exception();
                            }
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Enter a valid max request per second number (1-35)");
                    }

                    profile.ConnectAtStartup = this.ConnectAtStartupCheckbox.Checked;
                    profile.SiteName = this.SiteNameTextBox.Text;
                    profile.SftpPrivateKeyFile = this.SFTPPrivateKeyTextBox.Text.Trim();

                    try
                    {
                        // Any integer is accepted, negative included; only text that does not
                        // parse fails.
                        profile.ServerTimeZoneShiftMins = int.Parse(this.ServerTimeZoneShiftTextBox.Text);
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show(
                                "Enter a valid time zone offset for the server, for example: \"-60\" to state that the server is one hour behind");
                    }

                    try
                    {
                        profile.ServerCharSet = this.ServerCharSetTextBox.Text.Trim();
                        // The returned Encoding is discarded: the call works only as a probe,
                        // because an unknown name makes GetEncoding throw and sends control to the
                        // catch that lists the valid names.
                        System.Text.Encoding.GetEncoding(profile.ServerCharSet);
                    }
                    catch
                    {
                        hasError = true;

                        // Builds a two-column table with one line per installed encoding: the web
                        // name padded to 18 characters, a tab, then the display name.
                        var encodingText = "";
                        encodingText += string.Format("{0,-18}\t", "Name");
                        encodingText += "Encoding Name\r\n";
                        foreach (var encodingInfo in System.Text.Encoding.GetEncodings())
                        {
                            var encoding = encodingInfo.GetEncoding();
                            encodingText += string.Format("{0,-18}\t", encoding.WebName);
                            encodingText += string.Format("{0}\r\n", encoding.EncodingName);
                        }

                        // The instructions are prepended after the table is complete, so they
                        // appear above the list.
                        encodingText =
                            "Enter a valid encoding char set, such as UTF-8.\r\nFor German and French and other central European characters use iso-8859-1 or windows-1252. The entire list of supported values is:\r\n"
                            + encodingText;

                        // The long list goes to ErrorDialog through its ErrorText property and is
                        // shown modally, rather than in a MessageBox.
                        var errorDialog = new ErrorDialog();
                        errorDialog.ErrorText = encodingText;
                        errorDialog.ShowDialog();
                    }

                    try
                    {
                        // The sync list is rebuilt from the list view rows. Rows with an empty
                        // source, or without a non-empty target in column 1, are dropped.
                        var syncList = new List<SyncFolderPair>();
                        foreach (ListViewItem item in this.FolderSyncListListView.Items)
                        {
                            if (item != null && !string.IsNullOrEmpty(item.Text))
                            {
                                if (item.SubItems.Count > 1 && !string.IsNullOrEmpty(item.SubItems[1].Text))
                                {
                                    var syncEntry = new SyncFolderPair();
                                    syncEntry.m_SourceFolder = item.Text;
                                    syncEntry.m_TargetFolder = item.SubItems[1].Text;
                                    syncList.Add(syncEntry);
                                }
                            }
                        }

                        // The whole array is replaced. If an exception occurs while reading the
                        // rows, the catch leaves the profile's previous SyncFolders as they were.
                        profile.SyncFolders = syncList.ToArray();
                    }
                    catch
                    {
                        // ignore
                    }

                    try
                    {
                        // S3Config is replaced on every save, whatever the server type. Its fields
                        // are filled only when an S3 type is selected, which Load ensures by
                        // setting SelectedIndex to 0.
                        profile.S3Config = new S3Settings();

                        if (this.S3TypeComboBox.SelectedItem != null)
                        {
                            // The value is one of the items Load added: "s3compatible", an SDK
                            // region system name, or an endpoint host name.
                            profile.S3Config.StorageType =
                                ((ComboBoxItem)this.S3TypeComboBox.SelectedItem).Value;
                            profile.S3Config.AccessKeyId = this.S3AccessKeyIDTextBox.Text.Trim();
                            // The secret is stored in the form returned by KeyProtector.Protect,
                            // and Load passes it through KeyProtector.Unprotect before showing it,
                            // so the two calls must stay paired.
                            profile.S3Config.SecretAccessKey =
                                KeyProtector.Protect(this.S3SecretAccessKeyTextBox.Text.Trim());
                            profile.S3Config.UseSsl = this.S3_SSL_CheckBox.Checked;

                            profile.S3Config.BucketName = this.S3BucketNameTextBox.Text.Trim();
                            profile.S3Config.AuthRegion = this.S3CompatibleRegionTextbox.Text.Trim();
                            profile.S3Config.ServiceUrl = this.S3ServiceURLTextbox.Text.Trim();
                            profile.S3Config.UseV4Signature = this.S3UseV4SignatureCheckBox.Checked;
                            profile.S3Config.ForcePathStyle = this.S3ForcePathStyleCheckBox.Checked;

                            // The cast requires a ComboBoxItem. Load replaces the designer's plain
                            // string entries with ComboBoxItem objects, so this holds once Load
                            // has run.
                            profile.S3Config.StorageClass =
                                ((ComboBoxItem)this.S3NewFileStorageClassComboBox.SelectedItem).Value;
                            profile.S3Config.ServerSideEncryption = this.S3ServerSideFileEncryptionCheckBox.Checked;
                            profile.S3Config.PreserveFileDate = this.PreserveFileDateCheckBox.Checked;
                        }
                    }
                    catch
                    {
                        hasError = true;
                        MessageBox.Show("Please enter valid S3 settings");
                    }

                    try
                    {
                        profile.RepeatSync = this.RepeatSyncCheckBox.Checked;
                        // The value is preset to 5 before parsing; both failure paths below also
                        // set 5, so a bad entry never leaves zero or a partly parsed value.
                        profile.RepeatSyncMinutes = 5;
                        profile.RunSyncUponConnection = this.RunSyncUponConnectionCheckBox.Checked;
                        profile.SyncPropagateDeletions = this.SyncPropagateDeletionsCheckBox.Checked;
                        // The minutes box is parsed even when repeat sync is unchecked, so
                        // non-numeric text there still blocks the save.
                        profile.RepeatSyncMinutes = int.Parse(this.RunSyncEveryN_MinutesTextBox.Text.Trim());
                        // A parsed value below 1 is handled like a parse failure: for example, 0
                        // becomes 5, sync on connection is switched off, and the save is refused.
                        if (profile.RepeatSyncMinutes < 1)
                        {
                            profile.RepeatSyncMinutes = 5;
                            profile.RunSyncUponConnection = false;
                            MessageBox.Show("Please enter a valid number of minutes to repeat the synchronization");
                            hasError = true;
                        }
                    }
                    catch
                    {
                        hasError = true;
                        profile.RepeatSyncMinutes = 5;
                        profile.RunSyncUponConnection = false;
                        MessageBox.Show("Please enter a valid number of minutes to repeat the synchronization");
                    }

                    // Each hook flag is true only when its box is checked and its path is not
                    // blank. The path text is stored either way, so checking the box again later
                    // restores the earlier path.
                    profile.RunProgramBeforeConnection = this.RunProgramBeforeConnectionCheckBox.Checked && this.RunBeforeProgramTextBox.Text.Trim().Length > 0;
                    profile.RunBeforeProgram = this.RunBeforeProgramTextBox.Text;

                    profile.RunProgramWhenConnectionFailed = this.RunProgramWhenConnectionAttemptFailedCheckBox.Checked && this.RunProgramWhenConnectionAttemptFailedTextBox.Text.Trim().Length > 0;
                    profile.RunWhenConnectionFailedProgram = this.RunProgramWhenConnectionAttemptFailedTextBox.Text;

                    profile.RunProgramAfterConnection = this.RunProgramAfterConnectionCheckBox.Checked && this.RunAfterProgramTextBox.Text.Trim().Length > 0;
                    profile.RunAfterProgram = this.RunAfterProgramTextBox.Text;

                    profile.RunProgramBeforeClosingConnection = this.RunProgramBeforeClosingConnectionCheckBox.Checked && this.RunClosingConnectionProgramTextBox.Text.Trim().Length > 0;
                    profile.RunBeforeClosingProgram = this.RunClosingConnectionProgramTextBox.Text;

                    if (!hasError)
                    {
                        // Unchecking fires EncryptFilesOnServerCheckBox_CheckedChanged, which
                        // disables the data password box. EncryptFiles was already copied into the
                        // profile above.
                        this.EncryptFilesOnServerCheckBox.Checked = false;
                        // The caller reads this result after the dialog closes, and
                        // RunSyncButton_Click reads it right after calling this method directly.
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show(
                        "The passwords entered do not match.", "Password Error");
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions not caught by an inner handler end up here, such as the one the lock
                // statement throws for a null ProfilesLock. The dialog stays open.
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void MyCancelButton_Click(object sender, System.EventArgs e)
        {
            // Returns Cancel without touching CurrentProfile; any edits exist only in the controls
            // and are lost when the form closes.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Opens the file dialog at the path already typed, and replaces the text only if the user
        /// confirms; any exception is silently ignored.
        /// </summary>
        private void SFTPPrivateKeyBrowseButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.FileName = this.SFTPPrivateKeyTextBox.Text.Trim();
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.SFTPPrivateKeyTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Order matters here. The lists are built first, so the profile values below have entries
        /// to select, and the server type is set before the port, because selecting a type writes a
        /// default port.
        /// </summary>
        private void SiteSettingsForm_Load(object sender, System.EventArgs e)
        {
            // Any exception stops the rest of Load without a message, so the remaining controls
            // keep their designer defaults or the values already set above.
            try
            {
                // Calls the four hook handlers directly (they ignore their arguments) so the path
                // boxes and browse buttons start disabled to match the unchecked boxes. The
                // Checked assignments further down fire the handlers again only when a value
                // changes.
                this.RunProgramAfterConnectionCheckBox_CheckedChanged(null, null);
                this.RunProgramBeforeClosingConnectionCheckBox_CheckedChanged(null, null);
                this.RunProgramBeforeConnectionCheckBox_CheckedChanged(null, null);
                this.RunProgramWhenConnectionAttemptFailedCheckBox_CheckedChanged(null, null);

                this.FormBorderStyle = FormBorderStyle.FixedDialog;

                this.MaxFileSizeComboBox.Items.Add("10 MB");
                this.MaxFileSizeComboBox.Items.Add("100 MB");
                this.MaxFileSizeComboBox.Items.Add("1 GB");
                this.MaxFileSizeComboBox.Items.Add("4 GB");
                // Index 3 is "4 GB", the default. It is replaced further down when the profile's
                // saved text matches one of the four entries.
                this.MaxFileSizeComboBox.SelectedIndex = 3;

                this.DriveLetterComboBox.Items.Clear();
                // Clearing drops the designer's plain string entry, so every remaining item is a
                // ComboBoxItem; Save and S3TypeComboBox_SelectedIndexChanged both cast to that
                // type.
                this.S3TypeComboBox.Items.Clear();
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("S3 Compatible", "s3compatible"));
                // Adds one entry per region the AWS SDK knows, labelled with the system and
                // display names; the stored value is the system name, such as "us-east-1".
                var regions = Amazon.RegionEndpoint.EnumerableAllRegions;
                {
                    if (regions != null)
                        foreach (var item in regions)
                        {
                            this.S3TypeComboBox.Items.Add(new ComboBoxItem("Amazon S3 " + item.OriginalSystemName + " (" + item.DisplayName + ")", item.OriginalSystemName));
                        }
                }

                // These entries store an endpoint host name as their value, where the region
                // entries above store a region name.
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi", "s3.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi US East 1 (N. Virginia)", "s3.us-east-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi US East 2 (N. Virginia)", "s3.us-east-2.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi US Central 1 (Texas)", "s3.us-central-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi US West 1 (Oregon)", "s3.us-west-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi EU Central 1 (Amsterdam)", "s3.eu-central-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi EU Central 2 (Frankfurt)", "s3.eu-central-2.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi EU West 1 (London)", "s3.eu-west-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi EU West 2 (London)", "s3.eu-west-2.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi CA Central 1 (Toronto)", "s3.ca-central-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi AP Northeast 1 (Tokyo)", "s3.ap-northeast-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi AP Northeast 2 (Osaka)", "s3.ap-northeast-2.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi AP Southeast 1 (Singapore)", "s3.ap-southeast-1.wasabisys.com"));
                this.S3TypeComboBox.Items.Add(new ComboBoxItem("Wasabi AP Southeast 2 (Sydney)", "s3.ap-southeast-2.wasabisys.com"));
                // Index 0 is the "s3compatible" entry. Selecting it fires
                // S3TypeComboBox_SelectedIndexChanged, which shows the compatible panel.
                this.S3TypeComboBox.SelectedIndex = 0;

                // Cleared and rebuilt for the same reason as the S3 type list: Save casts the
                // selected item to ComboBoxItem, whose value here is the S3StorageClass object
                // itself.
                this.S3NewFileStorageClassComboBox.Items.Clear();
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.Standard.ToString(), Amazon.S3.S3StorageClass.Standard));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.StandardInfrequentAccess.ToString(), Amazon.S3.S3StorageClass.StandardInfrequentAccess));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.DeepArchive.ToString(), Amazon.S3.S3StorageClass.DeepArchive));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.Glacier.ToString(), Amazon.S3.S3StorageClass.Glacier));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.IntelligentTiering.ToString(), Amazon.S3.S3StorageClass.IntelligentTiering));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.OneZoneInfrequentAccess.ToString(), Amazon.S3.S3StorageClass.OneZoneInfrequentAccess));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.Outposts.ToString(), Amazon.S3.S3StorageClass.Outposts));
                this.S3NewFileStorageClassComboBox.Items.Add(new ComboBoxItem(Amazon.S3.S3StorageClass.ReducedRedundancy.ToString(), Amazon.S3.S3StorageClass.ReducedRedundancy));
                this.S3NewFileStorageClassComboBox.SelectedIndex = 0;

                // Anchors are set here so the list, the tabs, the buttons and the note follow the
                // form's edges if its size changes.
                this.FolderSyncListListView.Anchor = ((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
                this.OptionsTabControl.Anchor = ((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
                this.SaveButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
                this.MyCancelButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
                this.NoteLabel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));

                // Starts with all 26 letters, each mapped to its root-path text: for example, 'E'
                // maps to "E:\".
                var freeDriveLetters = new Dictionary<char, string>();
                for (var letter = 'A'; letter <= 'Z'; letter++)
                {
                    freeDriveLetters.Add(letter, new string(letter, 1) + ":\\");
                }

                // Removes each letter already used by a drive, so only unused letters are offered.
                foreach (var driveInfo in System.IO.DriveInfo.GetDrives())
                {
                    // Only drives whose root is three characters with a letter first, such as
                    // "C:\", are matched against the dictionary; other roots are skipped.
                    if (driveInfo.RootDirectory != null && driveInfo.RootDirectory.Name.Length == 3 && driveInfo.RootDirectory.Name.ToUpper()[0] >= 'A' && driveInfo.RootDirectory.Name.ToUpper()[0] <= 'Z')
                    {
                        {
                            try
                            {
                                if (freeDriveLetters.ContainsKey(driveInfo.RootDirectory.Name.ToUpper()[0]))
                                {
                                    freeDriveLetters.Remove(driveInfo.RootDirectory.Name.ToUpper()[0]);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // The letters left after removal become the combo entries, each in the "E:\" form.
                foreach (var letter in freeDriveLetters.Keys)
                {
                    this.DriveLetterComboBox.Items.Add(freeDriveLetters[letter]);
                }

                // With no free letter the combo stays empty and a message is shown; Save would
                // then fail its drive-letter check.
                if (this.DriveLetterComboBox.Items.Count > 0)
                {
                    this.DriveLetterComboBox.SelectedIndex = 0;
                }
                else
                {
                    MessageBox.Show("No drive letters are available!");
                }

                if (this.CurrentProfile != null)
                {
                    // With a DropDownList, assigning Text selects the matching entry and fires
                    // ServerTypeComboBox_SelectedIndexChanged. That handler sets a default port of
                    // 21 or 22 for FTP, FTPS and SFTP, which is why the saved port is written
                    // after this block.
                    if (this.CurrentProfile.Type ==
                        SiteProfile.ServerType.Sftp)
                    {
                        this.ServerTypeComboBox.Text = "SFTP";
                    }
                    else if (this.CurrentProfile.Type == SiteProfile.ServerType.S3)
                    {
                        this.ServerTypeComboBox.Text = "S3 & Compatible";
                    }
                    else
                    {
                        // Any type other than Sftp or S3 starts as "FTP", and the Ftp type is
                        // refined to FTPS when UseFtps is set.
                        this.ServerTypeComboBox.Text = "FTP";
                        if (this.CurrentProfile.Type ==
                            SiteProfile.ServerType.Ftp)
                        {
                            if (this.CurrentProfile.UseFtps)
                            {
                                this.ServerTypeComboBox.Text = "FTPS (FTP over TLS/SSL)";
                            }
                            else
                            {
                                this.ServerTypeComboBox.Text = "FTP";
                            }
                        }
                    }

                    if (this.CurrentProfile.ServerAddress.StartsWith("ftp://"))
                    {
                        this.ServerTextBox.Text = this.CurrentProfile.ServerAddress.Replace("ftp://", "");
                    }
                    else
                    {
                        this.ServerTextBox.Text = this.CurrentProfile.ServerAddress;
                    }

                    // Written after the server type so the saved port replaces the default port
                    // set by the type-change handler.
                    this.PortTextBox.Text = this.CurrentProfile.Port.ToString();
                    this.InternalPortTextBox.Text = this.CurrentProfile.InternalPort.ToString();

                    try
                    {
                        // The profile's own letter may be in use by its mounted drive and
                        // therefore missing from the free list. It is added back so it can still
                        // be selected.
                        var driveLetterListed = false;
                        foreach (var item in this.DriveLetterComboBox.Items)
                        {
                            if (item is string)
                            {
                                if (string.Compare((string)item, this.CurrentProfile.DriveLetter, true) == 0)
                                {
                                    driveLetterListed = true;
                                    break;
                                }
                            }
                        }

                        if (!driveLetterListed)
                        {
                            this.DriveLetterComboBox.Items.Add(this.CurrentProfile.DriveLetter);
                        }

                        // Selection works by matching the stored string against the string items
                        // added above.
                        this.DriveLetterComboBox.SelectedItem = this.CurrentProfile.DriveLetter;
                    }
                    catch
                    {
                    }

                    try
                    {
                        // If the saved text matches none of the four sizes, the "4 GB" default
                        // stays selected.
                        this.MaxFileSizeComboBox.SelectedItem = this.CurrentProfile.MaxFileSize;
                    }
                    catch
                    {
                    }

                    this.OpenFileExplorerCheckbox.Checked = this.CurrentProfile.OpenFileExplorer;
                    this.PassiveModeCheckBox.Checked = this.CurrentProfile.PassiveMode;
                    this.KeepAliveCheckBox.Checked = this.CurrentProfile.KeepAlive;
                    this.UserNameTextBox.Text = this.CurrentProfile.UserName;
                    this.PasswordTextBox.Text = this.CurrentProfile.Password;
                    // Both password boxes get the saved password, so an unchanged password passes
                    // Save's match check.
                    this.ConfirmPasswordTextBox.Text = this.CurrentProfile.Password;

                    this.NameTranscriptionCheckBox.Checked = this.CurrentProfile.NameTranscription;
                    // Checking this box fires its handler, which enables the data password box.
                    this.EncryptFilesOnServerCheckBox.Checked = this.CurrentProfile.EncryptFiles;
                    this.DataPasswordTextBox.Text = this.CurrentProfile.DataPassword;
                    // Disabled here; CustomCachingRadioButton_CheckedChanged enables it again when
                    // the Custom radio is checked in the branch below.
                    this.CustomCacheLifeInSecsTextBox.Enabled = false;
                    if (this.CurrentProfile.UseCache)
                    {
                        // This reverses Save's mapping: 600 selects Single User, 60 selects
                        // Multiple Users, and any other positive value (for example 300) goes into
                        // the custom box with Custom selected.
                        if (this.CurrentProfile.CacheLifetimeSecs == 600)
                        {
                            this.SingleUserRadioButton.Checked = true;
                        }
                        else if (this.CurrentProfile.CacheLifetimeSecs == 60)
                        {
                            this.MultipleUsersCachingRadioButton.Checked = true;
                        }
                        else if (this.CurrentProfile.CacheLifetimeSecs > 0)
                        {
                            this.CustomCacheLifeInSecsTextBox.Text = this.CurrentProfile.CacheLifetimeSecs.ToString();
                            this.CustomCachingRadioButton.Checked = true;
                        }
                        else
                        {
                            // A lifetime of zero or less is rewritten to 600 in CurrentProfile
                            // itself and shown as Single User, so saving writes 600.
                            this.CurrentProfile.CacheLifetimeSecs = 600;
                            this.SingleUserRadioButton.Checked = true;
                        }
                    }
                    else
                    {
                        this.NoCachingRadioButton.Checked = true;
                    }

                    this.MaxRequestsTextBox.Text = this.CurrentProfile.MaxRequestsPerSecond.ToString();
                    this.ConnectAtStartupCheckbox.Checked = this.CurrentProfile.ConnectAtStartup;

                    this.SiteNameTextBox.Text = this.CurrentProfile.SiteName;
                    this.ServerTimeZoneShiftTextBox.Text = this.CurrentProfile.ServerTimeZoneShiftMins.ToString();
                    this.ServerCharSetTextBox.Text = this.CurrentProfile.ServerCharSet;
                    this.ConnectionTimeoutTextBox.Text = this.CurrentProfile.ConnectionTimeoutSecs.ToString();
                    this.TransmissionTimeoutTextBox.Text = this.CurrentProfile.TransmissionTimeoutSecs.ToString();
                    this.SFTPPrivateKeyTextBox.Text = this.CurrentProfile.SftpPrivateKeyFile;

                    if (!string.IsNullOrEmpty(this.CurrentProfile.LogFilePath))
                    {
                        this.UseLogFileCheckBox.Checked = true;
                        this.LogFilePathTextBox.Text = this.CurrentProfile.LogFilePath;
                    }
                    else
                    {
                        // The box is set to true and then to false to force a CheckedChanged
                        // event. The designer starts it unchecked, and assigning false to an
                        // unchecked box raises no event; the handler then disables the log path
                        // controls and clears the path text.
                        this.UseLogFileCheckBox.Checked = true;
                        this.UseLogFileCheckBox.Checked = false;
                    }

                    // Applies the same rule Save uses: null entries and pairs missing either
                    // folder are not shown, so they are dropped on the next save.
                    if (this.CurrentProfile.SyncFolders != null)
                    {
                        foreach (var syncEntry in this.CurrentProfile.SyncFolders)
                        {
                            if (syncEntry == null)
                                continue;

                            if (!string.IsNullOrEmpty(syncEntry.m_SourceFolder) &&
                                !string.IsNullOrEmpty(syncEntry.m_TargetFolder))
                            {
                                var item = new ListViewItem(syncEntry.m_SourceFolder);
                                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, syncEntry.m_TargetFolder));
                                this.FolderSyncListListView.Items.Add(item);
                            }
                        }
                    }

                    this.RepeatSyncCheckBox.Checked = this.CurrentProfile.RepeatSync;
                    this.RunSyncEveryN_MinutesTextBox.Text = this.CurrentProfile.RepeatSyncMinutes.ToString();
                    this.RunSyncUponConnectionCheckBox.Checked = this.CurrentProfile.RunSyncUponConnection;
                    this.SyncPropagateDeletionsCheckBox.Checked = this.CurrentProfile.SyncPropagateDeletions;

                    // S3 fields are restored only for S3 profiles with a stored config; other
                    // types keep the list defaults chosen above.
                    if (this.CurrentProfile.Type == SiteProfile.ServerType.S3)
                    {
                        if (this.CurrentProfile.S3Config != null)
                        {
                            // The loop has no break, so the last matching item wins; if nothing
                            // matches, index 0, the compatible entry, stays selected.
                            for (int i = 0; i < this.S3TypeComboBox.Items.Count; i++)
                            {
                                if (((ComboBoxItem)this.S3TypeComboBox.Items[i]).Value ==
                                    this.CurrentProfile.S3Config.StorageType)
                                {
                                    this.S3TypeComboBox.SelectedIndex = i;
                                }
                            }

                            this.S3AccessKeyIDTextBox.Text = this.CurrentProfile.S3Config.AccessKeyId;
                            // Reverses the KeyProtector.Protect call Save makes, so the box shows
                            // the usable secret again.
                            this.S3SecretAccessKeyTextBox.Text =
                                KeyProtector.Unprotect(this.CurrentProfile.S3Config.SecretAccessKey);
                            this.S3_SSL_CheckBox.Checked = this.CurrentProfile.S3Config.UseSsl;

                            this.S3BucketNameTextBox.Text = this.CurrentProfile.S3Config.BucketName;
                            this.S3CompatibleRegionTextbox.Text = this.CurrentProfile.S3Config.AuthRegion;
                            this.S3ServiceURLTextbox.Text = this.CurrentProfile.S3Config.ServiceUrl;
                            this.S3UseV4SignatureCheckBox.Checked = this.CurrentProfile.S3Config.UseV4Signature;
                            this.S3ForcePathStyleCheckBox.Checked = this.CurrentProfile.S3Config.ForcePathStyle;

                            // Resetting to Standard first means a stored class matching no item
                            // falls back to Standard.
                            this.S3NewFileStorageClassComboBox.SelectedIndex = 0;
                            for (int i = 0; i < this.S3NewFileStorageClassComboBox.Items.Count; i++)
                            {
                                if (((ComboBoxItem)this.S3NewFileStorageClassComboBox.Items[i]).Value ==
                                    this.CurrentProfile.S3Config.StorageClass)
                                {
                                    this.S3NewFileStorageClassComboBox.SelectedIndex = i;
                                }
                            }

                            this.S3ServerSideFileEncryptionCheckBox.Checked = this.CurrentProfile.S3Config.ServerSideEncryption;
                            this.PreserveFileDateCheckBox.Checked = this.CurrentProfile.S3Config.PreserveFileDate;
                        }
                    }

                    this.RunBeforeProgramTextBox.Text = this.CurrentProfile.RunBeforeProgram;
                    // Each Checked assignment below fires the matching handler, which enables or
                    // disables the path box and browse button to agree with the saved flag.
                    this.RunProgramBeforeConnectionCheckBox.Checked = this.CurrentProfile.RunProgramBeforeConnection;

                    this.RunProgramWhenConnectionAttemptFailedCheckBox.Checked = this.CurrentProfile.RunProgramWhenConnectionFailed;
                    this.RunProgramWhenConnectionAttemptFailedTextBox.Text = this.CurrentProfile.RunWhenConnectionFailedProgram;

                    this.RunProgramAfterConnectionCheckBox.Checked = this.CurrentProfile.RunProgramAfterConnection;
                    this.RunAfterProgramTextBox.Text = this.CurrentProfile.RunAfterProgram;

                    this.RunProgramBeforeClosingConnectionCheckBox.Checked = this.CurrentProfile.RunProgramBeforeClosingConnection;
                    this.RunClosingConnectionProgramTextBox.Text = this.CurrentProfile.RunBeforeClosingProgram;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void EncryptFilesOnServerCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The data password can be edited only while client-side encryption is checked; its
            // text is still saved when the box is disabled.
            this.DataPasswordTextBox.Enabled = this.EncryptFilesOnServerCheckBox.Checked;
        }

        /// <summary>
        /// Adds a source-to-target pair only while the drive is reachable. The check uses
        /// CurrentProfile.DriveLetter, the saved letter such as "E:\", not the letter currently
        /// chosen in the combo.
        /// </summary>
        private void AddSyncFolderButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (Directory.Exists(this.CurrentProfile.DriveLetter))
                {
                    var addFolderDialog = new AddFolder();
                    // The folder picker starts at the mapped drive's root so the destination can
                    // be chosen on it.
                    addFolderDialog.InitialDestinationFolder = this.CurrentProfile.DriveLetter;
                    if (addFolderDialog.ShowDialog() == DialogResult.OK)
                    {
                        var isNewEntry = true;
                        {
                            // Duplicates are found by source folder alone, ignoring case, so the
                            // same source with a different target is also rejected.
                            foreach (ListViewItem item in this.FolderSyncListListView.Items)
                            {
                                if (item.Text.ToUpper() == addFolderDialog.SourceFolder.ToUpper())
                                {
                                    isNewEntry = false;
                                    break;
                                }
                            }
                        }

                        if (isNewEntry)
                        {
                            var item = new ListViewItem(addFolderDialog.SourceFolder);
                            // The target goes into sub-item 1, which is where Save reads it from.
                            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, addFolderDialog.DestinationFolder));
                            this.FolderSyncListListView.Items.Add(item);
                        }
                        else
                        {
                            MessageBox.Show("An entry for that folder already exists");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The mapped drive must be connected in order to proceed.", "Error");
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RemoveSyncFolderButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                {
                    // Removes the selected rows from the list only; the profile's sync list
                    // changes when Save rebuilds it.
                    foreach (ListViewItem item in this.FolderSyncListListView.SelectedItems)
                    {
                        item.Remove();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses Save's validation. Only when Save sets DialogResult.OK is RunSyncRequested raised,
        /// and the form closes so the caller can start the sync; on failure the form stays open
        /// with Save's messages already shown.
        /// </summary>
        private void RunSyncButton_Click(object sender, System.EventArgs e)
        {
            this.SaveButton_Click(null, null);
            if (this.DialogResult == DialogResult.OK)
            {
                this.RunSyncRequested = true;
                this.Close();
            }
        }

        private void RepeatSyncCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The minutes box can be edited only while repeat sync is checked, but Save parses it
            // either way.
            this.RunSyncEveryN_MinutesTextBox.Enabled = this.RepeatSyncCheckBox.Checked;
        }

        private void S3TypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The panel with service URL, region, path style and signature settings is shown
                // only for the "s3compatible" entry; region and host-name entries hide it. A
                // failed cast is caught and the panel is left unchanged.
                if (this.S3TypeComboBox.SelectedItem != null && ((ComboBoxItem)this.S3TypeComboBox.SelectedItem).Value != null
                                                             && ((ComboBoxItem)this.S3TypeComboBox.SelectedItem).Value == "s3compatible")
                {
                    this.S3CompatiblePanel.Visible = true;
                }
                else
                {
                    this.S3CompatiblePanel.Visible = false;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void ServerTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The ifs below are independent rather than chained, but each list entry matches at
            // most one of them. The FTP, FTPS and SFTP branches overwrite the port with 21 or 22,
            // while S3 leaves the port unchanged.
            if (this.ServerTypeComboBox.Text == "FTPS (FTP over TLS/SSL)")
            {
                this.PortTextBox.Text = "21";
                this.S3Panel.Visible = false;
                this.S3CompatiblePanel.Visible = false;
                this.FTPPanel.Visible = true;
                this.FTPInfoLabel.Text = "Example: abc.com/root/ or for Linux servers: server.com//root/folder";
            }

            // S3 swaps the FTP panel for the S3 panel and hides name transcription. Calling the S3
            // type handler then sets the compatible panel to match whichever S3 type is already
            // selected.
            if (this.ServerTypeComboBox.Text == "S3 & Compatible")
            {
                this.S3Panel.Visible = true;
                this.FTPPanel.Visible = false;
                this.NameTranscriptionCheckBox.Visible = false;
                this.S3TypeComboBox_SelectedIndexChanged(null, null);
            }
            else
            {
                this.NameTranscriptionCheckBox.Visible = true;
            }

            // The private key box, browse button and label appear only for SFTP and are hidden for
            // every other type.
            var isSftp = this.ServerTypeComboBox.Text == "SFTP";
            this.SFTPPrivateKeyTextBox.Visible = isSftp;
            this.SFTPPrivateKeyBrowseButton.Visible = isSftp;
            this.SFTPPrivateKeyLabel.Visible = isSftp;
            if (isSftp)
            {
                this.PortTextBox.Text = "22";
                this.S3Panel.Visible = false;
                this.FTPPanel.Visible = true;
                this.S3CompatiblePanel.Visible = false;
                this.SFTPKeyFileNotesLinkLabel.Visible = true;
                this.FTPInfoLabel.Text = "Example: abc.com or IP address: 112.43.1.4";
            }
            else
            {
                this.SFTPKeyFileNotesLinkLabel.Visible = false;
            }

            if (this.ServerTypeComboBox.Text == "FTP")
            {
                this.PortTextBox.Text = "21";
                this.S3Panel.Visible = false;
                this.S3CompatiblePanel.Visible = false;
                this.FTPPanel.Visible = true;
                this.FTPInfoLabel.Text = "Example: abc.com/root/ or for Linux servers: server.com//root/folder";
            }
        }

        private void SFTPKeyFileNotesLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the help address to the shell so its default handler opens
                // it; if that fails, the error is shown instead.
                var process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.FileName =
                    "https://vendor.example/i/convert-openssh-keys-to-rsa-for-drivemaker-sftp-access";
                process.Start();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not visit website https://vendor.example/i/convert-openssh-keys-to-rsa-for-drivemaker-sftp-access: " + ex.Message);
            }
        }

        private void BrowseRunBeforeConnectionButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Starts the picker at the path already typed, limits it to .exe, .bat and .cmd
                // files, and writes the chosen path back only when the user confirms.
                var openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.Filter = "Executables (*.exe)|*.exe|Batch files (*.bat)|*.bat|Batch files (*.cmd)|*.cmd";
                openFileDialog.FileName = this.RunBeforeProgramTextBox.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.RunBeforeProgramTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error browsing for executable", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RunProgramBeforeConnectionCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // A chained assignment: the path box and its browse button both take the checkbox
            // state, so they are enabled and disabled together.
            this.RunBeforeProgramTextBox.Enabled = this.BrowseRunBeforeConnectionButton.Enabled = this.RunProgramBeforeConnectionCheckBox.Checked;
        }

        private void RunProgramWhenConnectionAttemptFailedCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same pairing as the before-connection hook, for the program run when a connection
            // attempt fails.
            this.RunProgramWhenConnectionAttemptFailedTextBox.Enabled = this.RunProgramWhenConnectionAttemptFailedBrowseButton.Enabled = this.RunProgramWhenConnectionAttemptFailedCheckBox.Checked;
        }

        private void RunProgramAfterConnectionCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same pairing for the program run after a successful connection.
            this.RunAfterProgramTextBox.Enabled = this.BrowseRunAfterConnectionButton.Enabled = this.RunProgramAfterConnectionCheckBox.Checked;
        }

        private void RunProgramBeforeClosingConnectionCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same pairing for the program run before a connection closes.
            this.RunClosingConnectionProgramTextBox.Enabled = this.BrowseRunBeforeClosingConnectionButton.Enabled = this.RunProgramBeforeClosingConnectionCheckBox.Checked;
        }

        private void RunProgramWhenConnectionAttemptFailedBrowseButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Same picker setup as BrowseRunBeforeConnectionButton_Click, for the
                // failed-connection program path.
                var openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.Filter = "Executables (*.exe)|*.exe|Batch files (*.bat)|*.bat|Batch files (*.cmd)|*.cmd";
                openFileDialog.FileName = this.RunProgramWhenConnectionAttemptFailedTextBox.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.RunProgramWhenConnectionAttemptFailedTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error browsing for executable", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BrowseRunAfterConnectionButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Same picker setup, for the after-connection program path.
                var openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.Filter = "Executables (*.exe)|*.exe|Batch files (*.bat)|*.bat|Batch files (*.cmd)|*.cmd";
                openFileDialog.FileName = this.RunAfterProgramTextBox.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.RunAfterProgramTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error browsing for executable", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BrowseRunBeforeClosingConnectionButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Same picker setup, for the before-closing program path.
                var openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.Filter = "Executables (*.exe)|*.exe|Batch files (*.bat)|*.bat|Batch files (*.cmd)|*.cmd";
                openFileDialog.FileName = this.RunClosingConnectionProgramTextBox.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.RunClosingConnectionProgramTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error browsing for executable", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CustomCachingRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only the Custom radio enables the lifetime box; the preset radios use fixed values
            // in Save, so the box is ignored then.
            this.CustomCacheLifeInSecsTextBox.Enabled = this.CustomCachingRadioButton.Checked;
        }

        private void BrowseLogFileButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".txt";
                openFileDialog.Filter = "Text Files (*.txt)|*.txt";
                openFileDialog.FileName = this.LogFilePathTextBox.Text;
                // CheckFileExists is turned off so the user can name a log file that does not
                // exist yet, and AddExtension adds .txt when the typed name has no extension.
                openFileDialog.CheckFileExists = false;
                openFileDialog.AddExtension = true;
                openFileDialog.Title = "Select Log File and Path";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.LogFilePathTextBox.Text = openFileDialog.FileName;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error browsing for log file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UseLogFileCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.BrowseLogFileButton.Enabled = this.UseLogFileCheckBox.Checked;
            this.LogFilePathTextBox.Enabled = this.UseLogFileCheckBox.Checked;
            // Clearing the path when the box is unchecked keeps hidden text from reappearing
            // later; Save also ignores the path while the box is unchecked.
            if (!this.UseLogFileCheckBox.Checked)
            {
                this.LogFilePathTextBox.Text = "";
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only designer-created components are disposed here; the form's own controls are
            // released by base.Dispose.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteSettingsForm));
            this.ServerTypeLabel = new System.Windows.Forms.Label();
            this.SiteDescriptionLabel = new System.Windows.Forms.Label();
            this.SiteNameTextBox = new System.Windows.Forms.TextBox();
            this.InternalPortLabel = new System.Windows.Forms.Label();
            this.InternalPortTextBox = new System.Windows.Forms.TextBox();
            this.FTPServerPasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.FTPServerUserLabel = new System.Windows.Forms.Label();
            this.UserNameTextBox = new System.Windows.Forms.TextBox();
            this.FTPServerPortLabel = new System.Windows.Forms.Label();
            this.PortTextBox = new System.Windows.Forms.TextBox();
            this.FTPInfoLabel = new System.Windows.Forms.Label();
            this.FTPServerNameLabel = new System.Windows.Forms.Label();
            this.ServerTextBox = new System.Windows.Forms.TextBox();
            this.InternalPortInfoLabel = new System.Windows.Forms.Label();
            this.OptionsTabControl = new System.Windows.Forms.TabControl();
            this.BasicTabPage = new System.Windows.Forms.TabPage();
            this.MaxFileSizeComboBox = new System.Windows.Forms.ComboBox();
            this.MaxFileSizeLabel = new System.Windows.Forms.Label();
            this.ServerTypeComboBox = new System.Windows.Forms.ComboBox();
            this.SettingsFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.FTPPanel = new System.Windows.Forms.Panel();
            this.ConfirmPasswordLabel = new System.Windows.Forms.Label();
            this.ConfirmPasswordTextBox = new System.Windows.Forms.TextBox();
            this.SFTPKeyFileNotesLinkLabel = new System.Windows.Forms.LinkLabel();
            this.KeepAliveCheckBox = new System.Windows.Forms.CheckBox();
            this.PassiveModeCheckBox = new System.Windows.Forms.CheckBox();
            this.SFTPPrivateKeyBrowseButton = new System.Windows.Forms.Button();
            this.SFTPPrivateKeyTextBox = new System.Windows.Forms.TextBox();
            this.SFTPPrivateKeyLabel = new System.Windows.Forms.Label();
            this.S3Panel = new System.Windows.Forms.Panel();
            this.PreserveFileDateCheckBox = new System.Windows.Forms.CheckBox();
            this.S3ServerSideFileEncryptionCheckBox = new System.Windows.Forms.CheckBox();
            this.S3NewFileStorageClassComboBox = new System.Windows.Forms.ComboBox();
            this.S3StorageClassLabel = new System.Windows.Forms.Label();
            this.S3BucketNameLabel = new System.Windows.Forms.Label();
            this.S3BucketNameTextBox = new System.Windows.Forms.TextBox();
            this.S3_SSL_CheckBox = new System.Windows.Forms.CheckBox();
            this.S3SecretAccessKeyLabel = new System.Windows.Forms.Label();
            this.S3SecretAccessKeyTextBox = new System.Windows.Forms.TextBox();
            this.S3AccessKeyIDLabel = new System.Windows.Forms.Label();
            this.S3AccessKeyIDTextBox = new System.Windows.Forms.TextBox();
            this.S3TypeComboBox = new System.Windows.Forms.ComboBox();
            this.S3TypeLabel = new System.Windows.Forms.Label();
            this.S3CompatiblePanel = new System.Windows.Forms.Panel();
            this.S3UseV4SignatureCheckBox = new System.Windows.Forms.CheckBox();
            this.S3ServiceURLExampleLabel = new System.Windows.Forms.Label();
            this.S3ServiceURLLabel = new System.Windows.Forms.Label();
            this.S3ServiceURLTextbox = new System.Windows.Forms.TextBox();
            this.S3ForcePathStyleCheckBox = new System.Windows.Forms.CheckBox();
            this.S3CompatibleRegionLabel = new System.Windows.Forms.Label();
            this.S3CompatibleRegionTextbox = new System.Windows.Forms.TextBox();
            this.OpenFileExplorerCheckbox = new System.Windows.Forms.CheckBox();
            this.DriveLetterComboBox = new System.Windows.Forms.ComboBox();
            this.DriveLetterLabel = new System.Windows.Forms.Label();
            this.ConnectAtStartupCheckbox = new System.Windows.Forms.CheckBox();
            this.AdvancedTabPage = new System.Windows.Forms.TabPage();
            this.AdvancedInfoLabel = new System.Windows.Forms.Label();
            this.BrowseLogFileButton = new System.Windows.Forms.Button();
            this.LogFilePathTextBox = new System.Windows.Forms.TextBox();
            this.UseLogFileCheckBox = new System.Windows.Forms.CheckBox();
            this.MountAsReadOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.TransmissionTimeoutLabel = new System.Windows.Forms.Label();
            this.TransmissionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.ConnectionTimeoutLabel = new System.Windows.Forms.Label();
            this.ConnectionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.ServerCharSetLabel = new System.Windows.Forms.Label();
            this.ServerCharSetTextBox = new System.Windows.Forms.TextBox();
            this.ServerTimeZoneShiftLabel = new System.Windows.Forms.Label();
            this.ServerTimeZoneShiftTextBox = new System.Windows.Forms.TextBox();
            this.MaxRequestsLabel = new System.Windows.Forms.Label();
            this.MaxRequestsTextBox = new System.Windows.Forms.TextBox();
            this.DataPasswordLabel = new System.Windows.Forms.Label();
            this.DataPasswordTextBox = new System.Windows.Forms.TextBox();
            this.EncryptFilesOnServerCheckBox = new System.Windows.Forms.CheckBox();
            this.NameTranscriptionCheckBox = new System.Windows.Forms.CheckBox();
            this.CacheTabPage = new System.Windows.Forms.TabPage();
            this.CacheStrategyGroupBox = new System.Windows.Forms.GroupBox();
            this.CacheLifetimeLabel = new System.Windows.Forms.Label();
            this.CustomCacheLifeInSecsTextBox = new System.Windows.Forms.TextBox();
            this.CustomCachingRadioButton = new System.Windows.Forms.RadioButton();
            this.MultipleUsersCachingRadioButton = new System.Windows.Forms.RadioButton();
            this.SingleUserRadioButton = new System.Windows.Forms.RadioButton();
            this.NoCachingRadioButton = new System.Windows.Forms.RadioButton();
            this.SyncTabPage = new System.Windows.Forms.TabPage();
            this.SyncPropagateDeletionsCheckBox = new System.Windows.Forms.CheckBox();
            this.MinutesLabel = new System.Windows.Forms.Label();
            this.RunSyncEveryN_MinutesTextBox = new System.Windows.Forms.TextBox();
            this.RepeatSyncCheckBox = new System.Windows.Forms.CheckBox();
            this.RunSyncUponConnectionCheckBox = new System.Windows.Forms.CheckBox();
            this.RunSyncButton = new System.Windows.Forms.Button();
            this.RemoveSyncFolderButton = new System.Windows.Forms.Button();
            this.AddSyncFolderButton = new System.Windows.Forms.Button();
            this.FolderSyncListListView = new System.Windows.Forms.ListView();
            this.SourceFolderColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.TargetFolderColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.SyncInfoLabel = new System.Windows.Forms.Label();
            this.UtilitiesTabPage = new System.Windows.Forms.TabPage();
            this.BrowseRunBeforeClosingConnectionButton = new System.Windows.Forms.Button();
            this.RunClosingConnectionProgramTextBox = new System.Windows.Forms.TextBox();
            this.RunProgramBeforeClosingConnectionCheckBox = new System.Windows.Forms.CheckBox();
            this.BrowseRunAfterConnectionButton = new System.Windows.Forms.Button();
            this.RunAfterProgramTextBox = new System.Windows.Forms.TextBox();
            this.RunProgramAfterConnectionCheckBox = new System.Windows.Forms.CheckBox();
            this.RunProgramWhenConnectionAttemptFailedBrowseButton = new System.Windows.Forms.Button();
            this.RunProgramWhenConnectionAttemptFailedTextBox = new System.Windows.Forms.TextBox();
            this.RunProgramWhenConnectionAttemptFailedCheckBox = new System.Windows.Forms.CheckBox();
            this.BrowseRunBeforeConnectionButton = new System.Windows.Forms.Button();
            this.RunBeforeProgramTextBox = new System.Windows.Forms.TextBox();
            this.RunProgramBeforeConnectionCheckBox = new System.Windows.Forms.CheckBox();
            this.SaveButton = new System.Windows.Forms.Button();
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.NoteLabel = new System.Windows.Forms.Label();
            this.OptionsTabControl.SuspendLayout();
            this.BasicTabPage.SuspendLayout();
            this.SettingsFlowLayoutPanel.SuspendLayout();
            this.FTPPanel.SuspendLayout();
            this.S3Panel.SuspendLayout();
            this.S3CompatiblePanel.SuspendLayout();
            this.AdvancedTabPage.SuspendLayout();
            this.CacheTabPage.SuspendLayout();
            this.CacheStrategyGroupBox.SuspendLayout();
            this.SyncTabPage.SuspendLayout();
            this.UtilitiesTabPage.SuspendLayout();
            this.SuspendLayout();

            //
            // label1
            //
            this.ServerTypeLabel.AutoSize = true;
            this.ServerTypeLabel.ForeColor = System.Drawing.Color.Black;
            this.ServerTypeLabel.Location = new System.Drawing.Point(27, 54);
            this.ServerTypeLabel.Name = "label1";
            this.ServerTypeLabel.Size = new System.Drawing.Size(68, 13);
            this.ServerTypeLabel.TabIndex = 44;
            this.ServerTypeLabel.Text = "Server Type:";

            //
            // label13
            //
            this.SiteDescriptionLabel.AutoSize = true;
            this.SiteDescriptionLabel.ForeColor = System.Drawing.Color.Black;
            this.SiteDescriptionLabel.Location = new System.Drawing.Point(27, 22);
            this.SiteDescriptionLabel.Name = "label13";
            this.SiteDescriptionLabel.Size = new System.Drawing.Size(84, 13);
            this.SiteDescriptionLabel.TabIndex = 43;
            this.SiteDescriptionLabel.Text = "Site Description:";

            //
            // SiteNameTextBox
            //
            this.SiteNameTextBox.Location = new System.Drawing.Point(155, 22);
            this.SiteNameTextBox.Name = "SiteNameTextBox";
            this.SiteNameTextBox.Size = new System.Drawing.Size(364, 20);
            this.SiteNameTextBox.TabIndex = 0;

            //
            // label6
            //
            this.InternalPortLabel.AutoSize = true;
            this.InternalPortLabel.ForeColor = System.Drawing.Color.Black;
            this.InternalPortLabel.Location = new System.Drawing.Point(17, 32);
            this.InternalPortLabel.Name = "label6";
            this.InternalPortLabel.Size = new System.Drawing.Size(96, 13);
            this.InternalPortLabel.TabIndex = 42;
            this.InternalPortLabel.Text = "Internal Local Port:";

            //
            // InternalPortTextBox
            //
            this.InternalPortTextBox.Location = new System.Drawing.Point(127, 29);
            this.InternalPortTextBox.Name = "InternalPortTextBox";
            this.InternalPortTextBox.Size = new System.Drawing.Size(59, 20);
            this.InternalPortTextBox.TabIndex = 0;
            this.InternalPortTextBox.Text = "65000";

            //
            // FTPServerPasswordLabel
            //
            this.FTPServerPasswordLabel.AutoSize = true;
            this.FTPServerPasswordLabel.ForeColor = System.Drawing.Color.Black;
            this.FTPServerPasswordLabel.Location = new System.Drawing.Point(248, 71);
            this.FTPServerPasswordLabel.Name = "FTPServerPasswordLabel";
            this.FTPServerPasswordLabel.Size = new System.Drawing.Size(56, 13);
            this.FTPServerPasswordLabel.TabIndex = 41;
            this.FTPServerPasswordLabel.Text = "Password:";

            //
            // PasswordTextBox
            //
            this.PasswordTextBox.Location = new System.Drawing.Point(309, 67);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(75, 20);
            this.PasswordTextBox.TabIndex = 3;

            //
            // FTPServerUserLabel
            //
            this.FTPServerUserLabel.AutoSize = true;
            this.FTPServerUserLabel.ForeColor = System.Drawing.Color.Black;
            this.FTPServerUserLabel.Location = new System.Drawing.Point(3, 70);
            this.FTPServerUserLabel.Name = "FTPServerUserLabel";
            this.FTPServerUserLabel.Size = new System.Drawing.Size(63, 13);
            this.FTPServerUserLabel.TabIndex = 39;
            this.FTPServerUserLabel.Text = "User Name:";

            //
            // UserNameTextBox
            //
            this.UserNameTextBox.Location = new System.Drawing.Point(128, 67);
            this.UserNameTextBox.Name = "UserNameTextBox";
            this.UserNameTextBox.Size = new System.Drawing.Size(114, 20);
            this.UserNameTextBox.TabIndex = 2;

            //
            // FTPServerPortLabel
            //
            this.FTPServerPortLabel.AutoSize = true;
            this.FTPServerPortLabel.ForeColor = System.Drawing.Color.Black;
            this.FTPServerPortLabel.Location = new System.Drawing.Point(390, 21);
            this.FTPServerPortLabel.Name = "FTPServerPortLabel";
            this.FTPServerPortLabel.Size = new System.Drawing.Size(29, 13);
            this.FTPServerPortLabel.TabIndex = 35;
            this.FTPServerPortLabel.Text = "Port:";

            //
            // PortTextBox
            //
            this.PortTextBox.Location = new System.Drawing.Point(440, 18);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.Size = new System.Drawing.Size(52, 20);
            this.PortTextBox.TabIndex = 1;
            this.PortTextBox.Text = "21";

            //
            // FTPInfoLabel
            //
            this.FTPInfoLabel.AutoSize = true;
            this.FTPInfoLabel.ForeColor = System.Drawing.Color.Black;
            this.FTPInfoLabel.Location = new System.Drawing.Point(125, 41);
            this.FTPInfoLabel.Name = "FTPInfoLabel";
            this.FTPInfoLabel.Size = new System.Drawing.Size(331, 13);
            this.FTPInfoLabel.TabIndex = 33;
            this.FTPInfoLabel.Text = "Example: abc.com/root/ or for Linux servers: server.com//root/folder";

            //
            // FTPServerNameLabel
            //
            this.FTPServerNameLabel.AutoSize = true;
            this.FTPServerNameLabel.ForeColor = System.Drawing.Color.Black;
            this.FTPServerNameLabel.Location = new System.Drawing.Point(3, 18);
            this.FTPServerNameLabel.Name = "FTPServerNameLabel";
            this.FTPServerNameLabel.Size = new System.Drawing.Size(69, 13);
            this.FTPServerNameLabel.TabIndex = 31;
            this.FTPServerNameLabel.Text = "Site Address:";

            //
            // ServerTextBox
            //
            this.ServerTextBox.Location = new System.Drawing.Point(128, 18);
            this.ServerTextBox.Name = "ServerTextBox";
            this.ServerTextBox.Size = new System.Drawing.Size(256, 20);
            this.ServerTextBox.TabIndex = 0;

            //
            // label3
            //
            this.InternalPortInfoLabel.AutoSize = true;
            this.InternalPortInfoLabel.ForeColor = System.Drawing.Color.Black;
            this.InternalPortInfoLabel.Location = new System.Drawing.Point(192, 32);
            this.InternalPortInfoLabel.Name = "label3";
            this.InternalPortInfoLabel.Size = new System.Drawing.Size(356, 26);
            this.InternalPortInfoLabel.TabIndex = 45;
            this.InternalPortInfoLabel.Text =
                "(Internal port is on this local host only, not for remote connections. Must be\r\nunique for each site configured)";

            //
            // OptionsTabControl
            //
            this.OptionsTabControl.Controls.Add(this.BasicTabPage);
            this.OptionsTabControl.Controls.Add(this.AdvancedTabPage);
            this.OptionsTabControl.Controls.Add(this.CacheTabPage);
            this.OptionsTabControl.Controls.Add(this.SyncTabPage);
            this.OptionsTabControl.Controls.Add(this.UtilitiesTabPage);
            this.OptionsTabControl.Location = new System.Drawing.Point(12, 12);
            this.OptionsTabControl.Name = "OptionsTabControl";
            this.OptionsTabControl.SelectedIndex = 0;
            this.OptionsTabControl.Size = new System.Drawing.Size(662, 487);
            this.OptionsTabControl.TabIndex = 0;

            //
            // tabPage1
            //
            this.BasicTabPage.Controls.Add(this.MaxFileSizeComboBox);
            this.BasicTabPage.Controls.Add(this.MaxFileSizeLabel);
            this.BasicTabPage.Controls.Add(this.ServerTypeComboBox);
            this.BasicTabPage.Controls.Add(this.SettingsFlowLayoutPanel);
            this.BasicTabPage.Controls.Add(this.SiteDescriptionLabel);
            this.BasicTabPage.Controls.Add(this.OpenFileExplorerCheckbox);
            this.BasicTabPage.Controls.Add(this.ServerTypeLabel);
            this.BasicTabPage.Controls.Add(this.SiteNameTextBox);
            this.BasicTabPage.Controls.Add(this.DriveLetterComboBox);
            this.BasicTabPage.Controls.Add(this.DriveLetterLabel);
            this.BasicTabPage.Controls.Add(this.ConnectAtStartupCheckbox);
            this.BasicTabPage.Location = new System.Drawing.Point(4, 22);
            this.BasicTabPage.Name = "tabPage1";
            this.BasicTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.BasicTabPage.Size = new System.Drawing.Size(654, 461);
            this.BasicTabPage.TabIndex = 0;
            this.BasicTabPage.Text = "Basic";
            this.BasicTabPage.UseVisualStyleBackColor = true;

            //
            // MaxFileSizeComboBox
            //
            this.MaxFileSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MaxFileSizeComboBox.FormattingEnabled = true;
            this.MaxFileSizeComboBox.Location = new System.Drawing.Point(322, 81);
            this.MaxFileSizeComboBox.Name = "MaxFileSizeComboBox";
            this.MaxFileSizeComboBox.Size = new System.Drawing.Size(121, 21);
            this.MaxFileSizeComboBox.TabIndex = 53;

            //
            // label10
            //
            this.MaxFileSizeLabel.AutoSize = true;
            this.MaxFileSizeLabel.ForeColor = System.Drawing.Color.Black;
            this.MaxFileSizeLabel.Location = new System.Drawing.Point(239, 81);
            this.MaxFileSizeLabel.Name = "label10";
            this.MaxFileSizeLabel.Size = new System.Drawing.Size(75, 13);
            this.MaxFileSizeLabel.TabIndex = 54;
            this.MaxFileSizeLabel.Text = "Max. File Size:";

            //
            // ServerTypeComboBox
            //
            this.ServerTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ServerTypeComboBox.FormattingEnabled = true;
            this.ServerTypeComboBox.Items.AddRange(new object[]
            {
                "FTP",
                "FTPS (FTP over TLS/SSL)",
                "SFTP",
                "S3 & Compatible"
            });
            this.ServerTypeComboBox.Location = new System.Drawing.Point(155, 51);
            this.ServerTypeComboBox.Name = "ServerTypeComboBox";
            this.ServerTypeComboBox.Size = new System.Drawing.Size(230, 21);
            this.ServerTypeComboBox.TabIndex = 1;
            this.ServerTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerTypeComboBox_SelectedIndexChanged);

            //
            // SettingsFlowLayoutPanel
            //
            this.SettingsFlowLayoutPanel.AutoScroll = true;
            this.SettingsFlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SettingsFlowLayoutPanel.Controls.Add(this.FTPPanel);
            this.SettingsFlowLayoutPanel.Controls.Add(this.S3Panel);
            this.SettingsFlowLayoutPanel.Controls.Add(this.S3CompatiblePanel);
            this.SettingsFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.SettingsFlowLayoutPanel.Location = new System.Drawing.Point(21, 162);
            this.SettingsFlowLayoutPanel.Name = "SettingsFlowLayoutPanel";
            this.SettingsFlowLayoutPanel.Size = new System.Drawing.Size(633, 293);
            this.SettingsFlowLayoutPanel.TabIndex = 52;
            this.SettingsFlowLayoutPanel.WrapContents = false;

            //
            // FTPPanel
            //
            this.FTPPanel.Controls.Add(this.ConfirmPasswordLabel);
            this.FTPPanel.Controls.Add(this.ConfirmPasswordTextBox);
            this.FTPPanel.Controls.Add(this.SFTPKeyFileNotesLinkLabel);
            this.FTPPanel.Controls.Add(this.KeepAliveCheckBox);
            this.FTPPanel.Controls.Add(this.PassiveModeCheckBox);
            this.FTPPanel.Controls.Add(this.FTPServerNameLabel);
            this.FTPPanel.Controls.Add(this.FTPServerPasswordLabel);
            this.FTPPanel.Controls.Add(this.PasswordTextBox);
            this.FTPPanel.Controls.Add(this.SFTPPrivateKeyBrowseButton);
            this.FTPPanel.Controls.Add(this.FTPServerUserLabel);
            this.FTPPanel.Controls.Add(this.SFTPPrivateKeyTextBox);
            this.FTPPanel.Controls.Add(this.UserNameTextBox);
            this.FTPPanel.Controls.Add(this.SFTPPrivateKeyLabel);
            this.FTPPanel.Controls.Add(this.FTPServerPortLabel);
            this.FTPPanel.Controls.Add(this.PortTextBox);
            this.FTPPanel.Controls.Add(this.FTPInfoLabel);
            this.FTPPanel.Controls.Add(this.ServerTextBox);
            this.FTPPanel.Location = new System.Drawing.Point(3, 3);
            this.FTPPanel.Name = "FTPPanel";
            this.FTPPanel.Size = new System.Drawing.Size(605, 195);
            this.FTPPanel.TabIndex = 51;

            //
            // label2
            //
            this.ConfirmPasswordLabel.AutoSize = true;
            this.ConfirmPasswordLabel.ForeColor = System.Drawing.Color.Black;
            this.ConfirmPasswordLabel.Location = new System.Drawing.Point(390, 61);
            this.ConfirmPasswordLabel.Name = "label2";
            this.ConfirmPasswordLabel.Size = new System.Drawing.Size(56, 26);
            this.ConfirmPasswordLabel.TabIndex = 50;
            this.ConfirmPasswordLabel.Text = "Confirm\r\nPassword:";

            //
            // ConfirmPasswordTextBox
            //
            this.ConfirmPasswordTextBox.Location = new System.Drawing.Point(453, 68);
            this.ConfirmPasswordTextBox.Name = "ConfirmPasswordTextBox";
            this.ConfirmPasswordTextBox.PasswordChar = '*';
            this.ConfirmPasswordTextBox.Size = new System.Drawing.Size(101, 20);
            this.ConfirmPasswordTextBox.TabIndex = 4;

            //
            // SFTPKeyFileNotesLinkLabel
            //
            this.SFTPKeyFileNotesLinkLabel.AutoSize = true;
            this.SFTPKeyFileNotesLinkLabel.Location = new System.Drawing.Point(258, 169);
            this.SFTPKeyFileNotesLinkLabel.Name = "SFTPKeyFileNotesLinkLabel";
            this.SFTPKeyFileNotesLinkLabel.Size = new System.Drawing.Size(126, 13);
            this.SFTPKeyFileNotesLinkLabel.TabIndex = 7;
            this.SFTPKeyFileNotesLinkLabel.TabStop = true;
            this.SFTPKeyFileNotesLinkLabel.Text = "Import key file information";
            this.SFTPKeyFileNotesLinkLabel.LinkClicked +=
                new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SFTPKeyFileNotesLinkLabel_LinkClicked);

            //
            // KeepAliveCheckBox
            //
            this.KeepAliveCheckBox.AutoSize = true;
            this.KeepAliveCheckBox.Checked = true;
            this.KeepAliveCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.KeepAliveCheckBox.ForeColor = System.Drawing.Color.Black;
            this.KeepAliveCheckBox.Location = new System.Drawing.Point(269, 102);
            this.KeepAliveCheckBox.Name = "KeepAliveCheckBox";
            this.KeepAliveCheckBox.Size = new System.Drawing.Size(134, 17);
            this.KeepAliveCheckBox.TabIndex = 6;
            this.KeepAliveCheckBox.Text = "Keep Connection Alive";
            this.KeepAliveCheckBox.UseVisualStyleBackColor = true;

            //
            // PassiveModeCheckBox
            //
            this.PassiveModeCheckBox.AutoSize = true;
            this.PassiveModeCheckBox.Checked = true;
            this.PassiveModeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.PassiveModeCheckBox.ForeColor = System.Drawing.Color.Black;
            this.PassiveModeCheckBox.Location = new System.Drawing.Point(128, 102);
            this.PassiveModeCheckBox.Name = "PassiveModeCheckBox";
            this.PassiveModeCheckBox.Size = new System.Drawing.Size(115, 17);
            this.PassiveModeCheckBox.TabIndex = 5;
            this.PassiveModeCheckBox.Text = "Use Passive Mode";
            this.PassiveModeCheckBox.UseVisualStyleBackColor = true;

            //
            // SFTPPrivateKeyBrowseButton
            //
            this.SFTPPrivateKeyBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SFTPPrivateKeyBrowseButton.Location = new System.Drawing.Point(423, 138);
            this.SFTPPrivateKeyBrowseButton.Name = "SFTPPrivateKeyBrowseButton";
            this.SFTPPrivateKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.SFTPPrivateKeyBrowseButton.TabIndex = 6;
            this.SFTPPrivateKeyBrowseButton.Text = "Browse";
            this.SFTPPrivateKeyBrowseButton.UseVisualStyleBackColor = false;
            this.SFTPPrivateKeyBrowseButton.Visible = false;
            this.SFTPPrivateKeyBrowseButton.Click += new System.EventHandler(this.SFTPPrivateKeyBrowseButton_Click);

            //
            // SFTPPrivateKeyTextBox
            //
            this.SFTPPrivateKeyTextBox.Location = new System.Drawing.Point(128, 143);
            this.SFTPPrivateKeyTextBox.Name = "SFTPPrivateKeyTextBox";
            this.SFTPPrivateKeyTextBox.Size = new System.Drawing.Size(256, 20);
            this.SFTPPrivateKeyTextBox.TabIndex = 7;
            this.SFTPPrivateKeyTextBox.Visible = false;

            //
            // SFTPPrivateKeyLabel
            //
            this.SFTPPrivateKeyLabel.AutoSize = true;
            this.SFTPPrivateKeyLabel.ForeColor = System.Drawing.Color.Black;
            this.SFTPPrivateKeyLabel.Location = new System.Drawing.Point(3, 143);
            this.SFTPPrivateKeyLabel.Name = "SFTPPrivateKeyLabel";
            this.SFTPPrivateKeyLabel.Size = new System.Drawing.Size(216, 39);
            this.SFTPPrivateKeyLabel.TabIndex = 48;
            this.SFTPPrivateKeyLabel.Text =
                "SFTP Private Key File:\r\n(File must be in \r\nOpenSSH format, use above password field)";
            this.SFTPPrivateKeyLabel.Visible = false;

            //
            // S3Panel
            //
            this.S3Panel.Controls.Add(this.PreserveFileDateCheckBox);
            this.S3Panel.Controls.Add(this.S3ServerSideFileEncryptionCheckBox);
            this.S3Panel.Controls.Add(this.S3NewFileStorageClassComboBox);
            this.S3Panel.Controls.Add(this.S3StorageClassLabel);
            this.S3Panel.Controls.Add(this.S3BucketNameLabel);
            this.S3Panel.Controls.Add(this.S3BucketNameTextBox);
            this.S3Panel.Controls.Add(this.S3_SSL_CheckBox);
            this.S3Panel.Controls.Add(this.S3SecretAccessKeyLabel);
            this.S3Panel.Controls.Add(this.S3SecretAccessKeyTextBox);
            this.S3Panel.Controls.Add(this.S3AccessKeyIDLabel);
            this.S3Panel.Controls.Add(this.S3AccessKeyIDTextBox);
            this.S3Panel.Controls.Add(this.S3TypeComboBox);
            this.S3Panel.Controls.Add(this.S3TypeLabel);
            this.S3Panel.Location = new System.Drawing.Point(3, 204);
            this.S3Panel.Name = "S3Panel";
            this.S3Panel.Size = new System.Drawing.Size(608, 184);
            this.S3Panel.TabIndex = 52;

            //
            // PreserveFileDateCheckBox
            //
            this.PreserveFileDateCheckBox.AutoSize = true;
            this.PreserveFileDateCheckBox.Location = new System.Drawing.Point(128, 160);
            this.PreserveFileDateCheckBox.Name = "PreserveFileDateCheckBox";
            this.PreserveFileDateCheckBox.Size = new System.Drawing.Size(310, 17);
            this.PreserveFileDateCheckBox.TabIndex = 44;
            this.PreserveFileDateCheckBox.Text = "Preserve File Date (slower + involves temporary object copy)";
            this.PreserveFileDateCheckBox.UseVisualStyleBackColor = true;

            //
            // S3ServerSideFileEncryptionCheckBox
            //
            this.S3ServerSideFileEncryptionCheckBox.AutoSize = true;
            this.S3ServerSideFileEncryptionCheckBox.Location = new System.Drawing.Point(311, 84);
            this.S3ServerSideFileEncryptionCheckBox.Name = "S3ServerSideFileEncryptionCheckBox";
            this.S3ServerSideFileEncryptionCheckBox.Size = new System.Drawing.Size(153, 17);
            this.S3ServerSideFileEncryptionCheckBox.TabIndex = 4;
            this.S3ServerSideFileEncryptionCheckBox.Text = "Server-Side File Encryption";
            this.S3ServerSideFileEncryptionCheckBox.UseVisualStyleBackColor = true;

            //
            // S3NewFileStorageClassComboBox
            //
            this.S3NewFileStorageClassComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.S3NewFileStorageClassComboBox.FormattingEnabled = true;
            this.S3NewFileStorageClassComboBox.Items.AddRange(new object[]
            {
                "Standard",
                "StandardInfrequentAccess",
                "DeepArchive",
                "Glacier",
                "IntelligentTiering",
                "Outposts",
                "OneZoneInfrequentAccess",
                "ReducedRedundancy"
            });
            this.S3NewFileStorageClassComboBox.Location = new System.Drawing.Point(128, 133);
            this.S3NewFileStorageClassComboBox.Name = "S3NewFileStorageClassComboBox";
            this.S3NewFileStorageClassComboBox.Size = new System.Drawing.Size(324, 21);
            this.S3NewFileStorageClassComboBox.TabIndex = 6;

            //
            // label20
            //
            this.S3StorageClassLabel.AutoSize = true;
            this.S3StorageClassLabel.ForeColor = System.Drawing.Color.Black;
            this.S3StorageClassLabel.Location = new System.Drawing.Point(3, 136);
            this.S3StorageClassLabel.Name = "label20";
            this.S3StorageClassLabel.Size = new System.Drawing.Size(75, 13);
            this.S3StorageClassLabel.TabIndex = 41;
            this.S3StorageClassLabel.Text = "Storage Class:";

            //
            // label19
            //
            this.S3BucketNameLabel.AutoSize = true;
            this.S3BucketNameLabel.ForeColor = System.Drawing.Color.Black;
            this.S3BucketNameLabel.Location = new System.Drawing.Point(3, 107);
            this.S3BucketNameLabel.Name = "label19";
            this.S3BucketNameLabel.Size = new System.Drawing.Size(75, 13);
            this.S3BucketNameLabel.TabIndex = 40;
            this.S3BucketNameLabel.Text = "Bucket Name:";

            //
            // S3BucketNameTextBox
            //
            this.S3BucketNameTextBox.Location = new System.Drawing.Point(128, 107);
            this.S3BucketNameTextBox.Name = "S3BucketNameTextBox";
            this.S3BucketNameTextBox.Size = new System.Drawing.Size(256, 20);
            this.S3BucketNameTextBox.TabIndex = 5;

            //
            // S3_SSL_CheckBox
            //
            this.S3_SSL_CheckBox.AutoSize = true;
            this.S3_SSL_CheckBox.Location = new System.Drawing.Point(128, 84);
            this.S3_SSL_CheckBox.Name = "S3_SSL_CheckBox";
            this.S3_SSL_CheckBox.Size = new System.Drawing.Size(168, 17);
            this.S3_SSL_CheckBox.TabIndex = 3;
            this.S3_SSL_CheckBox.Text = "Use SSL (Secure Connection)";
            this.S3_SSL_CheckBox.UseVisualStyleBackColor = true;

            //
            // label18
            //
            this.S3SecretAccessKeyLabel.AutoSize = true;
            this.S3SecretAccessKeyLabel.ForeColor = System.Drawing.Color.Black;
            this.S3SecretAccessKeyLabel.Location = new System.Drawing.Point(3, 57);
            this.S3SecretAccessKeyLabel.Name = "label18";
            this.S3SecretAccessKeyLabel.Size = new System.Drawing.Size(100, 13);
            this.S3SecretAccessKeyLabel.TabIndex = 37;
            this.S3SecretAccessKeyLabel.Text = "Secret Access Key:";

            //
            // S3SecretAccessKeyTextBox
            //
            this.S3SecretAccessKeyTextBox.Location = new System.Drawing.Point(128, 57);
            this.S3SecretAccessKeyTextBox.Name = "S3SecretAccessKeyTextBox";
            this.S3SecretAccessKeyTextBox.PasswordChar = '*';
            this.S3SecretAccessKeyTextBox.Size = new System.Drawing.Size(256, 20);
            this.S3SecretAccessKeyTextBox.TabIndex = 2;

            //
            // label17
            //
            this.S3AccessKeyIDLabel.AutoSize = true;
            this.S3AccessKeyIDLabel.ForeColor = System.Drawing.Color.Black;
            this.S3AccessKeyIDLabel.Location = new System.Drawing.Point(3, 31);
            this.S3AccessKeyIDLabel.Name = "label17";
            this.S3AccessKeyIDLabel.Size = new System.Drawing.Size(80, 13);
            this.S3AccessKeyIDLabel.TabIndex = 35;
            this.S3AccessKeyIDLabel.Text = "Access Key ID:";

            //
            // S3AccessKeyIDTextBox
            //
            this.S3AccessKeyIDTextBox.Location = new System.Drawing.Point(128, 31);
            this.S3AccessKeyIDTextBox.Name = "S3AccessKeyIDTextBox";
            this.S3AccessKeyIDTextBox.Size = new System.Drawing.Size(256, 20);
            this.S3AccessKeyIDTextBox.TabIndex = 1;

            //
            // S3TypeComboBox
            //
            this.S3TypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.S3TypeComboBox.FormattingEnabled = true;
            this.S3TypeComboBox.Items.AddRange(new object[]
            {
                "Custom (S3 Compatible)"
            });
            this.S3TypeComboBox.Location = new System.Drawing.Point(128, 3);
            this.S3TypeComboBox.Name = "S3TypeComboBox";
            this.S3TypeComboBox.Size = new System.Drawing.Size(324, 21);
            this.S3TypeComboBox.TabIndex = 0;
            this.S3TypeComboBox.SelectedIndexChanged += new System.EventHandler(this.S3TypeComboBox_SelectedIndexChanged);

            //
            // label16
            //
            this.S3TypeLabel.AutoSize = true;
            this.S3TypeLabel.ForeColor = System.Drawing.Color.Black;
            this.S3TypeLabel.Location = new System.Drawing.Point(3, 6);
            this.S3TypeLabel.Name = "label16";
            this.S3TypeLabel.Size = new System.Drawing.Size(90, 13);
            this.S3TypeLabel.TabIndex = 32;
            this.S3TypeLabel.Text = "S3 Storage Type:";

            //
            // S3CompatiblePanel
            //
            this.S3CompatiblePanel.Controls.Add(this.S3UseV4SignatureCheckBox);
            this.S3CompatiblePanel.Controls.Add(this.S3ServiceURLExampleLabel);
            this.S3CompatiblePanel.Controls.Add(this.S3ServiceURLLabel);
            this.S3CompatiblePanel.Controls.Add(this.S3ServiceURLTextbox);
            this.S3CompatiblePanel.Controls.Add(this.S3ForcePathStyleCheckBox);
            this.S3CompatiblePanel.Controls.Add(this.S3CompatibleRegionLabel);
            this.S3CompatiblePanel.Controls.Add(this.S3CompatibleRegionTextbox);
            this.S3CompatiblePanel.Location = new System.Drawing.Point(3, 394);
            this.S3CompatiblePanel.Name = "S3CompatiblePanel";
            this.S3CompatiblePanel.Size = new System.Drawing.Size(605, 72);
            this.S3CompatiblePanel.TabIndex = 53;

            //
            // S3UseV4SignatureCheckBox
            //
            this.S3UseV4SignatureCheckBox.AutoSize = true;
            this.S3UseV4SignatureCheckBox.Checked = true;
            this.S3UseV4SignatureCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.S3UseV4SignatureCheckBox.Location = new System.Drawing.Point(275, 55);
            this.S3UseV4SignatureCheckBox.Name = "S3UseV4SignatureCheckBox";
            this.S3UseV4SignatureCheckBox.Size = new System.Drawing.Size(109, 17);
            this.S3UseV4SignatureCheckBox.TabIndex = 3;
            this.S3UseV4SignatureCheckBox.Text = "Use V4 Signature";
            this.S3UseV4SignatureCheckBox.UseVisualStyleBackColor = true;

            //
            // label23
            //
            this.S3ServiceURLExampleLabel.AutoSize = true;
            this.S3ServiceURLExampleLabel.Location = new System.Drawing.Point(391, 6);
            this.S3ServiceURLExampleLabel.Name = "label23";
            this.S3ServiceURLExampleLabel.Size = new System.Drawing.Size(122, 13);
            this.S3ServiceURLExampleLabel.TabIndex = 42;
            this.S3ServiceURLExampleLabel.Text = "Example: myserver:9000";

            //
            // label22
            //
            this.S3ServiceURLLabel.AutoSize = true;
            this.S3ServiceURLLabel.ForeColor = System.Drawing.Color.Black;
            this.S3ServiceURLLabel.Location = new System.Drawing.Point(3, 6);
            this.S3ServiceURLLabel.Name = "label22";
            this.S3ServiceURLLabel.Size = new System.Drawing.Size(71, 13);
            this.S3ServiceURLLabel.TabIndex = 41;
            this.S3ServiceURLLabel.Text = "Service URL:\r\n";

            //
            // S3ServiceURLTextbox
            //
            this.S3ServiceURLTextbox.Location = new System.Drawing.Point(128, 3);
            this.S3ServiceURLTextbox.Name = "S3ServiceURLTextbox";
            this.S3ServiceURLTextbox.Size = new System.Drawing.Size(256, 20);
            this.S3ServiceURLTextbox.TabIndex = 0;

            //
            // S3ForcePathStyleCheckBox
            //
            this.S3ForcePathStyleCheckBox.AutoSize = true;
            this.S3ForcePathStyleCheckBox.Checked = true;
            this.S3ForcePathStyleCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.S3ForcePathStyleCheckBox.Location = new System.Drawing.Point(128, 55);
            this.S3ForcePathStyleCheckBox.Name = "S3ForcePathStyleCheckBox";
            this.S3ForcePathStyleCheckBox.Size = new System.Drawing.Size(134, 17);
            this.S3ForcePathStyleCheckBox.TabIndex = 2;
            this.S3ForcePathStyleCheckBox.Text = "Use Path Style Access";
            this.S3ForcePathStyleCheckBox.UseVisualStyleBackColor = true;

            //
            // label21
            //
            this.S3CompatibleRegionLabel.AutoSize = true;
            this.S3CompatibleRegionLabel.ForeColor = System.Drawing.Color.Black;
            this.S3CompatibleRegionLabel.Location = new System.Drawing.Point(3, 32);
            this.S3CompatibleRegionLabel.Name = "label21";
            this.S3CompatibleRegionLabel.Size = new System.Drawing.Size(44, 13);
            this.S3CompatibleRegionLabel.TabIndex = 33;
            this.S3CompatibleRegionLabel.Text = "Region:";

            //
            // S3CompatibleRegionTextbox
            //
            this.S3CompatibleRegionTextbox.Location = new System.Drawing.Point(128, 29);
            this.S3CompatibleRegionTextbox.Name = "S3CompatibleRegionTextbox";
            this.S3CompatibleRegionTextbox.Size = new System.Drawing.Size(256, 20);
            this.S3CompatibleRegionTextbox.TabIndex = 1;

            //
            // OpenFileExplorerCheckbox
            //
            this.OpenFileExplorerCheckbox.AutoSize = true;
            this.OpenFileExplorerCheckbox.Checked = true;
            this.OpenFileExplorerCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OpenFileExplorerCheckbox.ForeColor = System.Drawing.Color.Black;
            this.OpenFileExplorerCheckbox.Location = new System.Drawing.Point(30, 114);
            this.OpenFileExplorerCheckbox.Name = "OpenFileExplorerCheckbox";
            this.OpenFileExplorerCheckbox.Size = new System.Drawing.Size(236, 17);
            this.OpenFileExplorerCheckbox.TabIndex = 3;
            this.OpenFileExplorerCheckbox.Text = "Open File Explorer when connection is made";
            this.OpenFileExplorerCheckbox.UseVisualStyleBackColor = true;

            //
            // DriveLetterComboBox
            //
            this.DriveLetterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DriveLetterComboBox.FormattingEnabled = true;
            this.DriveLetterComboBox.Location = new System.Drawing.Point(155, 78);
            this.DriveLetterComboBox.Name = "DriveLetterComboBox";
            this.DriveLetterComboBox.Size = new System.Drawing.Size(57, 21);
            this.DriveLetterComboBox.TabIndex = 2;

            //
            // label9
            //
            this.DriveLetterLabel.AutoSize = true;
            this.DriveLetterLabel.ForeColor = System.Drawing.Color.Black;
            this.DriveLetterLabel.Location = new System.Drawing.Point(27, 81);
            this.DriveLetterLabel.Name = "label9";
            this.DriveLetterLabel.Size = new System.Drawing.Size(101, 13);
            this.DriveLetterLabel.TabIndex = 47;
            this.DriveLetterLabel.Text = "Map to Drive Letter:";

            //
            // ConnectAtStartupCheckbox
            //
            this.ConnectAtStartupCheckbox.AutoSize = true;
            this.ConnectAtStartupCheckbox.ForeColor = System.Drawing.Color.Black;
            this.ConnectAtStartupCheckbox.Location = new System.Drawing.Point(30, 137);
            this.ConnectAtStartupCheckbox.Name = "ConnectAtStartupCheckbox";
            this.ConnectAtStartupCheckbox.Size = new System.Drawing.Size(493, 17);
            this.ConnectAtStartupCheckbox.TabIndex = 4;
            this.ConnectAtStartupCheckbox.Text =
                "Auto-Connect to this site when DriveMaker is started or \'Auto Connect\' is clicked in the main screen";
            this.ConnectAtStartupCheckbox.UseVisualStyleBackColor = true;

            //
            // tabPage2
            //
            this.AdvancedTabPage.Controls.Add(this.AdvancedInfoLabel);
            this.AdvancedTabPage.Controls.Add(this.BrowseLogFileButton);
            this.AdvancedTabPage.Controls.Add(this.LogFilePathTextBox);
            this.AdvancedTabPage.Controls.Add(this.UseLogFileCheckBox);
            this.AdvancedTabPage.Controls.Add(this.MountAsReadOnlyCheckBox);
            this.AdvancedTabPage.Controls.Add(this.TransmissionTimeoutLabel);
            this.AdvancedTabPage.Controls.Add(this.TransmissionTimeoutTextBox);
            this.AdvancedTabPage.Controls.Add(this.ConnectionTimeoutLabel);
            this.AdvancedTabPage.Controls.Add(this.ConnectionTimeoutTextBox);
            this.AdvancedTabPage.Controls.Add(this.ServerCharSetLabel);
            this.AdvancedTabPage.Controls.Add(this.ServerCharSetTextBox);
            this.AdvancedTabPage.Controls.Add(this.InternalPortLabel);
            this.AdvancedTabPage.Controls.Add(this.ServerTimeZoneShiftLabel);
            this.AdvancedTabPage.Controls.Add(this.InternalPortInfoLabel);
            this.AdvancedTabPage.Controls.Add(this.ServerTimeZoneShiftTextBox);
            this.AdvancedTabPage.Controls.Add(this.InternalPortTextBox);
            this.AdvancedTabPage.Controls.Add(this.MaxRequestsLabel);
            this.AdvancedTabPage.Controls.Add(this.MaxRequestsTextBox);
            this.AdvancedTabPage.Controls.Add(this.DataPasswordLabel);
            this.AdvancedTabPage.Controls.Add(this.DataPasswordTextBox);
            this.AdvancedTabPage.Controls.Add(this.EncryptFilesOnServerCheckBox);
            this.AdvancedTabPage.Controls.Add(this.NameTranscriptionCheckBox);
            this.AdvancedTabPage.Location = new System.Drawing.Point(4, 22);
            this.AdvancedTabPage.Name = "tabPage2";
            this.AdvancedTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.AdvancedTabPage.Size = new System.Drawing.Size(654, 461);
            this.AdvancedTabPage.TabIndex = 1;
            this.AdvancedTabPage.Text = "Advanced";
            this.AdvancedTabPage.UseVisualStyleBackColor = true;

            //
            // label25
            //
            this.AdvancedInfoLabel.AutoSize = true;
            this.AdvancedInfoLabel.Location = new System.Drawing.Point(20, 117);
            this.AdvancedInfoLabel.Name = "label25";
            this.AdvancedInfoLabel.Size = new System.Drawing.Size(525, 39);
            this.AdvancedInfoLabel.TabIndex = 49;
            this.AdvancedInfoLabel.Text = resources.GetString("label25.Text");

            //
            // BrowseLogFileButton
            //
            this.BrowseLogFileButton.Location = new System.Drawing.Point(446, 348);
            this.BrowseLogFileButton.Name = "BrowseLogFileButton";
            this.BrowseLogFileButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseLogFileButton.TabIndex = 48;
            this.BrowseLogFileButton.Text = "Browse";
            this.BrowseLogFileButton.UseVisualStyleBackColor = true;
            this.BrowseLogFileButton.Click += new System.EventHandler(this.BrowseLogFileButton_Click);

            //
            // LogFilePathTextBox
            //
            this.LogFilePathTextBox.Location = new System.Drawing.Point(133, 348);
            this.LogFilePathTextBox.Name = "LogFilePathTextBox";
            this.LogFilePathTextBox.Size = new System.Drawing.Size(294, 20);
            this.LogFilePathTextBox.TabIndex = 47;

            //
            // UseLogFileCheckBox
            //
            this.UseLogFileCheckBox.AutoSize = true;
            this.UseLogFileCheckBox.Location = new System.Drawing.Point(20, 348);
            this.UseLogFileCheckBox.Name = "UseLogFileCheckBox";
            this.UseLogFileCheckBox.Size = new System.Drawing.Size(106, 17);
            this.UseLogFileCheckBox.TabIndex = 46;
            this.UseLogFileCheckBox.Text = "Write Log to File:";
            this.UseLogFileCheckBox.UseVisualStyleBackColor = true;
            this.UseLogFileCheckBox.CheckedChanged += new System.EventHandler(this.UseLogFileCheckBox_CheckedChanged);

            //
            // MountAsReadOnlyCheckBox
            //
            this.MountAsReadOnlyCheckBox.AutoSize = true;
            this.MountAsReadOnlyCheckBox.ForeColor = System.Drawing.Color.Black;
            this.MountAsReadOnlyCheckBox.Location = new System.Drawing.Point(20, 70);
            this.MountAsReadOnlyCheckBox.Name = "MountAsReadOnlyCheckBox";
            this.MountAsReadOnlyCheckBox.Size = new System.Drawing.Size(271, 17);
            this.MountAsReadOnlyCheckBox.TabIndex = 2;
            this.MountAsReadOnlyCheckBox.Text = "Mount as Read-Only (Do not allow file modifications)";
            this.MountAsReadOnlyCheckBox.UseVisualStyleBackColor = true;

            //
            // label5
            //
            this.TransmissionTimeoutLabel.AutoSize = true;
            this.TransmissionTimeoutLabel.ForeColor = System.Drawing.Color.Black;
            this.TransmissionTimeoutLabel.Location = new System.Drawing.Point(17, 289);
            this.TransmissionTimeoutLabel.Name = "label5";
            this.TransmissionTimeoutLabel.Size = new System.Drawing.Size(131, 13);
            this.TransmissionTimeoutLabel.TabIndex = 15;
            this.TransmissionTimeoutLabel.Text = "Transmission timeout[sec]:";

            //
            // TransmissionTimeoutTextBox
            //
            this.TransmissionTimeoutTextBox.Location = new System.Drawing.Point(229, 286);
            this.TransmissionTimeoutTextBox.Name = "TransmissionTimeoutTextBox";
            this.TransmissionTimeoutTextBox.Size = new System.Drawing.Size(79, 20);
            this.TransmissionTimeoutTextBox.TabIndex = 16;
            this.TransmissionTimeoutTextBox.Text = "300";

            //
            // label4
            //
            this.ConnectionTimeoutLabel.AutoSize = true;
            this.ConnectionTimeoutLabel.ForeColor = System.Drawing.Color.Black;
            this.ConnectionTimeoutLabel.Location = new System.Drawing.Point(17, 263);
            this.ConnectionTimeoutLabel.Name = "label4";
            this.ConnectionTimeoutLabel.Size = new System.Drawing.Size(124, 13);
            this.ConnectionTimeoutLabel.TabIndex = 13;
            this.ConnectionTimeoutLabel.Text = "Connection timeout[sec]:";

            //
            // ConnectionTimeoutTextBox
            //
            this.ConnectionTimeoutTextBox.Location = new System.Drawing.Point(229, 260);
            this.ConnectionTimeoutTextBox.Name = "ConnectionTimeoutTextBox";
            this.ConnectionTimeoutTextBox.Size = new System.Drawing.Size(79, 20);
            this.ConnectionTimeoutTextBox.TabIndex = 14;
            this.ConnectionTimeoutTextBox.Text = "90";

            //
            // label14
            //
            this.ServerCharSetLabel.AutoSize = true;
            this.ServerCharSetLabel.ForeColor = System.Drawing.Color.Black;
            this.ServerCharSetLabel.Location = new System.Drawing.Point(17, 237);
            this.ServerCharSetLabel.Name = "label14";
            this.ServerCharSetLabel.Size = new System.Drawing.Size(128, 13);
            this.ServerCharSetLabel.TabIndex = 11;
            this.ServerCharSetLabel.Text = "Server Charset Encoding:";
            this.ServerCharSetLabel.Click += new System.EventHandler(this.ServerCharSetLabel_Click);

            //
            // ServerCharSetTextBox
            //
            this.ServerCharSetTextBox.Location = new System.Drawing.Point(229, 234);
            this.ServerCharSetTextBox.Name = "ServerCharSetTextBox";
            this.ServerCharSetTextBox.Size = new System.Drawing.Size(79, 20);
            this.ServerCharSetTextBox.TabIndex = 12;
            this.ServerCharSetTextBox.Text = "UTF-8";
            this.ServerCharSetTextBox.TextChanged += new System.EventHandler(this.ServerCharSetTextBox_TextChanged);

            //
            // label7
            //
            this.ServerTimeZoneShiftLabel.AutoSize = true;
            this.ServerTimeZoneShiftLabel.ForeColor = System.Drawing.Color.Black;
            this.ServerTimeZoneShiftLabel.Location = new System.Drawing.Point(17, 179);
            this.ServerTimeZoneShiftLabel.Name = "label7";
            this.ServerTimeZoneShiftLabel.Size = new System.Drawing.Size(205, 13);
            this.ServerTimeZoneShiftLabel.TabIndex = 7;
            this.ServerTimeZoneShiftLabel.Text = "Adjust Server Time Zone Offset [+/- mins]:";

            //
            // ServerTimeZoneShiftTextBox
            //
            this.ServerTimeZoneShiftTextBox.Location = new System.Drawing.Point(229, 176);
            this.ServerTimeZoneShiftTextBox.Name = "ServerTimeZoneShiftTextBox";
            this.ServerTimeZoneShiftTextBox.Size = new System.Drawing.Size(40, 20);
            this.ServerTimeZoneShiftTextBox.TabIndex = 8;
            this.ServerTimeZoneShiftTextBox.Text = "0";

            //
            // label11
            //
            this.MaxRequestsLabel.AutoSize = true;
            this.MaxRequestsLabel.ForeColor = System.Drawing.Color.Black;
            this.MaxRequestsLabel.Location = new System.Drawing.Point(17, 211);
            this.MaxRequestsLabel.Name = "label11";
            this.MaxRequestsLabel.Size = new System.Drawing.Size(100, 13);
            this.MaxRequestsLabel.TabIndex = 9;
            this.MaxRequestsLabel.Text = "Max Requests/sec:";

            //
            // MaxRequestsTextBox
            //
            this.MaxRequestsTextBox.Location = new System.Drawing.Point(229, 208);
            this.MaxRequestsTextBox.Name = "MaxRequestsTextBox";
            this.MaxRequestsTextBox.Size = new System.Drawing.Size(79, 20);
            this.MaxRequestsTextBox.TabIndex = 10;
            this.MaxRequestsTextBox.Text = "25";

            //
            // label8
            //
            this.DataPasswordLabel.AutoSize = true;
            this.DataPasswordLabel.ForeColor = System.Drawing.Color.Black;
            this.DataPasswordLabel.Location = new System.Drawing.Point(345, 94);
            this.DataPasswordLabel.Name = "label8";
            this.DataPasswordLabel.Size = new System.Drawing.Size(82, 13);
            this.DataPasswordLabel.TabIndex = 25;
            this.DataPasswordLabel.Text = "Data Password:";

            //
            // DataPasswordTextBox
            //
            this.DataPasswordTextBox.Enabled = false;
            this.DataPasswordTextBox.Location = new System.Drawing.Point(429, 91);
            this.DataPasswordTextBox.Name = "DataPasswordTextBox";
            this.DataPasswordTextBox.PasswordChar = '*';
            this.DataPasswordTextBox.Size = new System.Drawing.Size(101, 20);
            this.DataPasswordTextBox.TabIndex = 4;

            //
            // EncryptFilesOnServerCheckBox
            //
            this.EncryptFilesOnServerCheckBox.AutoSize = true;
            this.EncryptFilesOnServerCheckBox.Location = new System.Drawing.Point(20, 93);
            this.EncryptFilesOnServerCheckBox.Name = "EncryptFilesOnServerCheckBox";
            this.EncryptFilesOnServerCheckBox.Size = new System.Drawing.Size(299, 17);
            this.EncryptFilesOnServerCheckBox.TabIndex = 3;
            this.EncryptFilesOnServerCheckBox.Text = "Client-side file encryption (AES256, encrypt before upload)";
            this.EncryptFilesOnServerCheckBox.UseVisualStyleBackColor = true;
            this.EncryptFilesOnServerCheckBox.CheckedChanged += new System.EventHandler(this.EncryptFilesOnServerCheckBox_CheckedChanged);

            //
            // NameTrascriptionCheckBox
            //
            this.NameTranscriptionCheckBox.AutoSize = true;
            this.NameTranscriptionCheckBox.ForeColor = System.Drawing.Color.Black;
            this.NameTranscriptionCheckBox.Location = new System.Drawing.Point(20, 391);
            this.NameTranscriptionCheckBox.Name = "NameTrascriptionCheckBox";
            this.NameTranscriptionCheckBox.Size = new System.Drawing.Size(154, 17);
            this.NameTranscriptionCheckBox.TabIndex = 6;
            this.NameTranscriptionCheckBox.Text = "Enable Name Transcription";
            this.NameTranscriptionCheckBox.UseVisualStyleBackColor = true;

            //
            // CacheTabPage
            //
            this.CacheTabPage.Controls.Add(this.CacheStrategyGroupBox);
            this.CacheTabPage.Location = new System.Drawing.Point(4, 22);
            this.CacheTabPage.Name = "CacheTabPage";
            this.CacheTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.CacheTabPage.Size = new System.Drawing.Size(654, 461);
            this.CacheTabPage.TabIndex = 4;
            this.CacheTabPage.Text = "Cache";
            this.CacheTabPage.UseVisualStyleBackColor = true;

            //
            // groupBox1
            //
            this.CacheStrategyGroupBox.Controls.Add(this.CacheLifetimeLabel);
            this.CacheStrategyGroupBox.Controls.Add(this.CustomCacheLifeInSecsTextBox);
            this.CacheStrategyGroupBox.Controls.Add(this.CustomCachingRadioButton);
            this.CacheStrategyGroupBox.Controls.Add(this.MultipleUsersCachingRadioButton);
            this.CacheStrategyGroupBox.Controls.Add(this.SingleUserRadioButton);
            this.CacheStrategyGroupBox.Controls.Add(this.NoCachingRadioButton);
            this.CacheStrategyGroupBox.Location = new System.Drawing.Point(21, 26);
            this.CacheStrategyGroupBox.Name = "groupBox1";
            this.CacheStrategyGroupBox.Size = new System.Drawing.Size(515, 252);
            this.CacheStrategyGroupBox.TabIndex = 7;
            this.CacheStrategyGroupBox.TabStop = false;
            this.CacheStrategyGroupBox.Text = "Cache Strategy";

            //
            // label24
            //
            this.CacheLifetimeLabel.AutoSize = true;
            this.CacheLifetimeLabel.Location = new System.Drawing.Point(21, 151);
            this.CacheLifetimeLabel.Name = "label24";
            this.CacheLifetimeLabel.Size = new System.Drawing.Size(102, 13);
            this.CacheLifetimeLabel.TabIndex = 5;
            this.CacheLifetimeLabel.Text = "Cache lifetime [sec]:";

            //
            // CustomCacheLifeInSecsTextBox
            //
            this.CustomCacheLifeInSecsTextBox.Location = new System.Drawing.Point(129, 151);
            this.CustomCacheLifeInSecsTextBox.Name = "CustomCacheLifeInSecsTextBox";
            this.CustomCacheLifeInSecsTextBox.Size = new System.Drawing.Size(100, 20);
            this.CustomCacheLifeInSecsTextBox.TabIndex = 4;

            //
            // CustomCachingRadioButton
            //
            this.CustomCachingRadioButton.AutoSize = true;
            this.CustomCachingRadioButton.Location = new System.Drawing.Point(21, 109);
            this.CustomCachingRadioButton.Name = "CustomCachingRadioButton";
            this.CustomCachingRadioButton.Size = new System.Drawing.Size(101, 17);
            this.CustomCachingRadioButton.TabIndex = 3;
            this.CustomCachingRadioButton.TabStop = true;
            this.CustomCachingRadioButton.Text = "Custom Settings";
            this.CustomCachingRadioButton.UseVisualStyleBackColor = true;
            this.CustomCachingRadioButton.CheckedChanged += new System.EventHandler(this.CustomCachingRadioButton_CheckedChanged);

            //
            // MultipleUsersCachingRadioButton
            //
            this.MultipleUsersCachingRadioButton.AutoSize = true;
            this.MultipleUsersCachingRadioButton.Location = new System.Drawing.Point(21, 77);
            this.MultipleUsersCachingRadioButton.Name = "MultipleUsersCachingRadioButton";
            this.MultipleUsersCachingRadioButton.Size = new System.Drawing.Size(312, 17);
            this.MultipleUsersCachingRadioButton.TabIndex = 2;
            this.MultipleUsersCachingRadioButton.TabStop = true;
            this.MultipleUsersCachingRadioButton.Text = "Multiple Users Actively Change Files (Uses short-lived cache)";
            this.MultipleUsersCachingRadioButton.UseVisualStyleBackColor = true;

            //
            // SingleUserRadioButton
            //
            this.SingleUserRadioButton.AutoSize = true;
            this.SingleUserRadioButton.Location = new System.Drawing.Point(21, 54);
            this.SingleUserRadioButton.Name = "SingleUserRadioButton";
            this.SingleUserRadioButton.Size = new System.Drawing.Size(403, 17);
            this.SingleUserRadioButton.TabIndex = 1;
            this.SingleUserRadioButton.TabStop = true;
            this.SingleUserRadioButton.Text =
                "Single User (Fastest. Will not see changes made by others until cache refreshes)";
            this.SingleUserRadioButton.UseVisualStyleBackColor = true;

            //
            // NoCachingRadioButton
            //
            this.NoCachingRadioButton.AutoSize = true;
            this.NoCachingRadioButton.Location = new System.Drawing.Point(21, 31);
            this.NoCachingRadioButton.Name = "NoCachingRadioButton";
            this.NoCachingRadioButton.Size = new System.Drawing.Size(378, 17);
            this.NoCachingRadioButton.TabIndex = 0;
            this.NoCachingRadioButton.TabStop = true;
            this.NoCachingRadioButton.Text =
                "No caching (slowest. Requires a server query for each folder or file access)";
            this.NoCachingRadioButton.UseVisualStyleBackColor = true;

            //
            // SyncTabPage
            //
            this.SyncTabPage.Controls.Add(this.SyncPropagateDeletionsCheckBox);
            this.SyncTabPage.Controls.Add(this.MinutesLabel);
            this.SyncTabPage.Controls.Add(this.RunSyncEveryN_MinutesTextBox);
            this.SyncTabPage.Controls.Add(this.RepeatSyncCheckBox);
            this.SyncTabPage.Controls.Add(this.RunSyncUponConnectionCheckBox);
            this.SyncTabPage.Controls.Add(this.RunSyncButton);
            this.SyncTabPage.Controls.Add(this.RemoveSyncFolderButton);
            this.SyncTabPage.Controls.Add(this.AddSyncFolderButton);
            this.SyncTabPage.Controls.Add(this.FolderSyncListListView);
            this.SyncTabPage.Controls.Add(this.SyncInfoLabel);
            this.SyncTabPage.Location = new System.Drawing.Point(4, 22);
            this.SyncTabPage.Name = "SyncTabPage";
            this.SyncTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.SyncTabPage.Size = new System.Drawing.Size(654, 461);
            this.SyncTabPage.TabIndex = 2;
            this.SyncTabPage.Text = "Auto-Sync Settings";
            this.SyncTabPage.UseVisualStyleBackColor = true;

            //
            // SyncPropagateDeletionsCheckBox
            //
            this.SyncPropagateDeletionsCheckBox.AutoSize = true;
            this.SyncPropagateDeletionsCheckBox.Location = new System.Drawing.Point(10, 426);
            this.SyncPropagateDeletionsCheckBox.Name = "SyncPropagateDeletionsCheckBox";
            this.SyncPropagateDeletionsCheckBox.Size = new System.Drawing.Size(339, 17);
            this.SyncPropagateDeletionsCheckBox.TabIndex = 7;
            this.SyncPropagateDeletionsCheckBox.Text = "Delete target file when source file is deleted (may lead to data loss)";
            this.SyncPropagateDeletionsCheckBox.UseVisualStyleBackColor = true;

            //
            // label15
            //
            this.MinutesLabel.AutoSize = true;
            this.MinutesLabel.Location = new System.Drawing.Point(186, 404);
            this.MinutesLabel.Name = "label15";
            this.MinutesLabel.Size = new System.Drawing.Size(43, 13);
            this.MinutesLabel.TabIndex = 8;
            this.MinutesLabel.Text = "minutes";

            //
            // RunSyncEveryN_MinutesTextBox
            //
            this.RunSyncEveryN_MinutesTextBox.Location = new System.Drawing.Point(134, 400);
            this.RunSyncEveryN_MinutesTextBox.Name = "RunSyncEveryN_MinutesTextBox";
            this.RunSyncEveryN_MinutesTextBox.Size = new System.Drawing.Size(45, 20);
            this.RunSyncEveryN_MinutesTextBox.TabIndex = 6;

            //
            // RepeatSyncCheckBox
            //
            this.RepeatSyncCheckBox.AutoSize = true;
            this.RepeatSyncCheckBox.Location = new System.Drawing.Point(10, 403);
            this.RepeatSyncCheckBox.Name = "RepeatSyncCheckBox";
            this.RepeatSyncCheckBox.Size = new System.Drawing.Size(118, 17);
            this.RepeatSyncCheckBox.TabIndex = 5;
            this.RepeatSyncCheckBox.Text = "Repeat sync every:";
            this.RepeatSyncCheckBox.UseVisualStyleBackColor = true;
            this.RepeatSyncCheckBox.CheckedChanged += new System.EventHandler(this.RepeatSyncCheckBox_CheckedChanged);

            //
            // RunSyncUponConnectionCheckBox
            //
            this.RunSyncUponConnectionCheckBox.AutoSize = true;
            this.RunSyncUponConnectionCheckBox.Location = new System.Drawing.Point(10, 380);
            this.RunSyncUponConnectionCheckBox.Name = "RunSyncUponConnectionCheckBox";
            this.RunSyncUponConnectionCheckBox.Size = new System.Drawing.Size(247, 17);
            this.RunSyncUponConnectionCheckBox.TabIndex = 4;
            this.RunSyncUponConnectionCheckBox.Text = "Run sync automatically when site is connected";
            this.RunSyncUponConnectionCheckBox.UseVisualStyleBackColor = true;

            //
            // RunSyncButton
            //
            this.RunSyncButton.BackColor = System.Drawing.Color.Blue;
            this.RunSyncButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RunSyncButton.ForeColor = System.Drawing.Color.White;
            this.RunSyncButton.Location = new System.Drawing.Point(10, 335);
            this.RunSyncButton.Name = "RunSyncButton";
            this.RunSyncButton.Size = new System.Drawing.Size(100, 23);
            this.RunSyncButton.TabIndex = 1;
            this.RunSyncButton.Text = "Run Sync Now";
            this.RunSyncButton.UseVisualStyleBackColor = false;
            this.RunSyncButton.Click += new System.EventHandler(this.RunSyncButton_Click);

            //
            // RemoveSyncFolderButton
            //
            this.RemoveSyncFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RemoveSyncFolderButton.Location = new System.Drawing.Point(537, 335);
            this.RemoveSyncFolderButton.Name = "RemoveSyncFolderButton";
            this.RemoveSyncFolderButton.Size = new System.Drawing.Size(94, 23);
            this.RemoveSyncFolderButton.TabIndex = 3;
            this.RemoveSyncFolderButton.Text = "Remove Folder";
            this.RemoveSyncFolderButton.UseVisualStyleBackColor = true;
            this.RemoveSyncFolderButton.Click += new System.EventHandler(this.RemoveSyncFolderButton_Click);

            //
            // AddSyncFolderButton
            //
            this.AddSyncFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.AddSyncFolderButton.Location = new System.Drawing.Point(443, 335);
            this.AddSyncFolderButton.Name = "AddSyncFolderButton";
            this.AddSyncFolderButton.Size = new System.Drawing.Size(75, 23);
            this.AddSyncFolderButton.TabIndex = 2;
            this.AddSyncFolderButton.Text = "Add Folder";
            this.AddSyncFolderButton.UseVisualStyleBackColor = true;
            this.AddSyncFolderButton.Click += new System.EventHandler(this.AddSyncFolderButton_Click);

            //
            // FolderSyncListListView
            //
            this.FolderSyncListListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
            {
                this.SourceFolderColumnHeader,
                this.TargetFolderColumnHeader
            });
            this.FolderSyncListListView.FullRowSelect = true;
            this.FolderSyncListListView.Location = new System.Drawing.Point(10, 58);
            this.FolderSyncListListView.Name = "FolderSyncListListView";
            this.FolderSyncListListView.Size = new System.Drawing.Size(621, 271);
            this.FolderSyncListListView.TabIndex = 0;
            this.FolderSyncListListView.UseCompatibleStateImageBehavior = false;
            this.FolderSyncListListView.View = System.Windows.Forms.View.Details;

            //
            // columnHeader1
            //
            this.SourceFolderColumnHeader.Text = "Source Folder";
            this.SourceFolderColumnHeader.Width = 300;

            //
            // columnHeader2
            //
            this.TargetFolderColumnHeader.Text = "Target Folder";
            this.TargetFolderColumnHeader.Width = 300;

            //
            // label12
            //
            this.SyncInfoLabel.AutoSize = true;
            this.SyncInfoLabel.Location = new System.Drawing.Point(7, 28);
            this.SyncInfoLabel.Name = "label12";
            this.SyncInfoLabel.Size = new System.Drawing.Size(396, 13);
            this.SyncInfoLabel.TabIndex = 0;
            this.SyncInfoLabel.Text =
                "Synchronize these source folders to target folders when the Sync button is clicked:";

            //
            // tabPage3
            //
            this.UtilitiesTabPage.Controls.Add(this.BrowseRunBeforeClosingConnectionButton);
            this.UtilitiesTabPage.Controls.Add(this.RunClosingConnectionProgramTextBox);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramBeforeClosingConnectionCheckBox);
            this.UtilitiesTabPage.Controls.Add(this.BrowseRunAfterConnectionButton);
            this.UtilitiesTabPage.Controls.Add(this.RunAfterProgramTextBox);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramAfterConnectionCheckBox);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramWhenConnectionAttemptFailedBrowseButton);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramWhenConnectionAttemptFailedTextBox);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramWhenConnectionAttemptFailedCheckBox);
            this.UtilitiesTabPage.Controls.Add(this.BrowseRunBeforeConnectionButton);
            this.UtilitiesTabPage.Controls.Add(this.RunBeforeProgramTextBox);
            this.UtilitiesTabPage.Controls.Add(this.RunProgramBeforeConnectionCheckBox);
            this.UtilitiesTabPage.Location = new System.Drawing.Point(4, 22);
            this.UtilitiesTabPage.Name = "tabPage3";
            this.UtilitiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.UtilitiesTabPage.Size = new System.Drawing.Size(654, 461);
            this.UtilitiesTabPage.TabIndex = 3;
            this.UtilitiesTabPage.Text = "Utilities";
            this.UtilitiesTabPage.UseVisualStyleBackColor = true;

            //
            // BrowseRunBeforeClosingConnectionButton
            //
            this.BrowseRunBeforeClosingConnectionButton.Location = new System.Drawing.Point(530, 208);
            this.BrowseRunBeforeClosingConnectionButton.Name = "BrowseRunBeforeClosingConnectionButton";
            this.BrowseRunBeforeClosingConnectionButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseRunBeforeClosingConnectionButton.TabIndex = 11;
            this.BrowseRunBeforeClosingConnectionButton.Text = "Browse";
            this.BrowseRunBeforeClosingConnectionButton.UseVisualStyleBackColor = true;
            this.BrowseRunBeforeClosingConnectionButton.Click += new System.EventHandler(this.BrowseRunBeforeClosingConnectionButton_Click);

            //
            // RunClosingConnectionProgramTextBox
            //
            this.RunClosingConnectionProgramTextBox.Location = new System.Drawing.Point(48, 208);
            this.RunClosingConnectionProgramTextBox.Name = "RunClosingConnectionProgramTextBox";
            this.RunClosingConnectionProgramTextBox.Size = new System.Drawing.Size(448, 20);
            this.RunClosingConnectionProgramTextBox.TabIndex = 10;

            //
            // RunProgramBeforeClosingConnectionCheckBox
            //
            this.RunProgramBeforeClosingConnectionCheckBox.AutoSize = true;
            this.RunProgramBeforeClosingConnectionCheckBox.Location = new System.Drawing.Point(24, 184);
            this.RunProgramBeforeClosingConnectionCheckBox.Name = "RunProgramBeforeClosingConnectionCheckBox";
            this.RunProgramBeforeClosingConnectionCheckBox.Size = new System.Drawing.Size(306, 17);
            this.RunProgramBeforeClosingConnectionCheckBox.TabIndex = 9;
            this.RunProgramBeforeClosingConnectionCheckBox.Text = "Run this program or batch file before a connection is closed";
            this.RunProgramBeforeClosingConnectionCheckBox.UseVisualStyleBackColor = true;
            this.RunProgramBeforeClosingConnectionCheckBox.CheckedChanged += new System.EventHandler(this.RunProgramBeforeClosingConnectionCheckBox_CheckedChanged);

            //
            // BrowseRunAfterConnectionButton
            //
            this.BrowseRunAfterConnectionButton.Location = new System.Drawing.Point(530, 158);
            this.BrowseRunAfterConnectionButton.Name = "BrowseRunAfterConnectionButton";
            this.BrowseRunAfterConnectionButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseRunAfterConnectionButton.TabIndex = 8;
            this.BrowseRunAfterConnectionButton.Text = "Browse";
            this.BrowseRunAfterConnectionButton.UseVisualStyleBackColor = true;
            this.BrowseRunAfterConnectionButton.Click += new System.EventHandler(this.BrowseRunAfterConnectionButton_Click);

            //
            // RunAfterProgramTextBox
            //
            this.RunAfterProgramTextBox.Location = new System.Drawing.Point(48, 158);
            this.RunAfterProgramTextBox.Name = "RunAfterProgramTextBox";
            this.RunAfterProgramTextBox.Size = new System.Drawing.Size(448, 20);
            this.RunAfterProgramTextBox.TabIndex = 7;

            //
            // RunProgramAfterConnectionCheckBox
            //
            this.RunProgramAfterConnectionCheckBox.AutoSize = true;
            this.RunProgramAfterConnectionCheckBox.Location = new System.Drawing.Point(24, 134);
            this.RunProgramAfterConnectionCheckBox.Name = "RunProgramAfterConnectionCheckBox";
            this.RunProgramAfterConnectionCheckBox.Size = new System.Drawing.Size(352, 17);
            this.RunProgramAfterConnectionCheckBox.TabIndex = 6;
            this.RunProgramAfterConnectionCheckBox.Text = "Run this program or batch file after a connection is made successfully";
            this.RunProgramAfterConnectionCheckBox.UseVisualStyleBackColor = true;
            this.RunProgramAfterConnectionCheckBox.CheckedChanged += new System.EventHandler(this.RunProgramAfterConnectionCheckBox_CheckedChanged);

            //
            // RunProgramWhenConnectionAttemptFailedBrowseButton
            //
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.Location = new System.Drawing.Point(530, 108);
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.Name = "RunProgramWhenConnectionAttemptFailedBrowseButton";
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.TabIndex = 5;
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.Text = "Browse";
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.UseVisualStyleBackColor = true;
            this.RunProgramWhenConnectionAttemptFailedBrowseButton.Click += new System.EventHandler(this.RunProgramWhenConnectionAttemptFailedBrowseButton_Click);

            //
            // RunProgramWhenConnectionAttemptFailedTextBox
            //
            this.RunProgramWhenConnectionAttemptFailedTextBox.Location = new System.Drawing.Point(48, 108);
            this.RunProgramWhenConnectionAttemptFailedTextBox.Name = "RunProgramWhenConnectionAttemptFailedTextBox";
            this.RunProgramWhenConnectionAttemptFailedTextBox.Size = new System.Drawing.Size(448, 20);
            this.RunProgramWhenConnectionAttemptFailedTextBox.TabIndex = 4;

            //
            // RunProgramWhenConnectionAttemptFailedCheckBox
            //
            this.RunProgramWhenConnectionAttemptFailedCheckBox.AutoSize = true;
            this.RunProgramWhenConnectionAttemptFailedCheckBox.Location = new System.Drawing.Point(24, 84);
            this.RunProgramWhenConnectionAttemptFailedCheckBox.Name = "RunProgramWhenConnectionAttemptFailedCheckBox";
            this.RunProgramWhenConnectionAttemptFailedCheckBox.Size = new System.Drawing.Size(312, 17);
            this.RunProgramWhenConnectionAttemptFailedCheckBox.TabIndex = 3;
            this.RunProgramWhenConnectionAttemptFailedCheckBox.Text = "Run this program or batch file if the connection attempt failed";
            this.RunProgramWhenConnectionAttemptFailedCheckBox.UseVisualStyleBackColor = true;
            this.RunProgramWhenConnectionAttemptFailedCheckBox.CheckedChanged += new System.EventHandler(this.RunProgramWhenConnectionAttemptFailedCheckBox_CheckedChanged);

            //
            // BrowseRunBeforeConnectionButton
            //
            this.BrowseRunBeforeConnectionButton.Location = new System.Drawing.Point(530, 58);
            this.BrowseRunBeforeConnectionButton.Name = "BrowseRunBeforeConnectionButton";
            this.BrowseRunBeforeConnectionButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseRunBeforeConnectionButton.TabIndex = 2;
            this.BrowseRunBeforeConnectionButton.Text = "Browse";
            this.BrowseRunBeforeConnectionButton.UseVisualStyleBackColor = true;
            this.BrowseRunBeforeConnectionButton.Click += new System.EventHandler(this.BrowseRunBeforeConnectionButton_Click);

            //
            // RunBeforeProgramTextBox
            //
            this.RunBeforeProgramTextBox.Location = new System.Drawing.Point(48, 58);
            this.RunBeforeProgramTextBox.Name = "RunBeforeProgramTextBox";
            this.RunBeforeProgramTextBox.Size = new System.Drawing.Size(448, 20);
            this.RunBeforeProgramTextBox.TabIndex = 1;

            //
            // RunProgramBeforeConnectionCheckBox
            //
            this.RunProgramBeforeConnectionCheckBox.AutoSize = true;
            this.RunProgramBeforeConnectionCheckBox.Location = new System.Drawing.Point(24, 34);
            this.RunProgramBeforeConnectionCheckBox.Name = "RunProgramBeforeConnectionCheckBox";
            this.RunProgramBeforeConnectionCheckBox.Size = new System.Drawing.Size(310, 17);
            this.RunProgramBeforeConnectionCheckBox.TabIndex = 0;
            this.RunProgramBeforeConnectionCheckBox.Text = "Run this program or batch file before the connection is made";
            this.RunProgramBeforeConnectionCheckBox.UseVisualStyleBackColor = true;
            this.RunProgramBeforeConnectionCheckBox.CheckedChanged += new System.EventHandler(this.RunProgramBeforeConnectionCheckBox_CheckedChanged);

            //
            // SaveButton
            //
            this.SaveButton.BackColor = System.Drawing.Color.Green;
            this.SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveButton.ForeColor = System.Drawing.Color.White;
            this.SaveButton.Location = new System.Drawing.Point(504, 505);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(75, 23);
            this.SaveButton.TabIndex = 1;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = false;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);

            //
            // MyCancelButton
            //
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.MyCancelButton.Location = new System.Drawing.Point(599, 505);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MyCancelButton.TabIndex = 2;
            this.MyCancelButton.Text = "Cancel";
            this.MyCancelButton.UseVisualStyleBackColor = false;
            this.MyCancelButton.Click += new System.EventHandler(this.MyCancelButton_Click);

            //
            // NoteLabel
            //
            this.NoteLabel.AutoSize = true;
            this.NoteLabel.Location = new System.Drawing.Point(13, 514);
            this.NoteLabel.Name = "NoteLabel";
            this.NoteLabel.Size = new System.Drawing.Size(364, 13);
            this.NoteLabel.TabIndex = 49;
            this.NoteLabel.Text =
                "Note: Changes to settings are not applied until the drive is connected again.";

            //
            // SiteSettings
            //
            this.AcceptButton = this.SaveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.MyCancelButton;
            this.ClientSize = new System.Drawing.Size(686, 540);
            this.Controls.Add(this.NoteLabel);
            this.Controls.Add(this.MyCancelButton);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.OptionsTabControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SiteSettings";
            this.ShowIcon = false;
            this.Text = "Site Settings";
            this.Load += new System.EventHandler(this.SiteSettingsForm_Load);
            this.OptionsTabControl.ResumeLayout(false);
            this.BasicTabPage.ResumeLayout(false);
            this.BasicTabPage.PerformLayout();
            this.SettingsFlowLayoutPanel.ResumeLayout(false);
            this.FTPPanel.ResumeLayout(false);
            this.FTPPanel.PerformLayout();
            this.S3Panel.ResumeLayout(false);
            this.S3Panel.PerformLayout();
            this.S3CompatiblePanel.ResumeLayout(false);
            this.S3CompatiblePanel.PerformLayout();
            this.AdvancedTabPage.ResumeLayout(false);
            this.AdvancedTabPage.PerformLayout();
            this.CacheTabPage.ResumeLayout(false);
            this.CacheStrategyGroupBox.ResumeLayout(false);
            this.CacheStrategyGroupBox.PerformLayout();
            this.SyncTabPage.ResumeLayout(false);
            this.SyncTabPage.PerformLayout();
            this.UtilitiesTabPage.ResumeLayout(false);
            this.UtilitiesTabPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
