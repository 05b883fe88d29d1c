using DriveMaker;

namespace Vault.Server.Adapters
{
    /// <summary>Per-request state handed to a handler; Logger may be null.</summary>
    public class RequestContext
    {
        public SiteLogger Logger;
    }
}
