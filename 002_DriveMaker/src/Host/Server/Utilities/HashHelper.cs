namespace Host.Server.Utilities
{
    /// <summary>
    /// The S3 store's name for the one hash helper (Vault.Server.Utilities.HashHelper).
    /// </summary>
    public static class HashHelper
    {
        public static string ComputeHash(string text)
        {
            return Vault.Server.Utilities.HashHelper.GetHash(text);
        }
    }
}
