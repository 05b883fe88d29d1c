using System;
using System.Drawing;
using System.Windows.Forms;

namespace DriveMaker
{
	partial class Register
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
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
			this.LicenseCodeTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ActivateButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LicenseCodeTextBox
			// 
			this.LicenseCodeTextBox.Location = new System.Drawing.Point(13, 46);
			this.LicenseCodeTextBox.Name = "LicenseCodeTextBox";
			this.LicenseCodeTextBox.Size = new System.Drawing.Size(277, 20);
			this.LicenseCodeTextBox.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(145, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Enter your license code here:";
			// 
			// ActivateButton
			// 
			this.ActivateButton.Location = new System.Drawing.Point(297, 42);
			this.ActivateButton.Name = "ActivateButton";
			this.ActivateButton.Size = new System.Drawing.Size(75, 23);
			this.ActivateButton.TabIndex = 2;
			this.ActivateButton.Text = "Register";
			this.ActivateButton.UseVisualStyleBackColor = true;
			this.ActivateButton.Click += new System.EventHandler(this.OK_Button_Click);
			// 
			// Register
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(378, 103);
			this.Controls.Add(this.ActivateButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.LicenseCodeTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Register";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Register DriveMaker";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.TextBox LicenseCodeTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button ActivateButton;
	}
}
