using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace DriveMaker
{
	public class SiteProfile
	{
		public string UserName;
		public string Password;
		public bool UsePassiveMode;
		public string ProxyHost;
		public string ProxyUserName;
		public bool UseProxy;
		public bool ReconnectOnFailure;
		public string CertificatePath;
		public bool KeepAlive;
		public int RetryCount;
		public ServerType Kind;
		public SyncFolderPair[] SyncFolders;
		public bool DeleteRemoteFiles;
		public bool PreserveTimestamps;
		public bool VerifyChecksums;
		public S3Settings S3Settings;
		public bool CompressTransfers;
		public bool ShowNotifications;
		public bool RunAtStartup;
		public bool SkipHiddenFiles;
		public Vault.Server.Options ServerOptions;
		public bool AutoStart;

		public bool IsComplete()
		{
			return !String.IsNullOrEmpty(ServerAddress) && Port > 0 && Port < 65536;
		}

		public SiteProfile Clone()
		{
			SiteProfile NewProfile = new SiteProfile();
			NewProfile.Kind = Kind;
			NewProfile.InstanceId = InstanceId;
			NewProfile.ServerAddress = ServerAddress;
			NewProfile.Port = Port;
			NewProfile.BufferSize = BufferSize;
			NewProfile.UserName = UserName;
			NewProfile.Password = Password;
			NewProfile.UseBinaryMode = UseBinaryMode;
			NewProfile.ValidateCertificate = ValidateCertificate;
			NewProfile.UsePassiveMode = UsePassiveMode;
			NewProfile.ProxyHost = ProxyHost;
			NewProfile.ProxyUserName = ProxyUserName;
			NewProfile.UseProxy = UseProxy;
			NewProfile.ReconnectOnFailure = ReconnectOnFailure;
			NewProfile.CertificatePath = CertificatePath;
			NewProfile.KeepConnectionOpen = KeepConnectionOpen;
			NewProfile.TimeoutSeconds = TimeoutSeconds;
			NewProfile.MaxConcurrentTransfers = MaxConcurrentTransfers;
			NewProfile.KeepAlive = KeepAlive;
			NewProfile.SiteName = SiteName;
			NewProfile.RetryCount = RetryCount;
			NewProfile.TextEncoding = TextEncoding;
			NewProfile.KeepAliveIntervalSeconds = KeepAliveIntervalSeconds;
			NewProfile.ReadTimeoutSeconds = ReadTimeoutSeconds;
			NewProfile.ExcludePattern = ExcludePattern;
			NewProfile.ShowProgress = ShowProgress;
			NewProfile.Logger = Logger;
			NewProfile.DeleteRemoteFiles = DeleteRemoteFiles;
			NewProfile.ParallelUploads = ParallelUploads;
			NewProfile.PreserveTimestamps = PreserveTimestamps;
			NewProfile.VerifyChecksums = VerifyChecksums;
			NewProfile.LogFilePath = LogFilePath;
			if (SyncFolders != null)
			{
				NewProfile.SyncFolders = new SyncFolderPair[SyncFolders.Length];
				for (int i = 0; i < SyncFolders.Length; i++)
				{
					NewProfile.SyncFolders[i] = SyncFolders[i].Clone();
				}
			}
			if (S3Settings != null)
				NewProfile.S3Settings = S3Settings.Clone();
			NewProfile.CompressTransfers = CompressTransfers;
			NewProfile.LocalRootPath = LocalRootPath;
			NewProfile.ShowNotifications = ShowNotifications;
			NewProfile.RemoteRootPath = RemoteRootPath;
			NewProfile.RunAtStartup = RunAtStartup;
			NewProfile.BackupName = BackupName;
			NewProfile.SkipHiddenFiles = SkipHiddenFiles;
			NewProfile.Notes = Notes;
			return NewProfile;
		}

		public void CreateLogFile()
		{
			if (!String.IsNullOrEmpty(LogFilePath))
				Logger = new SiteLogger(LogFilePath);
		}

		public Guid InstanceId = Guid.NewGuid();
		public string ServerAddress = "ftp://example.com";
		public int Port = 21;
		public int BufferSize = 65000;
		public bool UseBinaryMode = true;
		public bool ValidateCertificate = true;
		public bool KeepConnectionOpen = true;
		public int TimeoutSeconds = 600;
		public int MaxConcurrentTransfers = 20;
		public string SiteName = "First Site";
		public string TextEncoding = "UTF-8";
		public int KeepAliveIntervalSeconds = 60;
		public int ReadTimeoutSeconds = 120;
		public string ExcludePattern = "";
		public bool ShowProgress = true;
		public int ParallelUploads = 5;
		public string LogFilePath = "";
		public string LocalRootPath = "";
		public string RemoteRootPath = "";
		public string BackupName = "";
		public string Notes = "";
		public SiteLogger Logger = new SiteLogger(null);

		public SiteProfile()
		{
		}

		public enum ServerType
		{
			Ftp,
			Sftp,
			S3
		}
	}
    
}
