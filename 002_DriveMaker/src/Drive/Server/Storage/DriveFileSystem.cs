/*
 * Exposes a storage root: each read of Root builds a new folder object for the path "/" with a
 * fresh entry made from the session's client, so no root object is kept between reads.
 */
using DriveMaker;
using DriveSession = Host.Server.Storage.Remote.StorageProvider;
using FileSystemBase = StoreRoot;
using IDriveResource = IDriveCollection;
namespace Drive.Server.Storage
{
	using DriveFolder = Host.Server.Storage.Remote.DriveFolder;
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
		public IDriveResource Root
		{
			get
			{
				var entry = new DriveMaker.DriveEntryInfo(this.settings.Client);
				return new DriveFolder(null, settings, this.rootPath, entry);
			}
		}
	}
}
