/*
 * Drives SiteSettingsForm without a user, through FormDriver. Open sets the form's public profile
 * properties and runs its private Load handler by name. Set writes a string into a control
 * according to its kind, and Snapshot reads every control field back as name=value lines so two
 * forms can be compared as text. Tests then call private click handlers and check DialogResult,
 * the saved profile, and the message texts that Run returns. Run can also pass any opened dialog
 * to a callback, which fills or closes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DriveMaker.Tests.FormDriver;

namespace DriveMaker.Tests
{
    public class SiteSettingsFormTests
    {
        /// <summary>
        /// The properties are set before Load runs, so the handler fills the controls from
        /// CurrentProfile. The unique-value checks compare against Profiles. Index -1 means the
        /// profile being edited is not one of Profiles; a real index marks which entry is the
        /// profile itself.
        /// </summary>
        static SiteSettingsForm Open(SiteProfile profile, List<SiteProfile> others = null, int index = -1)
        {
            var form = new SiteSettingsForm
            {
                Profiles = others ?? new List<SiteProfile>(),
                ProfilesLock = new object(),
                SelectedProfileIndex = index,
                CurrentProfile = profile
            };
            Call(form, "SiteSettingsForm_Load");
            return form;
        }

        /// <summary>
        /// A profile with only a user name and drive letter set. The tests treat it as passing
        /// every check, so each test can break exactly one field.
        /// </summary>
        static SiteProfile Valid()
        {
            return new SiteProfile { UserName = "drive", DriveLetter = "Q:\\" };
        }

        /// <summary>
        /// "-1" clears a ComboBox's selection instead of setting its text. For check boxes and
        /// radio buttons, "1" means checked and any other value unchecked. Checked is set through
        /// reflection because the two controls share no base type that has it.
        /// </summary>
        static void Set(Control c, string value)
        {
            var box = c as ComboBox;
            if (box != null && value == "-1")
                box.SelectedIndex = -1;
            else if (c is CheckBox || c is RadioButton)
                c.GetType().GetProperty("Checked").SetValue(c, value == "1");
            else
                c.Text = value;
        }

        static string Snapshot(Form form)
        {
            // Reads the form's non-public instance fields that hold Controls, so both forms of the
            // same class list them in the same order. A ListView becomes its rows as "text>first
            // subitem". Controls of other kinds give an empty value, so labels and buttons never
            // make two snapshots differ.
            var values = form.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Select(f => f.GetValue(form)).OfType<Control>()
                .Select(c => c.Name + "=" + (c is CheckBox ? ((CheckBox)c).Checked.ToString()
                    : c is RadioButton ? ((RadioButton)c).Checked.ToString()
                    : c is ListView ? string.Join(";", ((ListView)c).Items.Cast<ListViewItem>().Select(i => i.Text + ">" + i.SubItems[1].Text))
                    : c is TextBox || c is ComboBox ? c.Text : ""));
            return string.Join("\n", values);
        }

        [Theory]
        [InlineData("S3 & Compatible")]
        [InlineData("FTPS (FTP over TLS/SSL)")]
        public void SavedProfileReopensWithTheSameValuesOnEveryTab(string type)
        {
            // before is taken from the filled-in form and after from a second form opened on the
            // profile after a serialize and deserialize round trip; the two must be equal.
            string before = null, after = null;
            Run(() =>
            {
                var form = Open(new SiteProfile());
                var values = new Dictionary<string, string>
                {
                    { "ServerTypeComboBox", type }, { "SiteNameTextBox", "My Site" }, { "ServerTextBox", "127.0.0.1/root" },
                    { "PortTextBox", "2121" }, { "UserNameTextBox", "drive" }, { "PasswordTextBox", "pa|ss" },
                    { "ConfirmPasswordTextBox", "pa|ss" }, { "InternalPortTextBox", "48123" }, { "DriveLetterComboBox", "Q:\\" },
                    { "MaxFileSizeComboBox", "1 GB" }, { "OpenFileExplorerCheckbox", "0" }, { "PassiveModeCheckBox", "0" },
                    { "KeepAliveCheckBox", "0" }, { "NameTranscriptionCheckBox", "1" }, { "EncryptFilesOnServerCheckBox", "1" },
                    { "DataPasswordTextBox", "secret data" }, { "CustomCachingRadioButton", "1" }, { "CustomCacheLifeInSecsTextBox", "1234" },
                    { "UseLogFileCheckBox", "1" }, { "LogFilePathTextBox", "/tmp/site.log" }, { "MaxRequestsTextBox", "7" },
                    { "ConnectAtStartupCheckbox", "1" }, { "ServerTimeZoneShiftTextBox", "-60" }, { "ServerCharSetTextBox", "iso-8859-1" },
                    { "ConnectionTimeoutTextBox", "33" }, { "TransmissionTimeoutTextBox", "44" }, { "SFTPPrivateKeyTextBox", "/tmp/id_rsa" },
                    { "RepeatSyncCheckBox", "1" }, { "RunSyncEveryN_MinutesTextBox", "9" }, { "RunSyncUponConnectionCheckBox", "1" },
                    { "SyncPropagateDeletionsCheckBox", "1" }, { "RunProgramBeforeConnectionCheckBox", "1" }, { "RunBeforeProgramTextBox", "/bin/a" },
                    { "RunProgramWhenConnectionAttemptFailedCheckBox", "1" }, { "RunProgramWhenConnectionAttemptFailedTextBox", "/bin/b" },
                    { "RunProgramAfterConnectionCheckBox", "1" }, { "RunAfterProgramTextBox", "/bin/c" },
                    { "RunProgramBeforeClosingConnectionCheckBox", "1" }, { "RunClosingConnectionProgramTextBox", "/bin/d" },
                };
                // The S3 tab is read back for S3 profiles only.
                var s3Values = new Dictionary<string, string>
                {
                    { "S3AccessKeyIDTextBox", "AKIDTEST" }, { "S3SecretAccessKeyTextBox", "s3cr3t/key+" }, { "S3_SSL_CheckBox", "1" },
                    { "S3BucketNameTextBox", "bucket1" }, { "S3CompatibleRegionTextbox", "eu-test-1" }, { "S3ServiceURLTextbox", "http://127.0.0.1:5055" },
                    { "S3UseV4SignatureCheckBox", "0" }, { "S3ForcePathStyleCheckBox", "0" }, { "S3ServerSideFileEncryptionCheckBox", "0" },
                    { "PreserveFileDateCheckBox", "1" },
                };
                // S3 settings are typed in only for S3 types, matching which tab the form reads
                // back.
                foreach (var v in type.StartsWith("S3") ? values.Concat(s3Values) : values)
                    Set(Get<Control>(form, v.Key), v.Value);
                if (type.StartsWith("S3"))
                {
                    // The S3 type and storage-class lists hold ComboBoxItem entries, so they are
                    // chosen by index rather than by text.
                    Get<ComboBox>(form, "S3TypeComboBox").SelectedIndex = 3;
                    Get<ComboBox>(form, "S3NewFileStorageClassComboBox").SelectedIndex = 2;
                }
                // The sync row is added straight to the ListView, so Save must carry it into the
                // profile and the reopened form must show it again.
                var row = new ListViewItem("/home/src");
                row.SubItems.Add("Q:\\target");
                Get<ListView>(form, "FolderSyncListListView").Items.Add(row);
                before = Snapshot(form);

                Call(form, "SaveButton_Click");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // Saving must leave the S3 secret out of the serialized text in clear form.
                Assert.DoesNotContain("s3cr3t", form.CurrentProfile.Serialize());

                var stored = SiteProfile.Deserialize(form.CurrentProfile.Serialize());
                // The account password must not appear in clear form either, yet the reopened form
                // must show it again for the snapshots to match.
                Assert.DoesNotContain("pa|ss", form.CurrentProfile.Serialize());
                after = Snapshot(Open(stored));
            });
            Assert.Equal(before, after);
        }

        /// <summary>
        /// Each row breaks one field of an otherwise valid profile. For example, 65536 is one past
        /// the largest port, 601 exceeds the 600-second limit, 36 exceeds 35 requests, and "1h" is
        /// not a whole number of minutes. Exactly that one message must be shown, and the dialog
        /// must not close with OK.
        /// </summary>
        [Theory]
        [InlineData("PortTextBox", "65536", "Enter a valid port number")]
        [InlineData("InternalPortTextBox", "0", "Enter a valid internal port number")]
        [InlineData("DriveLetterComboBox", "-1", "No drive letter entered!")]
        [InlineData("UserNameTextBox", " ", "Please enter a user name")]
        [InlineData("ConnectionTimeoutTextBox", "601", "Enter a valid connection timeout in seconds (1-600)")]
        [InlineData("TransmissionTimeoutTextBox", "0", "Enter a valid transmission timeout in seconds (1-600)")]
        [InlineData("MaxRequestsTextBox", "36", "Enter a valid max request per second number (1-35)")]
        [InlineData("ServerTimeZoneShiftTextBox", "1h", "Enter a valid time zone offset for the server, for example: \"-60\" to state that the server is one hour behind")]
        [InlineData("RunSyncEveryN_MinutesTextBox", "0", "Please enter a valid number of minutes to repeat the synchronization")]
        [InlineData("S3NewFileStorageClassComboBox", "-1", "Please enter valid S3 settings")]
        [InlineData("ConfirmPasswordTextBox", "other", "The passwords entered do not match.")]
        public void EachValidationShowsItsOwnMessageAndKeepsTheDialogOpen(string control, string value, string message)
        {
            List<string> messages = null;
            SiteSettingsForm form = null;
            // Run returns the texts of the messages shown while the body ran, in order.
            messages = Run(() =>
            {
                form = Open(Valid());
                Set(Get<Control>(form, control), value);
                Call(form, "SaveButton_Click");
            });
            Assert.Equal(new[] { message }, messages);
            Assert.NotEqual(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void CustomCacheLifetimeMustBePositive()
        {
            SiteSettingsForm form = null;
            var messages = Run(() =>
            {
                form = Open(Valid());
                // Custom caching is chosen, and a lifetime of 0 seconds is rejected.
                Get<RadioButton>(form, "CustomCachingRadioButton").Checked = true;
                Get<TextBox>(form, "CustomCacheLifeInSecsTextBox").Text = "0";
                Call(form, "SaveButton_Click");
            });
            Assert.Equal(new[] { "Enter a valid custom cache lifetime in seconds" }, messages);
        }

        [Fact]
        public void DriveLetterAndInternalPortMustBeUniqueExceptAgainstItself()
        {
            // The other profile's drive letter differs only in case, so letters must be compared
            // without regard to case. It also holds port 50001, which the second save reuses with
            // a different letter.
            var other = Valid();
            other.DriveLetter = "q:\\";
            other.InternalPort = 50001;
            var messages = Run(() =>
            {
                Call(Open(Valid(), new List<SiteProfile> { other }), "SaveButton_Click");
                var samePort = Valid();
                samePort.DriveLetter = "R:\\";
                samePort.InternalPort = 50001;
                Call(Open(samePort, new List<SiteProfile> { other }), "SaveButton_Click");
                // Index 0 says the edited profile is that list entry itself. Its letter and port
                // clash only with itself, so the save must succeed.
                var self = Open(Valid(), new List<SiteProfile> { other }, 0);
                Call(self, "SaveButton_Click");
                Assert.Equal(DialogResult.OK, self.DialogResult);
            });
            Assert.Equal(new[] { "Enter a unique drive letter for each profile!", "Enter a unique internal port number for each profile!" }, messages);
        }

        [Fact]
        public void BadCharsetOpensTheErrorDialogWithTheEncodings()
        {
            // An unknown charset is reported through an ErrorDialog, not a message box. So
            // messages stays empty and the callback records the dialog's text, which must start
            // with the prompt and list encodings such as utf-8.
            string shown = null;
            var messages = Run(() =>
            {
                var form = Open(Valid());
                Get<TextBox>(form, "ServerCharSetTextBox").Text = "no-such-charset";
                Call(form, "SaveButton_Click");
            }, dialog =>
            {
                shown = ((ErrorDialog)dialog).ErrorText;
                dialog.Close();
            });
            Assert.Empty(messages);
            Assert.StartsWith("Enter a valid encoding char set, such as UTF-8.", shown);
            Assert.Contains("utf-8", shown);
        }

        [Fact]
        public void S3ListsAndTheAdvancedTextFill()
        {
            Run(() =>
            {
                // Load must fill the S3 type list with a generic compatible entry first, followed
                // by region and endpoint entries. It must fill eight storage classes with
                // STANDARD_IA second, and set the advanced help text.
                var form = Open(Valid());
                var types = Get<ComboBox>(form, "S3TypeComboBox").Items.Cast<ComboBoxItem>().ToList();
                Assert.Equal("s3compatible", types[0].Value);
                Assert.Equal("S3 Compatible", types[0].ToString());
                Assert.Contains(types, t => t.Value == "us-east-1");
                Assert.Contains(types, t => t.Value == "s3.wasabisys.com");
                var classes = Get<ComboBox>(form, "S3NewFileStorageClassComboBox").Items.Cast<ComboBoxItem>().Select(c => c.Value).ToList();
                Assert.Equal(8, classes.Count);
                Assert.Equal("STANDARD_IA", classes[1]);
                Assert.False(string.IsNullOrWhiteSpace(Get<Label>(form, "AdvancedInfoLabel").Text));
            });
        }

        [Fact]
        public void AddFolderNeedsTheMountedDriveAndRefusesADuplicateSource()
        {
            // A temp directory acts as the drive letter, so the form sees the drive as mounted.
            // Valid's Q:\ gives the first click's "must be connected" message.
            string mounted = Path.Combine(Path.GetTempPath(), "dm-drive-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mounted);
            string initial = null;
            ListView rows = null;
            var messages = Run(() =>
            {
                Call(Open(Valid()), "AddSyncFolderButton_Click");
                var profile = Valid();
                profile.DriveLetter = mounted;
                var form = Open(profile);
                rows = Get<ListView>(form, "FolderSyncListListView");
                // Both dialogs are filled the same way. The first OK adds a row, and the second is
                // refused because the source "/home/Src" is already listed.
                Call(form, "AddSyncFolderButton_Click");
                Call(form, "AddSyncFolderButton_Click");
            }, dialog =>
            {
                var add = (AddFolder)dialog;
                initial = Get<TextBox>(add, "DestinationFolderTextBox").Text;
                Get<TextBox>(add, "SourceFolderTextBox").Text = initial == null ? "" : "/home/Src";
                Get<TextBox>(add, "DestinationFolderTextBox").Text = mounted + "/up";
                Call(add, "OKButton_Click");
            });
            // The add dialog must open with the destination set to the drive's root.
            Assert.Equal(mounted, initial);
            Assert.Equal(new[] { "The mapped drive must be connected in order to proceed.", "An entry for that folder already exists" }, messages);
            Assert.Equal(1, rows.Items.Count);
            Assert.Equal("/home/Src", rows.Items[0].Text);
            Assert.Equal(mounted + "/up", rows.Items[0].SubItems[1].Text);
        }

        [Fact]
        public void RunSyncIsRequestedOnlyAfterAGoodSave()
        {
            SiteSettingsForm bad = null, good = null;
            Run(() =>
            {
                // A non-numeric port fails validation, so the sync request flag stays false. A
                // valid form sets it only once its save succeeds.
                bad = Open(Valid());
                Get<TextBox>(bad, "PortTextBox").Text = "x";
                Call(bad, "RunSyncButton_Click");
                good = Open(Valid());
                Call(good, "RunSyncButton_Click");
            });
            Assert.False(bad.RunSyncRequested);
            Assert.True(good.RunSyncRequested);
        }
    }
}
