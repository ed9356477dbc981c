/*
 * Runs an external report generator and reports its progress through a status event. Initialize
 * stores the report path and a call string taken from the provider data. Run deletes any earlier
 * report, starts autorun.exe from the product directory with both values in its arguments, waits
 * for it, and sets the final status from its exit code and whether the report file now exists.
 * Status returns the last value Run recorded, and each change Run makes is also sent to
 * OnChangeStatus subscribers.
 */
using System;
using System.IO;
using System.Diagnostics;
using EllaVanLib;
using sessioninterfaces;

namespace PENLib
{
    /// <summary>
    /// Creates report upon session status numbers.
    /// </summary>
    public class ReportCreator : IChangeReporterSessionReportRunner
    {
        public delegate void ReportRunnerProgressStatusEvent(SessionReportRunnerStatus status);

        string m_strCallString;
        string m_strReportPath;
        string m_strErrorText = string.Empty;
        /// <summary>
        /// Starts as Failed, so Status reads Failed before any Run.
        /// </summary>
        SessionReportRunnerStatus m_lastrunnerstatus = SessionReportRunnerStatus.rsFailed;
        ReportRunnerProgressStatusEvent m_changestatusevent;
        public ReportCreator()
        {
        }

        public void Initialize(IChangeReporterSession firstSession,
            IChangeReporterSession secondSession,
            string strReportFilePath,
            DateTime fromInterval, DateTime toInterval, object providerInnerData) {
            // "as" yields null when the provider data is not a string; string concatenation then
            // treats the call string as empty in the arguments.
            m_strCallString = providerInnerData as string;
            m_strReportPath = strReportFilePath;
        }

        public string errorText {
            get {
                return m_strErrorText;
            }
            set {
                m_strErrorText = value;
            }
        }

        /// <summary>
        /// Runs autorun.exe synchronously and reports Running, then Stopped on a cancel, or
        /// Completed or Failed depending on whether the report file appeared.
        /// </summary>
        public void Run()
        {
            try {
                // Deleting first means the existence check after the process ends sees only a file
                // this run produced.
                if (File.Exists(m_strReportPath))
                    File.Delete(m_strReportPath);

                m_lastrunnerstatus = SessionReportRunnerStatus.rsRunning;
                if (m_changestatusevent != null)
                    m_changestatusevent(this.Status);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.WorkingDirectory = HelperFunc.GetPath(Program.Productcode);
                // Every backslash is doubled, e.g. "D:\r\out.xls" becomes "D:\\r\\out.xls" in the
                // arguments.
                string strPathFinished = m_strReportPath.Replace("\\", "\\\\");
                psi.FileName = "autorun.exe";
                // The two parts are joined with no separator, so the product path must end in one
                // for the file to be found; the exception lands in the catch below and gives
                // Failed with that resource message.
                if (!File.Exists(psi.WorkingDirectory + psi.FileName))
                    throw new Exception(Resources2.GetResourceString23());

                // With the path above and call string "x" the arguments read "/r
                // D:\\r\\out.xls\x".
                psi.Arguments = @"/r " + strPathFinished + "\\" + m_strCallString;

                psi.CreateNoWindow = true;
                // With shell execute on, WorkingDirectory is where autorun.exe is looked for,
                // which matches the existence check above.
                psi.UseShellExecute = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                using (Process currentprocess = Process.Start(psi)) {
                    // Blocks the calling thread until the generator exits, so Run returns only
                    // after the final status is set.
                    currentprocess.WaitForExit();
                    // Exit code 1 is a cancel: the status becomes Stopped, as Stop reports it.
                    if (currentprocess.ExitCode == 1) { //cancel
                        m_lastrunnerstatus = SessionReportRunnerStatus.rsStopped;
                        if (m_changestatusevent != null)
                            m_changestatusevent(this.Status);
                        return;
                    }
                }

                // Any exit code other than 1 counts as success provided the report file exists.
                if (File.Exists(m_strReportPath)) {
                    m_lastrunnerstatus = SessionReportRunnerStatus.rsCompleted;
                    if (m_changestatusevent != null)
                        m_changestatusevent(this.Status);
                } else {
                    m_lastrunnerstatus = SessionReportRunnerStatus.rsFailed;
                    // Substring(3) drops the "/r " that the arguments start with.
                    m_strErrorText = "Cannot create report " + psi.Arguments.Substring(3);
                    if (m_changestatusevent != null)
                        m_changestatusevent(this.Status);
                }
            } catch (Exception ex) {
                // Every failure, including a process that cannot start, ends as Failed with the
                // exception message kept in errorText.
                m_lastrunnerstatus = SessionReportRunnerStatus.rsFailed;
                m_strErrorText = "Failed to run PEnToExcel.exe Error: " + ex.Message;
                if (m_changestatusevent != null)
                    m_changestatusevent(this.Status);
            }
        }

        /// <summary>
        /// Sends Stopped to subscribers and deletes the report file, but leaves the value Status
        /// returns unchanged.
        /// </summary>
        public void Stop()
        {
            if (m_changestatusevent != null)
                m_changestatusevent(SessionReportRunnerStatus.rsStopped);
            File.Delete(m_strReportPath);
        }

        public SessionReportRunnerStatus Status
        {
            get
            {
                return m_lastrunnerstatus;
            }
        }

        /// <summary>
        /// Explicit accessors add to and remove from the same delegate field that Run invokes.
        /// </summary>
        public event ReportRunnerProgressStatusEvent OnChangeStatus
        {
            add
            {
                m_changestatusevent += value;
            }
            remove
            {
                m_changestatusevent -= value;
            }
        }
    }
}
