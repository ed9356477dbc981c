namespace PENLib
{
    /// <summary>
    /// Markup pieces shared by the HTML reports.
    /// </summary>
    public static class CReportStyle
    {
        /// <summary>
        /// An empty line between the parts of a report.
        /// </summary>
        public const string EMPTY_STRING = "<br>";
        /// <summary>
        /// Cell text of a user with no e-mail address.
        /// </summary>
        public const string NONE_STRING = "none";
        /// <summary>
        /// Placeholder in the template's tail text that is replaced by the domain controller's
        /// name.
        /// </summary>
        public const string PDC_STRING = "#PDC#";
    }
}
