using System;
using System.Linq;
using Vault.Server.Adapters;
using Vault.Server.Exceptions;

namespace Vault.Server.Handlers
{
    /// <summary>
    /// Resolves a request path (as sent, URL-encoded) from the store's root one segment at a time
    /// with the collections' GetChild.
    /// </summary>
    public abstract class HandlerBase
    {
        private static string[] Segments(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        }

        /// <summary>The folder that holds the path's last segment; NotFoundException if a folder on the way is missing.</summary>
        protected IDriveCollection GetParentCollection(RequestContext requestContext, StoreRoot storeRoot, string path)
        {
            string[] segments = Segments(path);
            IDriveCollection collection = storeRoot.Root;
            for (int i = 0; i < segments.Length - 1; i++)
            {
                collection = collection.GetChild(segments[i]) as IDriveCollection;
                if (collection == null) throw new NotFoundException();
            }
            return collection;
        }

        /// <summary>The item named by the path's last segment in collection, or null; the collection itself for "/".</summary>
        protected IDriveItem GetItem(IDriveCollection collection, string path)
        {
            string[] segments = Segments(path);
            if (segments.Length == 0) return collection as IDriveItem;
            return collection.GetChild(segments[segments.Length - 1]);
        }
    }
}
