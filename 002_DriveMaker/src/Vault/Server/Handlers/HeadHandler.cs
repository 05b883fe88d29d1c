/*
 * Answers HEAD requests with the status and headers a GET would carry, but no body. Unlike GET it
 * accepts folders too: a folder reports length 0 and type text/html, and a document reports its
 * Size and MimeType.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Vault.Server.Adapters;
using Vault.Server.Stores;

namespace Vault.Server.Handlers
{
    /// <summary>
    /// Handler for HEAD requests.
    /// </summary>
    class HeadHandler : HandlerBase, IRequestHandler
    {
        public IEnumerable<string> Names { get { return new[] { "HEAD" }; } }

        public void ProcessRequest(RequestContext requestContext, HttpContextAdapter context, StoreRoot storeRoot, string path)
        {
            var collection = GetParentCollection(requestContext, storeRoot, path);
            var item = GetItem(collection, path);
            if (item == null) throw new Exceptions.NotFoundException();

            context.Response.StatusCode = (int)HttpStatusCode.OK;
            context.Response.StatusDescription = HttpWorkerRequest.GetStatusDescription((int)HttpStatusCode.OK);
            var document = item as IDriveDocument;
            context.Response.ContentLength64 = document != null ? document.Size : 0;
            context.Response.AppendHeader("Content-Type", document != null ? document.MimeType : "text/html");
            // The "R" format gives the RFC 1123 date form that HTTP headers use, after converting
            // to UTC.
            context.Response.AppendHeader("Last-Modified", item.ModificationDate.ToUniversalTime().ToString("R"));
            context.Response.Close();
        }
    }
}
