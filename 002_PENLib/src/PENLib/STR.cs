namespace PENLib
{
    /// <summary>
    /// Texts and markup pieces of the HTML reports and of the CSV file.
    /// </summary>
    public static class STR
    {
        /// <summary>
        /// Closes the error block that STR_30706 opens.
        /// </summary>
        public const string STR_30508 = "</td></tr></table>";
        /// <summary>
        /// Start of the error page: {0} the report title, {1} the date row.
        /// </summary>
        public const string STR_30509 = "<html><body>{0}{1}</table>";
        /// <summary>
        /// Date row of the manager report: {0} the date, {1} STR_30512 or STR_30513.
        /// </summary>
        public const string STR_30510 = "<tr><td>Report on {1} generated on {0}</td></tr>";
        public const string STR_30512 = "expiring passwords and accounts";
        public const string STR_30513 = "expiring accounts";
        /// <summary>
        /// CSV delimiter used when the culture's list separator equals its decimal separator.
        /// </summary>
        public const string STR_30515 = ";";
        public const string STR_30528 = "The following accounts are about to expire:";
        public const string STR_30529 = "No accounts are about to expire.";
        /// <summary>
        /// Opens the error block of the CSV error report.
        /// </summary>
        public const string STR_30706 = "<table border=\"0\" cellspacing=\"0\" width=\"100%\"><tr><td>";
        /// <summary>
        /// CSV escape of a quote inside a value.
        /// </summary>
        public const string STR_30711 = "\"\"";
        /// <summary>
        /// {0} is the CSV file name.
        /// </summary>
        public const string STR_30712 = "The file {0} already exists and will be replaced.";
        public const string STR_30713 = "Cannot close the file ";
        /// <summary>
        /// CSV quote.
        /// </summary>
        public const string STR_30800 = "\"";
        public const string STR_30801 = ": ";
    }
}
