/*
 * Models a server resource entry whose MIME type is always generic binary.
 */
namespace App.Server.Http.Files
{
    public class BinaryFile : ResourceEntry
    {
        /// <summary>
        /// Protected, so only derived classes can construct it.
        /// </summary>
        protected BinaryFile(ServerContext context, string name) : base(context,name)
        {
        }
        public string MimeType { get { return "application/octet-stream"; } }
    }
}
