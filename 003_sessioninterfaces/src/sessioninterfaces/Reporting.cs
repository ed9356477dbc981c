/*
 * Builds report file paths under a per-provider subfolder, picks the report extension for a
 * provider, and opens a finished report. Files with extension ".elm" go to the ELM viewer, and
 * anything else is started by file name.
 */
namespace sessioninterfaces
{
    using System.Diagnostics;
    using System.IO;

    public class Reporting
    {
        public static string ReportFilePath(string _EllaVanChangeReporterReportFolderPath, string providerDisplayName, string reportFileName)
        {
            return ReportFilePath(_EllaVanChangeReporterReportFolderPath, providerDisplayName, reportFileName, true);
        }

        /// <summary>
        /// Produces folder/providerDisplayName/reportFileName. Only the subfolder is created, and
        /// only when createIfNotExists is true; the file itself is never created. For example,
        /// ("C:\\R", "X", "a.csv") gives "C:\\R\\X\\a.csv".
        /// </summary>
        public static string ReportFilePath(string _EllaVanChangeReporterReportFolderPath, string providerDisplayName, string reportFileName, bool createIfNotExists)
        {
            string path = Path.Combine(_EllaVanChangeReporterReportFolderPath, providerDisplayName);
            if (createIfNotExists && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, reportFileName);
            return path;
        }

        public static void ReportViewApplicationRun(string ReportFileName)
        {
            string extension = Path.GetExtension(ReportFileName);
            // The comparison is case-sensitive, so ".ELM" takes the Process branch.
            if (extension == ".elm")
            {
                ELM_Methods.RunELMReportFileViewer(ReportFileName);
            }
            else
            {
                // Disposing the Process releases only the handle object. The launched program
                // keeps running, and the call does not wait for it.
                using (Process process = new Process { StartInfo = { FileName = ReportFileName } })
                {
                    process.Start();
                }
            }
        }

        /// <summary>
        /// espEventManager gets ".elm", which ReportViewApplicationRun routes to the ELM viewer.
        /// Every other provider gets ".csv".
        /// </summary>
        public static string GetReportFileNameExtension(eSessionProvider prov_enum)
        {
            if (prov_enum == eSessionProvider.espEventManager)
            {
                return ".elm";
            }
            return ".csv";
        }
    }
}
