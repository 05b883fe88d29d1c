using System.Collections.Generic;
using Vault.Server.Adapters;

namespace Vault.Server.Handlers
{
    /// <summary>Answers the HTTP methods listed in Names.</summary>
    public interface IRequestHandler
    {
        IEnumerable<string> Names { get; }

        void ProcessRequest(RequestContext requestContext, HttpContextAdapter context, StoreRoot storeRoot, string path);
    }
}
