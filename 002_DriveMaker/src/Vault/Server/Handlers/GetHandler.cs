/*
 * Streams a stored document into the HTTP response for GET requests. The target is resolved
 * through its parent collection, and anything that is not an IDriveDocument, such as a folder,
 * yields NotFoundException. The response length comes from the document's Size, and the body is
 * copied in chunks of up to 4 MiB through the document's ReadChunk, so any decryption happens
 * chunk by chunk. The source stream is always closed in the finally block, but the response is
 * closed only after a successful copy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Vault.Server.Adapters;
using Vault.Server.Exceptions;
using Vault.Server.Stores;

namespace Vault.Server.Handlers
{
    /// <summary>Handler for GET requests.</summary>
    internal sealed class GetHandler : HandlerBase, IRequestHandler
    {
        public IEnumerable<string> Names { get { return new[] { "GET" }; } }

        public void ProcessRequest(RequestContext requestContext, HttpContextAdapter context, StoreRoot storeRoot, string path)
        {
            var collection = GetParentCollection(requestContext, storeRoot, path);
            var item = GetItem(collection, path);

            var contentResource = item as IDriveDocument;
            if (contentResource == null) throw new NotFoundException();

            long length = contentResource.Size;
            // An empty document is answered as 200 with zero length; both later length > 0
            // branches are skipped, so no stream is opened.
            if (length == 0)
            {
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                context.Response.ContentLength64 = 0;
            }

            long totalbytesread = 0;
            const int buflen = 4 * 1024 * 1024;
            var buf = new byte[buflen];

            //Use try finally to gracefully clean up upon exceptions.
            System.IO.Stream stream = null;
            try
            {
                if (length > 0)
                {
                    context.Response.ContentLength64 = length;
                    stream = contentResource.OpenRead();
                }
                if (length > 0)
                {
                    int read = 0;

                    requestContext.Logger?.Log("Beginning download...");
                    // Each read asks for at most the bytes still owed, e.g. a 5 MiB file is read
                    // as 4 MiB then 1 MiB; the loop ends once Size bytes are written or a read
                    // returns 0.
                    while (length - totalbytesread > 0 && (read = contentResource.ReadChunk(stream, buf, (int)Math.Min(length - totalbytesread, buf.Length))) > 0)
                    {
                        string msg = "Download @ " + DriveMaker.SizeFormatter.FormatSize(totalbytesread + read) + "...";
                        if (requestContext.Logger != null)
                            if (totalbytesread % (1024 * 1024) == 0) requestContext.Logger.Log(msg);
                        if (totalbytesread >= length) break;
                        // Clamps a chunk that would run past Size so no more than ContentLength64
                        // bytes are written.
                        if ((read + totalbytesread) > length)
                            read = (int)(length - totalbytesread);
                        if (read <= 0)
                            break;
                        context.Response.OutputStream.Write(buf, 0, read);
                        totalbytesread += read;
                    }
                    requestContext.Logger?.Log("Download finished");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                try
                {
                     if (stream != null)
                     {
                        stream.Close();
                        stream.Dispose();
                     }
                }
                catch { }
            }
            context.Response.Close();
        }
    }
}
