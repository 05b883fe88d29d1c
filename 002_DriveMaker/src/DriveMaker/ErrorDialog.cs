/*
 * Shows a long text in a resizable, read-only, monospaced box without word wrap, and closes with
 * OK; callers set ErrorText before showing it, and the property reads and writes the box directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DriveMaker
{
    /// <summary>
    /// Shows a longer error text, such as the list of supported encodings, in a read-only box.
    /// </summary>
    public class ErrorDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox ErrorTextBox;
        private System.Windows.Forms.Button OKButton;

        public ErrorDialog()
        {
            InitializeComponent();
        }

        public string ErrorText
        {
            get { return ErrorTextBox.Text; }
            set { ErrorTextBox.Text = value; }
        }

        private void OKButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.ErrorTextBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ErrorTextBox
            // 
            this.ErrorTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.ErrorTextBox.Font = new System.Drawing.Font(FontFamily.GenericMonospace, 8.25F);
            this.ErrorTextBox.Location = new System.Drawing.Point(12, 12);
            this.ErrorTextBox.Multiline = true;
            this.ErrorTextBox.Name = "ErrorTextBox";
            this.ErrorTextBox.ReadOnly = true;
            this.ErrorTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.ErrorTextBox.Size = new System.Drawing.Size(560, 300);
            this.ErrorTextBox.TabIndex = 0;
            this.ErrorTextBox.WordWrap = false;
            // 
            // OKButton
            // 
            this.OKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OKButton.Location = new System.Drawing.Point(497, 322);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 1;
            this.OKButton.Text = "&OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // ErrorDialog
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(584, 357);
            this.Controls.Add(this.ErrorTextBox);
            this.Controls.Add(this.OKButton);
            this.MinimizeBox = false;
            this.Name = "ErrorDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
