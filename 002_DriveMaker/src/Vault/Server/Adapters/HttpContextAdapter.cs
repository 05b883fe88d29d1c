using System.Net;

namespace Vault.Server.Adapters
{
    /// <summary>Wraps the listener's context for the handlers.</summary>
    public class HttpContextAdapter
    {
        public HttpContextAdapter(HttpListenerContext context)
        {
            Response = context.Response;
        }

        public HttpListenerResponse Response { get; private set; }
    }
}
