namespace PENLib
{
    /// <summary>
    /// Texts of the library's product name and session store messages.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// {0} is STR_SB_CR, {1} the product code.
        /// </summary>
        public const string STR_PRODUCT_NAME = "{0} ({1})";
        public const string STR_SB_CR = "Security";
        public const string STR_SESSION_ERROR = "Cannot read the sessions file {0}";
        public const string STR_SESSION_NOT_SAVE = "The sessions were not saved: {0}";
        public const string STR_SESSION_CANNOT_SAVE = "Cannot save the sessions";
    }
}
