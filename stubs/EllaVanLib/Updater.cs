// Stand-in for the maker's EllaVanLib.Updater, which cannot be had: the update server it asks is not
// available, so no update is ever known. Only the member PENLib calls, written from its callers.
namespace EllaVanLib
{
    public static class Updater
    {
        /// <summary>
        /// The text announcing a newer version; empty, as no update is known.
        /// </summary>
        public static string GenerateUpdateInfo(string title, string productCode, string version, string code)
        {
            return string.Empty;
        }
    }
}
