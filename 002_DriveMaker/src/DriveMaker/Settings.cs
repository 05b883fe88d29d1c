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
			string Text = "SYNCFOLDERSETTING|"+m_SourceFolder+"|"+m_TargetFolder+
					"|SYNCFOLDERSETTING";
			return Text;
		}
		
		public static SyncFolderPair Deserialize(string text)
		{
			SyncFolderPair s = new SyncFolderPair();
			string[] Parts = text.Split('|');
			bool bInvalid = true;
			if (Parts.Length>=4)
			{			
				if (Parts[0]==Parts[Parts.Length-1] && Parts[0] == "SYNCFOLDERSETTING")
				{
					s.m_SourceFolder = Parts[1];
					s.m_TargetFolder = Parts[2];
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
		public string AccessKey = "";
		public string SecretKey = "";
		public bool UseHttps = false;
		public string BucketName = "";
		public string Region = "";
		public string ServiceUrl;
		public bool VerifyCertificates;

		public S3Settings()
		{
			
		}
		
		public S3Settings Clone()
		{
			S3Settings s = new S3Settings();
			s.AccessKey = AccessKey;
			s.SecretKey = SecretKey;
			s.UseHttps = UseHttps;
			s.BucketName = BucketName;
			s.Region = Region;
			s.ObjectPrefix = ObjectPrefix;
			s.PathStyleAddressing = PathStyleAddressing;
			s.UseServerSideEncryption = UseServerSideEncryption;
			s.ServiceUrl = ServiceUrl;
			s.VerifyCertificates = VerifyCertificates;
			s.StorageClass = StorageClass;
			s.CreateBucketIfMissing = CreateBucketIfMissing;
			return s;
		}
				
		public string Serialize()
		{
			string Text = "S3SETTING|"+AccessKey+"|"+SecretKey+"|"+
					(UseHttps?"1":"0")+"|"+
					BucketName+"|"+Region+"|"+ObjectPrefix+"|"+
					(PathStyleAddressing?"1":"0")+"|"+
					(UseServerSideEncryption?"1":"0")+"|"+ServiceUrl+"|"+(VerifyCertificates?"1":"0")+"|"+StorageClass+"|"+
					(CreateBucketIfMissing?"1":"0")+"|"+
					"S3SETTING";
			return Text;
		}
		
		public static S3Settings Deserialize(string text)
		{
			S3Settings s = new S3Settings();
			string[] Parts = text.Split('|');
			bool bInvalid = true;
			if (Parts.Length>=13)
			{			
				if (Parts[0]==Parts[Parts.Length-1] && Parts[0] == "S3SETTING")
				{
					s.AccessKey = Parts[1];
					s.SecretKey = Parts[2];
					s.UseHttps = (Parts[3] == "1");
					s.BucketName = Parts[4];
					s.Region = Parts[5];
					s.ObjectPrefix = Parts[6];
					s.PathStyleAddressing = (Parts[7] == "1");
					s.UseServerSideEncryption = (Parts[8] == "1");
					s.ServiceUrl = Parts[9];
					s.VerifyCertificates = (Parts[10] == "1");
					s.StorageClass = Parts[11];
					s.CreateBucketIfMissing = (Parts[12] == "1");
					bInvalid = (s.AccessKey=="" || s.SecretKey=="" || s.BucketName == "");
				}
			}
			if (bInvalid)
				s = null;
			return s;
		}
		public string ObjectPrefix = "";
		public bool PathStyleAddressing = true;
		public bool UseServerSideEncryption = true;
		public string StorageClass = "";
		public bool CreateBucketIfMissing = true;
	}
}
