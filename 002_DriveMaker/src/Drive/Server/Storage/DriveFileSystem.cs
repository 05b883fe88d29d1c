using DriveMaker;
using DriveSession = Host.Server.Storage.Remote.StorageProvider;
using DriveFolder = Host.Server.Storage.Remote.DriveFolder;
using FileSystemBase = StoreRoot;
using IDriveResource = IDriveCollection;
namespace Drive.Server.Storage
{
	public sealed class DriveFileSystem : FileSystemBase
	{
		private DriveSession settings = null;
		private string rootPath = "/";
		public DriveFileSystem(DriveSession settings)
		{
			this.settings = settings;
		}
		public void Initialize()
		{

		}
		/// <summary>
		/// Each get builds a new folder object for "/" over a blank entry.
		/// </summary>
		public IDriveResource Root
		{
			get
			{
				var g = new DriveMaker.DriveEntryInfo(this.settings.Client);
				return new DriveFolder(null, settings, this.rootPath, g);
			}
		}
	}
}
