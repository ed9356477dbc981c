namespace PENLib
{
    /// <summary>
    /// Names shared by the library's stores.
    /// </summary>
    public static class ConstNames
    {
        /// <summary>
        /// The folder under the product folder that holds one sessions file per managed object.
        /// </summary>
        public const string SESSIONS_ALL_DIR = "Sessions";
    }
}
