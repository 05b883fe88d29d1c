/*
 * Serves loopback HTTP requests. One background thread accepts each request and queues it to the
 * thread pool. There, Process picks a handler by HTTP method and passes it the shared store root,
 * an adapter over the listener context and the request's absolute path. The handler table is
 * filled once in the constructor and only read afterwards, so the work items can share it. Start
 * must run before anything is served. Stop closes the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DriveMaker;
using Vault.Server.Adapters;
using Vault.Server.Exceptions;
using Vault.Server.Handlers;

namespace Vault.Server
{
    /// <summary>
    /// The local HTTP server of a connected site: serves the store on http://127.0.0.1:port/ with
    /// the GET and HEAD handlers. A method with no handler is answered 405, a ServerException with
    /// its status code, any other error with 500.
    /// </summary>
    public class LocalServer
    {
        private readonly StoreRoot storeRoot;
        private readonly SiteLogger logger;
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Method names compare ignoring case, so "get" finds the GET handler. A later handler that
        /// reports a name already taken replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, IRequestHandler> handlers = new Dictionary<string, IRequestHandler>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        public LocalServer(StoreRoot storeRoot, int port, SiteLogger logger)
        {
            this.storeRoot = storeRoot;
            this.logger = logger;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // Each handler is stored once under every name in its Names, so one handler may answer
            // several methods.
            foreach (IRequestHandler handler in new IRequestHandler[] { new GetHandler(), new HeadHandler() })
                foreach (string name in handler.Names)
                    handlers[name] = handler;
        }

        public void Start()
        {
            listener.Start();
            // A background thread does not keep the process alive after the rest of the program
            // ends.
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives. Once Stop has run it throws, and the
                // catch ends the loop instead of spinning on a dead listener.
                try { context = listener.GetContext(); }
                catch { break; }
                // context is declared inside the loop, so each queued lambda captures its own
                // request.
                ThreadPool.QueueUserWorkItem(_ => Process(context));
            }
        }

        private void Process(HttpListenerContext context)
        {
            try
            {
                IRequestHandler handler;
                // A method with no registered handler, such as DELETE, is answered 405 with an
                // empty body.
                if (!handlers.TryGetValue(context.Request.HttpMethod, out handler))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    context.Response.Close();
                    return;
                }
                handler.ProcessRequest(new RequestContext { Logger = logger }, new HttpContextAdapter(context), storeRoot, context.Request.Url.AbsolutePath);
            }
            catch (Exception ex)
            {
                // The failure is logged before the answer is written; with no logger nothing is
                // logged.
                logger?.Log(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + ex.Message);
                // Setting the status fails when the response can no longer take one, for instance
                // after the handler began sending it; the connection is then aborted.
                try
                {
                    ServerException serverException = ex as ServerException;
                    // For example, a ServerException carrying NotFound yields 404, while an
                    // IOException yields 500.
                    context.Response.StatusCode = (int)(serverException != null ? serverException.StatusCode : HttpStatusCode.InternalServerError);
                    context.Response.Close();
                }
                catch
                {
                    context.Response.Abort();
                }
            }
        }
    }
}
