/*
 * Opens the Register dialog through a new MainForm's register handler, then enters a blank code
 * and two typed codes. Each OK press must be refused with the same message. Closing the dialog
 * afterwards must leave DialogResult at Cancel and LicenseCode empty.
 */
using System.Windows.Forms;
using Xunit;
using static DriveMaker.Tests.FormDriver;

namespace DriveMaker.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void RegisterOpensFromTheMainWindowAndRefusesEmptyAndTypedCodes()
        {
            FreshAppData();
            Register register = null;
            var messages = Run(() => Call(new MainForm(new string[0]), "RegisterButton_Click"), dialog =>
            {
                register = (Register)dialog;
                var code = Get<TextBox>(register, "LicenseCodeTextBox");
                // The blank entry and both typed codes fail the same check, so three identical
                // messages are expected in order.
                foreach (var typed in new[] { "  ", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABCD-EF", "OABCD-EFGHI-JKLMN-OPQRS-TUVWX-YZABC-DEF" })
                {
                    code.Text = typed;
                    Call(register, "OK_Button_Click");
                }
                register.Close();
            });
            Assert.Equal(new[] { "Please enter a valid license code", "Please enter a valid license code", "Please enter a valid license code" }, messages);
            // Closing without an accepted code leaves Cancel as the result.
            Assert.Equal(DialogResult.Cancel, register.DialogResult);
            Assert.Equal("", register.LicenseCode);
        }
    }
}
