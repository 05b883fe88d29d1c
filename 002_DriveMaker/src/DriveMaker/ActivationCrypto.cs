namespace DriveMaker
{
    /// <summary>
    /// Reads an activation reply (the server's first line or the OEM payload).
    /// </summary>
    public static class ActivationCrypto
    {
        public static string GetPlainText(string text)
        {
            return KeyProtector.DecryptString(text);
        }
    }
}
