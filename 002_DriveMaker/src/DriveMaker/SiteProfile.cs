/*
 * Holds one connection profile: server and protocol, credentials, drive and cache options, sync
 * folders, S3 settings, and programs to run around connection events. Clone copies every field and
 * deep-copies the sync pairs and S3 settings. Serialize and Deserialize convert to and from a
 * line-based text form by reflecting over the public fields, passing passwords through
 * KeyProtector in both directions. The logger is never written out, so CreateLogFile must be
 * called after loading to open a log at LogFilePath.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace DriveMaker
{
	public class SiteProfile
	{
		public string UserName;
		public string Password;
		public bool PassiveMode;
		public string DriveLetter;
		public string MaxFileSize = "4 GB";
		public bool NameTranscription;
		public bool EncryptFiles;
		public string DataPassword;
		public bool KeepAlive;
		public int ServerTimeZoneShiftMins;
		public ServerType Type;
		public SyncFolderPair[] SyncFolders;
		public bool RepeatSync;
		public bool RunSyncUponConnection;
		public bool SyncPropagateDeletions;
		public S3Settings S3Config;
		public bool RunProgramBeforeConnection;
		public bool RunProgramWhenConnectionFailed;
		public bool RunProgramAfterConnection;
		public bool RunProgramBeforeClosingConnection;
		public Vault.Server.Options ServerOptions;
		public bool ConnectAtStartup;

		public bool IsComplete()
		{
			// A profile is complete when it has a non-empty server address and a port from 1 to
			// 65535. The defaults (example host, port 21) already pass.
			return !String.IsNullOrEmpty(ServerAddress) && Port > 0 && Port < 65536;
		}

		/// <summary>
		/// InstanceId is copied, so a clone keeps the original's identity. ServerOptions and Logger
		/// are assigned directly rather than cloned.
		/// </summary>
		public SiteProfile Clone()
		{
			SiteProfile NewProfile = new SiteProfile();
			NewProfile.Type = Type;
			NewProfile.InstanceId = InstanceId;
			NewProfile.ServerAddress = ServerAddress;
			NewProfile.Port = Port;
			NewProfile.InternalPort = InternalPort;
			NewProfile.UserName = UserName;
			NewProfile.Password = Password;
			NewProfile.UseBinaryMode = UseBinaryMode;
			NewProfile.UseFtps = UseFtps;
			NewProfile.PassiveMode = PassiveMode;
			NewProfile.DriveLetter = DriveLetter;
			NewProfile.MaxFileSize = MaxFileSize;
			NewProfile.NameTranscription = NameTranscription;
			NewProfile.EncryptFiles = EncryptFiles;
			NewProfile.DataPassword = DataPassword;
			NewProfile.UseCache = UseCache;
			NewProfile.CacheLifetimeSecs = CacheLifetimeSecs;
			NewProfile.MaxRequestsPerSecond = MaxRequestsPerSecond;
			NewProfile.KeepAlive = KeepAlive;
			NewProfile.ConnectAtStartup = ConnectAtStartup;
			NewProfile.ServerOptions = ServerOptions;
			NewProfile.SiteName = SiteName;
			NewProfile.ServerTimeZoneShiftMins = ServerTimeZoneShiftMins;
			NewProfile.ServerCharSet = ServerCharSet;
			NewProfile.ConnectionTimeoutSecs = ConnectionTimeoutSecs;
			NewProfile.TransmissionTimeoutSecs = TransmissionTimeoutSecs;
			NewProfile.SftpPrivateKeyFile = SftpPrivateKeyFile;
			NewProfile.OpenFileExplorer = OpenFileExplorer;
			NewProfile.Logger = Logger;
			NewProfile.RepeatSync = RepeatSync;
			NewProfile.RepeatSyncMinutes = RepeatSyncMinutes;
			NewProfile.RunSyncUponConnection = RunSyncUponConnection;
			NewProfile.SyncPropagateDeletions = SyncPropagateDeletions;
			NewProfile.LogFilePath = LogFilePath;
			// Each pair is cloned so that edits to the copy leave the source untouched. A null
			// array, or a null S3Config, stays null in the copy.
			if (SyncFolders != null)
			{
				NewProfile.SyncFolders = new SyncFolderPair[SyncFolders.Length];
				for (int i = 0; i < SyncFolders.Length; i++)
				{
					NewProfile.SyncFolders[i] = SyncFolders[i].Clone();
				}
			}
			if (S3Config != null)
				NewProfile.S3Config = S3Config.Clone();
			NewProfile.RunProgramBeforeConnection = RunProgramBeforeConnection;
			NewProfile.RunBeforeProgram = RunBeforeProgram;
			NewProfile.RunProgramWhenConnectionFailed = RunProgramWhenConnectionFailed;
			NewProfile.RunWhenConnectionFailedProgram = RunWhenConnectionFailedProgram;
			NewProfile.RunProgramAfterConnection = RunProgramAfterConnection;
			NewProfile.RunAfterProgram = RunAfterProgram;
			NewProfile.RunProgramBeforeClosingConnection = RunProgramBeforeClosingConnection;
			NewProfile.RunBeforeClosingProgram = RunBeforeClosingProgram;
			return NewProfile;
		}

		/// <summary>
		/// Replaces the default logger only when a log path is set; otherwise the existing Logger
		/// is kept.
		/// </summary>
		public void CreateLogFile()
		{
			if (!String.IsNullOrEmpty(LogFilePath))
				Logger = new SiteLogger(LogFilePath);
		}

		/// <summary>
		/// One "Name=value" line per field after a "SITEPROFILE" line. S3Config and each sync pair
		/// use their own formats; both passwords are stored protected.
		/// </summary>
		public string Serialize()
		{
			string Text = "SITEPROFILE\r\n";
			// Public fields come in reflection order, which the runtime does not guarantee. The
			// format does not depend on that order, because each line names its own field and
			// Deserialize looks fields up by name.
			foreach (FieldInfo Field in typeof(SiteProfile).GetFields())
			{
				object Value = Field.GetValue(this);
				// A null password is encrypted as an empty string instead of being skipped.
				if (Field.Name == "Password" || Field.Name == "DataPassword")
					Value = KeyProtector.EncryptString((string)Value ?? "");
				if (Value is S3Settings)
					Value = ((S3Settings)Value).Serialize();
				// Each sync pair gets its own SyncFolders= line. Other values are written with
				// ToString, e.g. Port=21, UseFtps=False, Type=Ftp. Null strings, and types outside
				// this list such as Logger and ServerOptions, produce no line at all.
				if (Value is SyncFolderPair[])
				{
					foreach (SyncFolderPair Pair in (SyncFolderPair[])Value)
						Text += Field.Name + "=" + Pair.Serialize() + "\r\n";
				}
				else if (Value is string || Value is bool || Value is int || Value is Guid || Value is ServerType)
					Text += Field.Name + "=" + Value + "\r\n";
			}
			return Text;
		}

		public static SiteProfile Deserialize(string text)
		{
			SiteProfile s = new SiteProfile();
			List<SyncFolderPair> Pairs = new List<SyncFolderPair>();
			// Lines with no '=' or an unknown field name are skipped, including the SITEPROFILE
			// header. Only the first '=' splits the line, so values may themselves contain '='.
			foreach (string Line in text.Replace("\r", "").Split('\n'))
			{
				int Pos = Line.IndexOf('=');
				FieldInfo Field = Pos > 0 ? typeof(SiteProfile).GetField(Line.Substring(0, Pos)) : null;
				if (Field == null)
					continue;
				string Value = Line.Substring(Pos + 1);
				if (Field.Name == "Password" || Field.Name == "DataPassword")
					Value = KeyProtector.DecryptString(Value);
				// Repeated SyncFolders lines accumulate into one list, and pairs that fail
				// validation are dropped.
				if (Field.FieldType == typeof(SyncFolderPair[]))
				{
					SyncFolderPair Pair = SyncFolderPair.Deserialize(Value);
					if (Pair != null)
						Pairs.Add(Pair);
				}
				else if (Field.FieldType == typeof(S3Settings))
					s.S3Config = S3Settings.Deserialize(Value);
				else if (Field.FieldType == typeof(ServerType))
					s.Type = (ServerType)Enum.Parse(typeof(ServerType), Value);
				else if (Field.FieldType == typeof(Guid))
					s.InstanceId = new Guid(Value);
				else if (Field.FieldType == typeof(string) || Field.FieldType == typeof(bool) || Field.FieldType == typeof(int))
					Field.SetValue(s, Convert.ChangeType(Value, Field.FieldType));
			}
			// SyncFolders is always replaced, so a profile with no pair lines gets an empty array
			// rather than null. Fields without a line keep their constructor defaults, including a
			// fresh InstanceId. A malformed int, Guid or type name makes ChangeType, the Guid
			// constructor or Enum.Parse throw out of this method.
			s.SyncFolders = Pairs.ToArray();
			return s;
		}

		/// <summary>
		/// Every constructed profile gets a new identity; Deserialize overwrites it when the text
		/// contains one.
		/// </summary>
		public Guid InstanceId = Guid.NewGuid();
		public string ServerAddress = "ftp://example.com";
		public int Port = 21;
		public int InternalPort = 65000;
		public bool UseBinaryMode = true;
		public bool UseFtps = false;
		public bool UseCache = true;
		public int CacheLifetimeSecs = 600;
		public int MaxRequestsPerSecond = 20;
		public string SiteName = "First Site";
		public string ServerCharSet = "UTF-8";
		public int ConnectionTimeoutSecs = 60;
		public int TransmissionTimeoutSecs = 120;
		public string SftpPrivateKeyFile = "";
		public bool OpenFileExplorer = true;
		public int RepeatSyncMinutes = 5;
		public string LogFilePath = "";
		public string RunBeforeProgram = "";
		public string RunWhenConnectionFailedProgram = "";
		public string RunAfterProgram = "";
		public string RunBeforeClosingProgram = "";
		/// <summary>
		/// Starts as a logger built with a null path; CreateLogFile swaps it for one that writes to
		/// LogFilePath.
		/// </summary>
		public SiteLogger Logger = new SiteLogger(null);

		public SiteProfile()
		{
		}

		/// <summary>
		/// Stored by name, e.g. Type=Sftp, and parsed back with Enum.Parse.
		/// </summary>
		public enum ServerType
		{
			Ftp,
			Sftp,
			S3
		}
	}
    
}
