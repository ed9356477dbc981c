/*
 * Const captions for the OK, Cancel and Browse buttons, plus an option to type a name by hand.
 */
namespace PENLib.Utils
{
    /// <summary>
    /// Texts of SelectOUChild.
    /// </summary>
    public static class Resource
    {
        public const string AC_TAB_CNCL = "Cancel";
        public const string STR_BROWSE = "Browse...";
        public const string STR_OK = "OK";
        public const string type_manually = "Type the name manually";
    }
}
