/*
 * Supplies the root folder of a remote store: each read of Root builds a new RemoteFolder at "/"
 * with no parent, over the shared RemoteFileSystem and a blank entry tied to its current session.
 */
namespace Server.Remote.FileSystem
{
    using System.Runtime.CompilerServices;
    using ErrorLogging;
    using IStoreProvider = StoreRoot;
    using IFolder = IDriveCollection;
    using RemoteEntry = DriveMaker.DriveEntryInfo;

    public sealed class RootProvider : IStoreProvider
    {
        private RemoteFileSystem fileSystem;
        private string rootPath;

        public RootProvider(RemoteFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
            this.rootPath = "/";
        }

        public IFolder Root
        {
            get
            {
                RemoteEntry entry = new RemoteEntry(this.fileSystem.Session);
                return new Vault.Server.Stores.RemoteFolder(null, this.fileSystem, this.rootPath, entry);
            }
        }
    }
}
