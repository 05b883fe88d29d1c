/*
 * Holds a site profile's sync folder pairs and S3 storage options. Each type has a field-by-field
 * Clone and a pipe-delimited text form with the same tag at both ends. Deserialize checks the part
 * count and both tags, then fills fields by position. It returns null when the frame is wrong or a
 * required value is empty, so callers must handle null.
 */
using System;

namespace DriveMaker
{
	public class SyncFolderPair
	{
		public string m_SourceFolder = "";
		public string m_TargetFolder = "";
		
		public SyncFolderPair()
		{
			
		}
		
		public SyncFolderPair Clone()
		{
			SyncFolderPair s = new SyncFolderPair();
			s.m_SourceFolder = m_SourceFolder;
			s.m_TargetFolder = m_TargetFolder;
			return s;
		}
		
		public string Serialize()
		{
			// Example: source C:\Data and target /backup serialize to
			// SYNCFOLDERSETTING|C:\Data|/backup|SYNCFOLDERSETTING.
			return "SYNCFOLDERSETTING|"+m_SourceFolder+"|"+m_TargetFolder+
					"|SYNCFOLDERSETTING";
		}
		
		public static SyncFolderPair Deserialize(string text)
		{
			SyncFolderPair s = new SyncFolderPair();
			string[] Parts = text.Split('|');
			bool bInvalid = true;
			if (Parts.Length>=4)
			{			
				// Any extra parts between the folders and the closing tag are ignored.
				if (Parts[0]==Parts[Parts.Length-1] && Parts[0] == "SYNCFOLDERSETTING")
				{
					s.m_SourceFolder = Parts[1];
					s.m_TargetFolder = Parts[2];
					// Both folders must be non-empty; otherwise the method returns null.
					bInvalid = (s.m_SourceFolder == "" || s.m_TargetFolder == "");
				}
			}
			if (bInvalid)
				s = null;
			return s;
		}
		
	}

	public class S3Settings
	{
		public string AccessKeyId = "";
		public string SecretAccessKey = "";
		public bool UseSsl = false;
		public string BucketName = "";
		public string AuthRegion = "";
		public string ServiceUrl;
		public bool VerifyCertificates;
		public string StorageType = "";
		public bool UseV4Signature = true;
		public bool PreserveFileDate;

		public S3Settings()
		{
			
		}
		
		public S3Settings Clone()
		{
			S3Settings s = new S3Settings();
			s.AccessKeyId = AccessKeyId;
			s.SecretAccessKey = SecretAccessKey;
			s.UseSsl = UseSsl;
			s.BucketName = BucketName;
			s.AuthRegion = AuthRegion;
			s.ObjectPrefix = ObjectPrefix;
			s.ForcePathStyle = ForcePathStyle;
			s.ServerSideEncryption = ServerSideEncryption;
			s.ServiceUrl = ServiceUrl;
			s.VerifyCertificates = VerifyCertificates;
			s.StorageClass = StorageClass;
			s.CreateBucketIfMissing = CreateBucketIfMissing;
			s.StorageType = StorageType;
			s.UseV4Signature = UseV4Signature;
			s.PreserveFileDate = PreserveFileDate;
			return s;
		}
				
		/// <summary>
		/// Writes 17 parts: the tag, 15 values in the order Deserialize reads them, then the tag
		/// again. Booleans are written as "1" or "0".
		/// </summary>
		public string Serialize()
		{
			return "S3SETTING|"+AccessKeyId+"|"+SecretAccessKey+"|"+
					(UseSsl?"1":"0")+"|"+
					BucketName+"|"+AuthRegion+"|"+ObjectPrefix+"|"+
					(ForcePathStyle?"1":"0")+"|"+
					(ServerSideEncryption?"1":"0")+"|"+ServiceUrl+"|"+(VerifyCertificates?"1":"0")+"|"+StorageClass+"|"+
					(CreateBucketIfMissing?"1":"0")+"|"+
					StorageType+"|"+(UseV4Signature?"1":"0")+"|"+(PreserveFileDate?"1":"0")+"|"+
					"S3SETTING";
		}
		
		public static S3Settings Deserialize(string text)
		{
			S3Settings s = new S3Settings();
			string[] Parts = text.Split('|');
			bool bInvalid = true;
			// Fewer than 13 parts means the text is too short for the first twelve values, so the
			// result is null.
			if (Parts.Length>=13)
			{			
				if (Parts[0]==Parts[Parts.Length-1] && Parts[0] == "S3SETTING")
				{
					s.AccessKeyId = Parts[1];
					s.SecretAccessKey = Parts[2];
					s.UseSsl = (Parts[3] == "1");
					s.BucketName = Parts[4];
					s.AuthRegion = Parts[5];
					s.ObjectPrefix = Parts[6];
					s.ForcePathStyle = (Parts[7] == "1");
					s.ServerSideEncryption = (Parts[8] == "1");
					s.ServiceUrl = Parts[9];
					s.VerifyCertificates = (Parts[10] == "1");
					s.StorageClass = Parts[11];
					s.CreateBucketIfMissing = (Parts[12] == "1");
					// The last three values are read only from the full 17-part form. Shorter
					// input keeps their defaults, e.g. UseV4Signature stays true.
					if (Parts.Length>=17)
					{
						s.StorageType = Parts[13];
						s.UseV4Signature = (Parts[14] == "1");
						s.PreserveFileDate = (Parts[15] == "1");
					}
					// Access key id, secret and bucket name are all required; if any is empty the
					// result is null.
					bInvalid = (s.AccessKeyId=="" || s.SecretAccessKey=="" || s.BucketName == "");
				}
			}
			if (bInvalid)
				s = null;
			return s;
		}
		public string ObjectPrefix = "";
		public bool ForcePathStyle = true;
		public bool ServerSideEncryption = true;
		public string StorageClass = "";
		public bool CreateBucketIfMissing = true;
	}
}
