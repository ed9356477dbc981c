/*
 * Helpers that open an event log file in an external viewer and build filter display names. The
 * nested class only carries report settings as public fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;


namespace sessioninterfaces
{
    public class ELM_Methods
    {
        public class QuietReporingFile
        {
            public string MO_name= string.Empty;
            public DateTime start_date;
            public DateTime end_date;
            public string ReportPath = string.Empty;
            public string eventlog = string.Empty;
            public string compname = string.Empty;
        }

        public static void RunELMReportFileViewer(string strEvtFile)
        {
            // Double quotes are removed so the path cannot end the quoted -evtx argument early. A
            // null path becomes an empty one.
            string strSafeFile = (strEvtFile ?? string.Empty).Replace("\"", string.Empty);
            string str_params = @" -evtx ""^(strEvtFile)^""".Replace("^(strEvtFile)^", strSafeFile);


            // When the major OS version is below 6, a warning is shown and no viewer starts.
            if (Environment.OSVersion.Version.Major < 6)
            {
                str_params = string.Empty;
                MessageBox.Show(LabelResources.GetLabelText(), StringResources.ResourceText23(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            
            Process.Start(@"""EventLogExpert.exe""", str_params);

        }

        public static string GetNativeFilterName(ELMSubProducts subprod)
        {
            string strName = @"Ellavan Eventlog Manager {0} Filter";
            // The first two characters of the enum member name are dropped and the rest is
            // trimmed, so the name needs at least two characters.
            strName = string.Format(strName, subprod.ToString().Remove(0, 2).Trim());
            return strName;
        }
    }
}
