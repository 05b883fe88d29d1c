/*
 * Lets the user pick a source folder and a target folder, typed in or chosen through a folder
 * browser, and hands them back through the public fields. The caller sets InitialDestinationFolder
 * before showing the form, and Load copies it into the target box. After a DialogResult of OK, the
 * caller reads SourceFolder and DestinationFolder, which OK fills with the trimmed box texts.
 * Closing any other way leaves both fields at their empty start values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DriveMaker
{
    /// <summary>
    /// Picks one sync pair: a local source folder and a target folder on the mapped drive, which
    /// the target browser opens at InitialDestinationFolder.
    /// </summary>
    public class AddFolder : System.Windows.Forms.Form
    {
        public string InitialDestinationFolder = "";
        public string SourceFolder = "";
        public string DestinationFolder = "";

        private System.Windows.Forms.Label SourceFolderLabel;
        private System.Windows.Forms.TextBox SourceFolderTextBox;
        private System.Windows.Forms.Button BrowseSourceButton;
        private System.Windows.Forms.Label DestinationFolderLabel;
        private System.Windows.Forms.TextBox DestinationFolderTextBox;
        private System.Windows.Forms.Button BrowseDestinationButton;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button MyCancelButton;

        public AddFolder()
        {
            InitializeComponent();
        }

        private void AddFolder_Load(object sender, System.EventArgs e)
        {
            this.DestinationFolderTextBox.Text = InitialDestinationFolder;
        }

        private void BrowseSourceButton_Click(object sender, System.EventArgs e)
        {
            this.SourceFolderTextBox.Text = BrowseFolder(this.SourceFolderTextBox.Text);
        }

        private void BrowseDestinationButton_Click(object sender, System.EventArgs e)
        {
            this.DestinationFolderTextBox.Text = BrowseFolder(this.DestinationFolderTextBox.Text);
        }

        /// <summary>
        /// Opens the browser at the current box text and returns the chosen path. When the browser
        /// is cancelled it returns the passed text unchanged, so cancelling never clears a box.
        /// </summary>
        private string BrowseFolder(string folder)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = folder;
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.SelectedPath;
            }
            return folder;
        }

        private void OKButton_Click(object sender, System.EventArgs e)
        {
            // Only this handler copies the boxes into the fields, so text typed but not confirmed
            // with OK never reaches the caller.
            SourceFolder = this.SourceFolderTextBox.Text.Trim();
            DestinationFolder = this.DestinationFolderTextBox.Text.Trim();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void MyCancelButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.SourceFolderLabel = new System.Windows.Forms.Label();
            this.SourceFolderTextBox = new System.Windows.Forms.TextBox();
            this.BrowseSourceButton = new System.Windows.Forms.Button();
            this.DestinationFolderLabel = new System.Windows.Forms.Label();
            this.DestinationFolderTextBox = new System.Windows.Forms.TextBox();
            this.BrowseDestinationButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SourceFolderLabel
            // 
            this.SourceFolderLabel.AutoSize = true;
            this.SourceFolderLabel.Location = new System.Drawing.Point(12, 15);
            this.SourceFolderLabel.Name = "SourceFolderLabel";
            this.SourceFolderLabel.Text = "Source Folder:";
            // 
            // SourceFolderTextBox
            // 
            this.SourceFolderTextBox.Location = new System.Drawing.Point(110, 12);
            this.SourceFolderTextBox.Name = "SourceFolderTextBox";
            this.SourceFolderTextBox.Size = new System.Drawing.Size(300, 20);
            this.SourceFolderTextBox.TabIndex = 0;
            // 
            // BrowseSourceButton
            // 
            this.BrowseSourceButton.Location = new System.Drawing.Point(416, 10);
            this.BrowseSourceButton.Name = "BrowseSourceButton";
            this.BrowseSourceButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseSourceButton.TabIndex = 1;
            this.BrowseSourceButton.Text = "Browse";
            this.BrowseSourceButton.Click += new System.EventHandler(this.BrowseSourceButton_Click);
            // 
            // DestinationFolderLabel
            // 
            this.DestinationFolderLabel.AutoSize = true;
            this.DestinationFolderLabel.Location = new System.Drawing.Point(12, 45);
            this.DestinationFolderLabel.Name = "DestinationFolderLabel";
            this.DestinationFolderLabel.Text = "Target Folder:";
            // 
            // DestinationFolderTextBox
            // 
            this.DestinationFolderTextBox.Location = new System.Drawing.Point(110, 42);
            this.DestinationFolderTextBox.Name = "DestinationFolderTextBox";
            this.DestinationFolderTextBox.Size = new System.Drawing.Size(300, 20);
            this.DestinationFolderTextBox.TabIndex = 2;
            // 
            // BrowseDestinationButton
            // 
            this.BrowseDestinationButton.Location = new System.Drawing.Point(416, 40);
            this.BrowseDestinationButton.Name = "BrowseDestinationButton";
            this.BrowseDestinationButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseDestinationButton.TabIndex = 3;
            this.BrowseDestinationButton.Text = "Browse";
            this.BrowseDestinationButton.Click += new System.EventHandler(this.BrowseDestinationButton_Click);
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(335, 78);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 4;
            this.OKButton.Text = "&OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.Location = new System.Drawing.Point(416, 78);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MyCancelButton.TabIndex = 5;
            this.MyCancelButton.Text = "&Cancel";
            this.MyCancelButton.Click += new System.EventHandler(this.MyCancelButton_Click);
            // 
            // AddFolder
            // 
            this.AcceptButton = this.OKButton;
            this.CancelButton = this.MyCancelButton;
            this.ClientSize = new System.Drawing.Size(503, 113);
            this.Controls.Add(this.SourceFolderLabel);
            this.Controls.Add(this.SourceFolderTextBox);
            this.Controls.Add(this.BrowseSourceButton);
            this.Controls.Add(this.DestinationFolderLabel);
            this.Controls.Add(this.DestinationFolderTextBox);
            this.Controls.Add(this.BrowseDestinationButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.MyCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddFolder";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Sync Folder";
            this.Load += new System.EventHandler(this.AddFolder_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
