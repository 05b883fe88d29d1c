/*
 * Shows a modal password prompt and compares the typed text with ExpectedPassword, which the
 * caller sets before showing it. On a match, OK sets DialogResult.OK and closes the form. On a
 * mismatch it waits five seconds and shows an error while the dialog stays open. Cancel, or Escape
 * through CancelButton, returns DialogResult.Cancel, and Enter triggers OK because OKButton is the
 * AcceptButton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DriveMaker
{
    /// <summary>
    /// Asks the user for the password that guards access to the drive.
    /// </summary>
    public class PasswordForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button MyCancelButton;
        private System.Windows.Forms.Button OKButton;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox PasswordTextBox;
        /// <summary>
        /// The caller sets this before the dialog is shown. It is compared with the typed text by
        /// ordinal string equality, so a difference in letter case counts as a mismatch.
        /// </summary>
        public string ExpectedPassword = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public PasswordForm()
        {
            InitializeComponent();
        }

        //
        // Implementation part
        //

        // Handles the form being loaded and sets the FormBorderStyle.
        private void PasswordForm_Load(object sender, System.EventArgs e)
        {
            try
            {
                // This is set at load time so the dialog cannot be resized by dragging its border.
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        // Handles the OK button getting clicked.  Checks the password the user entered
        // and puts up an error message or closes the form depending upon their entry.
        private void OKButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (PasswordTextBox.Text == ExpectedPassword)
                {
                    // Setting DialogResult before Close lets the code that called ShowDialog read
                    // OK as the outcome.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    // wait five seconds to slow down login attempts
                    System.Threading.Thread.Sleep(5000);
                    // The sleep before this runs on the UI thread, so the dialog does not respond
                    // for those five seconds. The typed text is not cleared, so the user can edit
                    // it and try again.
                    MessageBox.Show("Invalid password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        // Handles the Cancel button getting clicked.
        private void MyCancelButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The designer also gives this button DialogResult.Cancel, so the form reports
                // Cancel whichever way this button closes it.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a disposing call releases the designer's component container; a call from the
            // finalizer path skips it and goes straight to the base.
            if (disposing)
                if (components != null)
                {
                    components.Dispose();
                }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordForm));
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.BackColor = System.Drawing.Color.White;
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.MyCancelButton.ForeColor = System.Drawing.Color.Black;
            this.MyCancelButton.Location = new System.Drawing.Point(143, 133);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MyCancelButton.TabIndex = 7;
            this.MyCancelButton.Text = "&Cancel";
            this.MyCancelButton.UseVisualStyleBackColor = false;
            this.MyCancelButton.Click += new System.EventHandler(this.MyCancelButton_Click);
            // 
            // OKButton
            // 
            this.OKButton.BackColor = System.Drawing.Color.Green;
            this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.OKButton.ForeColor = System.Drawing.Color.White;
            this.OKButton.Location = new System.Drawing.Point(62, 133);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 6;
            this.OKButton.Text = "&OK";
            this.OKButton.UseVisualStyleBackColor = false;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(212, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Access to DriveMaker requires a password:";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Location = new System.Drawing.Point(27, 66);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(209, 20);
            this.PasswordTextBox.TabIndex = 9;
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.MyCancelButton;
            this.ClientSize = new System.Drawing.Size(280, 168);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.MyCancelButton);
            this.Controls.Add(this.OKButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.Text = "Please Enter DriveMaker Password";
            this.Load += new System.EventHandler(this.PasswordForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
