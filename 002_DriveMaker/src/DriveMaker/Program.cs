/*
 * Entry point for the Windows Forms app. Main first tries to turn off the runtime's FIPS algorithm
 * policy through reflection. It then either handles a one-shot "install" command, which writes an
 * encrypted marker file to the system folder and exits, or it clears this user's leftover request
 * and response files under the roaming DriveMaker folder. In that second case it opens MainForm
 * with the raw arguments and an optional password taken from "AppPassword <value>".
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DriveMaker
{
	static class Program
	{
		/// <summary>
		/// Walks every assembly loaded in the current AppDomain and returns the first type with
		/// this full name, or null if no assembly has it.
		/// </summary>
		private static System.Type GetType( string typeName )
		{
		    foreach (System.Reflection.Assembly a in System.AppDomain.CurrentDomain.GetAssemblies())
		    {
		        System.Type tpe = a.GetType(typeName);
		        if (tpe!=null)
		        	return tpe;
		    }
		    return null;
		}
		
		/// <summary>
		/// Each of the three reflective writes has its own try block. If a field is missing,
		/// GetField returns null and SetValue then throws, so a missing field or a refused write
		/// skips only that one step.
		/// </summary>
		private static void SetPolicy()
		{
			try
			{
				System.Type Utils = GetType("System.Security.Cryptography.Utils");
            	if (Utils!=null)
            	{
	                System.Reflection.FieldInfo Info = Utils.GetField("s_fipsAlgorithmPolicy", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            		Info.SetValue(null, 0);
            	}
			}
			catch (Exception)
			{
                
            }
            try
            {
                System.Security.Cryptography.CryptoConfig CC = new System.Security.Cryptography.CryptoConfig();
                // Sets the static "have" flag to true here, and the next block sets the policy
                // flag to false. SetValue ignores the instance argument for static fields.
                System.Reflection.FieldInfo Info = CC.GetType().GetField("s_haveFipsAlgorithmPolicy"
                                         ,System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                Info.SetValue(CC, true);
            }
            catch (Exception)
            {

            }

            try
            {
                System.Security.Cryptography.CryptoConfig CC = new System.Security.Cryptography.CryptoConfig();
                System.Reflection.FieldInfo Info = CC.GetType().GetField("s_fipsAlgorithmPolicy"
                                         , System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                Info.SetValue(CC, false);
            }
            catch (Exception)
            {

            }
		}
		
		[STAThread]
		static void Main(string[] args)
		{
			SetPolicy();
			// The install command must be the exact, case-sensitive first argument. It never
			// reaches the UI, because both the success and failure paths call Environment.Exit.
			if (args != null && args.Length>=1 && args[0]=="install")
			{
				try
				{				
					string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.System);
	                	// The marker's file name is stored encrypted and is recovered through
	                	// KeyProtector at run time.
	                	FilePath = Path.Combine(FilePath, KeyProtector.DecryptString("xjFg65M1Dq1Z9C9FWAmqoA=="));
	                if (!System.IO.File.Exists(FilePath))
	                {
	                	DateTime UTC = DateTime.Now.ToUniversalTime();
						Random rand = new Random();
						string RandPass = "";
						// Appends 10,000 non-negative random ints as decimal text, so the text
						// runs to tens of thousands of characters before encryption. Random is
						// seeded from the clock, so each install writes different content.
						for (int i=0;i<10000;i++)
						{
							RandPass += rand.Next();
						}
						string Text = KeyProtector.EncryptString("sdfliNUO237dfkjb#"+UTC.Ticks+"#"+
						                               rand.Next(Int32.MaxValue)+RandPass);
	                	File.WriteAllText(FilePath, Text, System.Text.Encoding.ASCII);
	                	// Both timestamps are set to a fixed past date instead of the time of
	                	// writing.
	                	File.SetLastWriteTime(FilePath, new DateTime(2018, 09, 15));
	                	File.SetCreationTime(FilePath, new DateTime(2018, 09, 15));
	                }
	                
	            	// Exit code 0 covers both cases: the marker was written, or it was already
	            	// there. Any exception, including a failed decrypt or write, gives -1.
	            	Environment.Exit(0);				
				}
				catch
				{
					Environment.Exit(-1);
				}
			}            

			// The mask is user.domain.*.request, e.g. alice.CORP.7.request. If the folder is
			// missing, GetFiles throws and the outer catch ignores it. Each delete fails on its
			// own without stopping the rest.
			try
			{
				String FolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriveMaker");
				string FileMask = Environment.UserName+"."+Environment.UserDomainName+".*."+"request";
				string[] Files = System.IO.Directory.GetFiles(FolderPath, FileMask, SearchOption.TopDirectoryOnly);
				if (Files!=null && Files.Length>0)
				{
					for (int i=0;i<Files.Length;i++)
					{
						try
						{
							File.Delete(Files[i]);
						}
						catch
						{
							
						}
					}
				}				
			}
			catch
			{
				
			}
			
			// Same cleanup as above, this time for leftover .response files.
			try
			{
				String FolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriveMaker");
				string FileMask = Environment.UserName+"."+Environment.UserDomainName+".*."+"response";
				string[] Files = System.IO.Directory.GetFiles(FolderPath, FileMask, SearchOption.TopDirectoryOnly);
				if (Files!=null && Files.Length>0)
				{
					for (int i=0;i<Files.Length;i++)
					{
						try
						{
							File.Delete(Files[i]);
						}
						catch
						{
							
						}
					}
				}				
			}
			catch
			{
				
			}
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			
			
			string AppPassword = "";
			// The switch name is matched case-insensitively, but it must be the first argument and
			// the second must be non-empty. Otherwise MainForm receives an empty password.
			if (args != null && args.Length>=2 && String.Compare(args[0], "AppPassword", true)==0 && !String.IsNullOrEmpty(args[1]))
			{
				AppPassword = args[1];
			}
			Application.Run(new MainForm(args) { AppPassword = AppPassword});
		}
	}
}
