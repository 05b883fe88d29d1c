/*
 * Dialog that activates a license code. The click handler normalises the code and checks it with
 * MainForm.ReadKey. It then sends encrypted machine identifiers to the activation server, or
 * builds the reply locally for OEM codes, and decrypts and parses the reply. The dialog returns OK
 * and sets LicenseCode only when the reply reports SUCCESS and echoes back this machine's key.
 */
using System;
using System.Windows.Forms;

namespace DriveMaker
{
	public partial class Register : Form
	{
		/// <summary>
		/// Set only on success, to the trimmed text as typed, with dashes and any OEM prefix kept.
		/// </summary>
		public string LicenseCode = "";
		/// <summary>
		/// Holds the still-encrypted reply whenever it parsed, including activations that failed.
		/// </summary>
		public string ServerResponse = "";

		public Register()
		{
			InitializeComponent();
			// Cancel is the default, so closing the window any other way reports no activation.
			this.DialogResult = DialogResult.Cancel;
		}

		private void OK_Button_Click(object sender, EventArgs e)
		{
			//Activate form
			if (LicenseCodeTextBox.Text.Trim().Length > 0)
			{				
				//Get machine key				
				string sMachineKey = MainForm.GetProcessorId();
								
				DateTime ExpireDate;
				int Version;
				int Type;
				int MaxClients;
				int MaxDaysPerClient;
				DateTime TimeIssued;
				DateTime StartTime;
				bool bIsOEM = false;
				
				// Dashes are removed before any check. A 33-character result that starts with 'O'
				// (an 'O' plus a 32-character key) is treated as OEM, and the 'O' is stripped
				// before ReadKey.
				string sKeyToUse = LicenseCodeTextBox.Text.Trim();
				sKeyToUse = sKeyToUse.Replace("-","");								
				if (sKeyToUse.Length==33 && sKeyToUse[0]=='O')
				{					
					bIsOEM = true;
					sKeyToUse = sKeyToUse.Substring(1);
				}								
				if (MainForm.ReadKey(sKeyToUse,
							out ExpireDate,
							out Version,
							out Type,
							out MaxClients,
							out MaxDaysPerClient,
							out TimeIssued,
							out StartTime
							))
				{							
					// Codes that decode but fail this version, type or client-count test fall
					// through with no message.
					if (Version == 64 && Type == 2 && MaxClients >= 0)
					{													
						string sMachineKeyToCheck;
						try
						{
							sMachineKeyToCheck = Environment.MachineName+" ";
						}
						catch
						{
							sMachineKeyToCheck = "unknown ";
						}
						try
						{
							System.Net.IPHostEntry IPHost = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
							foreach (System.Net.IPAddress IP in IPHost.AddressList)
							{
								if (IP.AddressFamily.ToString() == System.Net.Sockets.AddressFamily.InterNetwork.ToString())
								{
									sMachineKeyToCheck += IP.ToString() + " ";
								}
							}
						}
						catch
						{
							sMachineKeyToCheck += "unknown";
						}
						
						// Keeps the plain processor id, because sMachineKey is about to be
						// replaced by its encrypted form. The machine key in the reply is
						// decrypted and compared against this plain value.
						string sMachineKeyAfter = sMachineKey;
						sMachineKey = KeyProtector.EncryptString(sMachineKey);
						sMachineKeyToCheck = KeyProtector.EncryptString(sMachineKeyToCheck);
						string sURL = String.Format("http://{0}/activate.aspx?Key={1}&MachineKey={2}&AMachineKey2={3}",
														"activate.example",
														System.Web.HttpUtility.UrlEncode(sKeyToUse),
														System.Web.HttpUtility.UrlEncode(sMachineKey),
														System.Web.HttpUtility.UrlEncode(sMachineKeyToCheck)							
													);											
						string sReceived = "";
						// OEM codes skip the network request; the short-circuit leaves sReceived
						// to be produced locally below.
						if (bIsOEM || MainForm.TryDownloadFirstLine(sURL, false, null, null, null, null, out sReceived))
						{
							if (bIsOEM)
							{
								sReceived = MainForm.EncryptActivationPayload(sKeyToUse, sMachineKey);
							}
							// If the decrypted reply does not parse, the handler ends without a
							// message and the dialog stays open.
							string sReceivedPlain = ActivationCrypto.GetPlainText(sReceived);
							string sReceivedField;
							string sReceivedMachineKey; 
							string sReceivedStatus; 
							string sReceivedMessage;
							if (MainForm.TryParseActivationData(sReceivedPlain, out sReceivedField, out sReceivedMachineKey, out sReceivedStatus, out sReceivedMessage))
							{
								ServerResponse = sReceived;
								if (sReceivedStatus != "SUCCESS")
								{
									MessageBox.Show("Activation failed: "+sReceivedMessage, "Error:", 
										MessageBoxButtons.OK, MessageBoxIcon.Hand);
									return;
								}
								else if (sReceivedMachineKey!=null && KeyProtector.DecryptString(sReceivedMachineKey) == sMachineKeyAfter)
								{
									LicenseCode = LicenseCodeTextBox.Text.Trim();
									this.DialogResult = System.Windows.Forms.DialogResult.OK;
									MessageBox.Show("Activation was successful!", "Success", 
											MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
									Close();
									return;
								}
								else
								{
									MessageBox.Show("Activation failed: Error code 71", "Error:", 
										MessageBoxButtons.OK, MessageBoxIcon.Hand);
									return;
								}
							}						
						}												
					}				
				}
				else
				{
					MessageBox.Show("Please enter a valid license code", "Error:", 
							MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
	
			}
			else
			{
				MessageBox.Show("Please enter a valid license code", "Error:", 
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}		
		}
	}
}
