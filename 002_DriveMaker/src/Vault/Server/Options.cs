namespace Vault.Server
{
    /// <summary>
    /// Type of SiteProfile.ServerOptions; nothing reads a member of it.
    /// </summary>
    public class Options
    {
    }
}
