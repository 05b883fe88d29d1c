/*
 * Drives MainForm and its dialogs in-process through FormDriver. Run executes the window code and
 * answers each modal dialog with the given callback, and its result is compared with the message
 * texts expected. Get and Call reach private controls and handlers by name. Each test starts with
 * FreshAppData. Profile changes are checked on the open form and again on a second MainForm built
 * afterwards, which can only show them if they were stored. The password tests first save a keyed
 * DriveSettings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static DriveMaker.Tests.FormDriver;

namespace DriveMaker.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Returns the text of every column of one list row in column order, so a whole row can be
        /// compared with one array.
        /// </summary>
        static string[] Row(MainForm form, int i)
        {
            return Get<ListView>(form, "ProfileListView").Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        static void Select(MainForm form, int i)
        {
            Get<ListView>(form, "ProfileListView").Items[i].Selected = true;
        }

        /// <summary>
        /// Builds a dialog answer that fills the required fields and presses Save. Server and user
        /// name are fixed, and only the site name, drive letter and internal port vary, so two
        /// profiles can differ in those.
        /// </summary>
        static Action<Form> FillAndSave(string site, string letter, int internalPort)
        {
            return dialog =>
            {
                Get<TextBox>(dialog, "SiteNameTextBox").Text = site;
                Get<TextBox>(dialog, "ServerTextBox").Text = "127.0.0.1";
                Get<TextBox>(dialog, "UserNameTextBox").Text = "drive";
                Get<ComboBox>(dialog, "DriveLetterComboBox").Text = letter;
                Get<TextBox>(dialog, "InternalPortTextBox").Text = internalPort.ToString();
                Call(dialog, "SaveButton_Click");
            };
        }

        [Fact]
        public void AddedAndEditedProfilesAreListedAndKeptAfterARestart()
        {
            FreshAppData();
            string[] added = null, edited = null, restarted = null;
            var messages = Run(() =>
            {
                var form = new MainForm(new string[0]);
                form.Show();
                Call(form, "AddButton_Click");
                added = Row(form, 0);
                Select(form, 0);
                Call(form, "EditButton_Click");
                edited = Row(form, 0);
                restarted = Row(new MainForm(new string[0]), 0);
            }, dialog =>
            {
                // A SelectedProfileIndex of -1 marks the dialog opened by Add, and any other index
                // marks the Edit dialog. The first dialog therefore names the site "Site One" and
                // the later one renames it.
                var first = ((SiteSettingsForm)dialog).SelectedProfileIndex == -1;
                FillAndSave(first ? "Site One" : "Site Renamed", "K:\\", 48001)(dialog);
            });
            Assert.Empty(messages);
            // The columns are the site name, a protocol label, a URL built from the server text,
            // the drive letter and an empty last column.
            Assert.Equal(new[] { "Site One", "FTP", "ftp://127.0.0.1", "K:\\", "" }, added);
            Assert.Equal(new[] { "Site Renamed", "FTP", "ftp://127.0.0.1", "K:\\", "" }, edited);
            // A new MainForm reads its list from storage, so a match with the edited row shows the
            // edit was saved and not only displayed.
            Assert.Equal(edited, restarted);
        }

        [Fact]
        public void CancelLeavesTheListAsItWasAndRemoveDeletesTheSelectedProfile()
        {
            FreshAppData();
            MainForm form = null;
            int afterRemove = -1, afterRestart = -1;
            Run(() =>
            {
                form = new MainForm(new string[0]);
                form.Show();
                Call(form, "AddButton_Click");
                Call(form, "AddButton_Click");
                Select(form, 0);
                Call(form, "EditButton_Click");
                // The asserts after Edit show that the refused edit left the profile named A on
                // K:.
                Assert.Equal("A", form.Profiles[0].SiteName);
                Assert.Equal("K:\\", form.Profiles[0].DriveLetter);
                // Row 0 is still selected, so Remove deletes A and leaves B at index 0, as
                // asserted after Run.
                Call(form, "RemoveButton_Click");
                afterRemove = form.Profiles.Count;
                // Counting a fresh MainForm's profiles checks that the removal was stored too.
                afterRestart = new MainForm(new string[0]).Profiles.Count;
            }, dialog =>
            {
                var settings = (SiteSettingsForm)dialog;
                if (settings.SelectedProfileIndex == -1)
                {
                    // Profiles is empty when the first Add dialog opens. The first answer makes A
                    // on K: with internal port 48001, and the second makes B on L: with 48002.
                    bool first = settings.Profiles.Count == 0;
                    FillAndSave(first ? "A" : "B", first ? "K:\\" : "L:\\", first ? 48001 : 48002)(dialog);
                }
                else
                {
                    // An edit that failed validation has already written to its copy.
                    Get<TextBox>(dialog, "SiteNameTextBox").Text = "Changed";
                    // A port of 0 makes Save refuse the edit, and Cancel must then discard the
                    // renamed copy.
                    Get<TextBox>(dialog, "PortTextBox").Text = "0";
                    Call(dialog, "SaveButton_Click");
                    Call(dialog, "MyCancelButton_Click");
                }
            });
            Assert.Equal(1, afterRemove);
            Assert.Equal("B", form.Profiles[0].SiteName);
            Assert.Equal(1, afterRestart);
        }

        static void SaveAppSettings(string key)
        {
            Directory.CreateDirectory(MainForm.DataFolder);
            // UseKey follows whether a key was given, so a null key writes settings with UseKey
            // off.
            var settings = new DriveSettings { SecretKey = key, UseKey = key != null, Protocol = SecurityProtocolType.Tls12 };
            Assert.True(settings.Save(MainForm.SettingsFile));
        }

        [Fact]
        public void StartAppliesTheProtocolAndTakesTheCommandLinePassword()
        {
            FreshAppData();
            SaveAppSettings("open sesame");
            // The protocol is first set to something other than the stored Tls12, so the assert
            // after Run passes only if startup applied the saved value.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
            MainForm form = null;
            Run(() =>
            {
                // The password is given both as command-line arguments and through AppPassword.
                // The dialog callback fails the test, so no prompt may open.
                form = new MainForm(new[] { "AppPassword", "open sesame" }) { AppPassword = "open sesame" };
                form.Show();
                Application.DoEvents();
            }, dialog => Assert.True(false, "no password dialog expected"));
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
            // The form is not disposed, so it did not close itself after the password check.
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void ProgramStartRefusesAWrongPasswordAndEndsOnCancel()
        {
            FreshAppData();
            SaveAppSettings("open sesame");
            // Stale request and response files of this user are deleted at start; others stay.
            string stem = Path.Combine(MainForm.DataFolder, Environment.UserName + "." + Environment.UserDomainName);
            File.WriteAllText(stem + ".1.request", "");
            File.WriteAllText(stem + ".1.response", "");
            File.WriteAllText(stem + ".1.other", "");
            // Program.Main is non-public, so it is found by reflection and invoked with the wrong
            // password as its arguments.
            var main = typeof(MainForm).Assembly.GetType("DriveMaker.Program").GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            bool asked = false;
            var messages = Run(() => main.Invoke(null, new object[] { new[] { "AppPassword", "wrong" } }), dialog =>
            {
                asked = dialog is PasswordForm;
                Get<TextBox>(dialog, "PasswordTextBox").Text = "still wrong";
                // Only this wrong entry in the dialog produces the single expected message. Cancel
                // then ends the dialog, after which Main returns.
                Call(dialog, "OKButton_Click");
                Call(dialog, "MyCancelButton_Click");
            });
            Assert.True(asked);
            Assert.Equal(new[] { "Invalid password" }, messages);
            Assert.False(File.Exists(stem + ".1.request"));
            Assert.False(File.Exists(stem + ".1.response"));
            Assert.True(File.Exists(stem + ".1.other"));
        }

        [Fact]
        public void RightPasswordOpensTheMainWindow()
        {
            FreshAppData();
            SaveAppSettings("open sesame");
            MainForm form = null;
            DialogResult result = DialogResult.None;
            Run(() =>
            {
                form = new MainForm(new string[0]);
                form.Show();
                // DoEvents processes pending window messages, so work queued by Show runs inside
                // Run. With a stored key and no command-line password, the dialog callback is
                // reached.
                Application.DoEvents();
            }, dialog =>
            {
                Get<TextBox>(dialog, "PasswordTextBox").Text = "open sesame";
                Call(dialog, "OKButton_Click");
                result = dialog.DialogResult;
            });
            // DialogResult is OK after the right password, and the form is visible afterwards.
            Assert.Equal(DialogResult.OK, result);
            Assert.True(form.Visible);
        }
    }
}
