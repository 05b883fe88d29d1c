namespace Server.Remote.FileSystem
{
    using System.Runtime.CompilerServices;
    using ErrorLogging;

    public sealed class RootProvider : IStoreProvider
    {
        private RemoteFileSystem fileSystem;
        private string rootPath;

        /// <summary>
        /// The root always maps to the store path "/".
        /// </summary>
        public RootProvider(RemoteFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
            this.rootPath = "/";
        }

        public IFolder Root
        {
            // Each read builds a new root item with a blank entry, so no state is shared between
            // calls.
            get
            {
                RemoteEntry entry = new RemoteEntry(this.fileSystem.Session);
                return new DirectoryItem(null, this.fileSystem, this.rootPath, entry);
            }
        }
    }
}
