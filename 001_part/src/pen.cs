/*
 * Entry point of a Windows Forms tool that e-mails users, managers and admins about accounts from
 * a collected user list, then records each run as a saved session. Main loads registry settings
 * and checks the edition and license. Depending on the arguments it then opens a settings view, an
 * interactive TaskForm, a quiet scheduled TaskForm, or a direct run that parses the arguments into
 * a CTaskInfo and hands it to NotificationSender. NotificationSender collects users through
 * CExpPassFinder and sends every mail through one CMailer. It then turns the finder's and mailer's
 * errors into one Session, saved under a name taken from the task's OU or domain. Static
 * AppStartup fields hold the shared settings and are copied into PENLib.Program.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using EllaVanLib;
using PENLib;
using EllaVanLib.TaskScheduler;
using sessioninterfaces;
using Microsoft.Win32;

internal sealed class NotificationSender
{
    /// <summary>
    /// Settings for the run, given once in the constructor; SendNotifications and
    /// SessionProfileName both read it.
    /// </summary>
    protected CTaskInfo TaskInfo;
    /// <summary>
    /// Filled through CollectUsers' out parameter and used after the try block for manager mail. If
    /// CollectUsers throws before assigning it, the field keeps its previous value, which is null
    /// on the first call.
    /// </summary>
    private Hashtable MAdminsMngs;
    public NotificationSender(CTaskInfo taskInfo)
    {
        TaskInfo = taskInfo;
    }
    /// <summary>
    /// Manager and admin mail is sent even when user collection returns false or throws
    /// InvalidOperationException. Any other exception leaves this method, so no session is saved
    /// for that run.
    /// </summary>
    public void SendNotifications()
    {
        CEventLog.GetInstance().LogEvent(CEventLog.EventColl.LOG, DialogMessages.LStatBeginOfMakingSession());
        Trace.TraceInformation("Begin process of making session for PEN session");
        Session w_session = new Session();
        CExpPassFinder w_engine = new CExpPassFinder();
        ArrayList w_users = new ArrayList();
        ArrayList w_adminsMngs = new ArrayList();
        CMailer w_mailer = new CMailer();
        List<SUserInfo> w_userstoexpire;
        try
        {
            // A false result skips only the user mailings; the code after the try block still
            // runs.
            if (w_engine.CollectUsers(TaskInfo, ref w_users, ref w_adminsMngs, out MAdminsMngs, out w_userstoexpire))
            {
                foreach (SUserInfo w_user in w_users)
                {
                    // A null entry is only traced here; the list is passed unchanged to
                    // SendMailToUsers below.
                    if (w_user == null)
                        Trace.TraceError("Faild to send email to user {0}");
                    else
                        CEventLog.GetInstance().LogEvent(CEventLog.EventColl.LOG, 
                            String.Format(DialogMessages.LStatNotifyUserAboutPassExpWithRemainDays(), w_user.NDaysToExp, w_user.SAmAccountName));
                }
                if (AppStartup.TraceLevel > 1)
                    Trace.TraceInformation(CPENResStrings.LStatNotifyUser);

                // The third argument is null for both user mailings.
                w_mailer.SendMailToUsers(TaskInfo, w_users, null);
                w_mailer.SendMailToUsersWithExpiringAccounts(TaskInfo, w_userstoexpire, null);
                if (AppStartup.TraceLevel > 2)
                    Trace.TraceInformation(CPENResStrings.LStatEndNotify);
            }
        }
        catch (InvalidOperationException w_ex1)
        {
            // Putting the message into the mailer's error list makes the session check below
            // report a failure, even though the exception was caught.
            w_mailer.StrSentErrors.Add(w_ex1.Message);
            w_mailer.ZeroUsrNotify = false;
            Trace.TraceError(CPENResStrings.LErrWhileNotifyingUser + w_ex1);
        }
        if (AppStartup.TraceLevel > 1)
            Trace.TraceInformation(CPENResStrings.LStatNotfyingManagers);

        // These calls run whether or not user collection succeeded, each with an empty string as
        // the last argument.
        w_mailer.SendMailToManagers(TaskInfo, MAdminsMngs, string.Empty);
        w_mailer.SendMailToAdmins(TaskInfo, w_adminsMngs, string.Empty);
        if (AppStartup.TraceLevel > 2)
            Trace.TraceInformation(CPENResStrings.LStatNotfyingManagerEnd);

        // An error from the finder takes precedence: the mailer's errors are then not written into
        // the session at all.
        if (w_engine.SLastError.Length != 0)
        {
            CEventLog.GetInstance().LogEvent(CEventLog.EventColl.ERR, 
                String.Format(DialogMessages.LErrWhileTryingToGetUsers(), w_engine.SLastError));
            w_session.Result = CPENResStrings.LRepResultFail;
            w_session.Error = w_engine.SLastError;
        }
        else
        {
            // Stays true only when neither mailer check below finds a problem; only then is Result
            // set to success.
            bool w_bssuccess = true;

            if (w_mailer.LastError != string.Empty)
            {
                if (AppStartup.TraceLevel > 2)
                    Trace.TraceInformation(string.Format(CPENResStrings.LStatRepFailReason, w_mailer.LastError));

                w_session.Result = CPENResStrings.LRepResultFail;
                w_session.Error = w_mailer.LastError;
                w_bssuccess = false;
            }

            // This block runs after the LastError check, so its joined text replaces any LastError
            // already stored in session.Error.
            if (w_mailer.StrSentErrors.Count != 0)
            {
                if (AppStartup.TraceLevel > 2)
                    Trace.TraceInformation(string.Format(CPENResStrings.LStatErrWhileSendingTot, w_mailer.StrSentErrors.Count));

                string w_reporterror = string.Empty;
                // A newline is appended only when the joined text so far does not end with "."
                // Example: errors "a." and "b" give "a." (no newline), then "a.b" plus a newline.
                foreach (string w_err in w_mailer.StrSentErrors)
                {
                    w_reporterror += w_err;
                    if (!w_reporterror.EndsWith(".")) w_reporterror += Environment.NewLine;
                }
                w_session.Result = CPENResStrings.LRepResultFail;
                w_session.Error = w_reporterror;
                w_bssuccess = false;
            }
            if (w_bssuccess)
                w_session.Result = CPENResStrings.LRepResultSuccess;
        }
        if (AppStartup.TraceLevel > 2)
            Trace.TraceInformation(string.Format(CPENResStrings.LStatSavingSession, SessionProfileName()));
        // The session is added to the profile's session list before Save, so the save includes
        // this run.
        SessionManager w_manager = new SessionManager(SessionProfileName());
        w_manager.Sessions.Add(w_session);
        w_manager.Save();
        CEventLog.GetInstance().LogEvent(CEventLog.EventColl.LOG, DialogMessages.LStatEndOfMakingSession());
        Trace.TraceInformation(CPENResStrings.LStatSessionEnd);
    }
    /// <summary>
    /// For an OU task this returns the profile name when one is set, otherwise the first OU. It
    /// requires at least one OU when no profile name is given. For other tasks it returns the
    /// domain name.
    /// </summary>
    string SessionProfileName()
    {
        return TaskInfo.BisOU ? ((String.IsNullOrEmpty(TaskInfo.profilenameforsessions))?TaskInfo.LstOUs[0].ToString():TaskInfo.profilenameforsessions) : TaskInfo.StrDomainName;
    }
}

internal static class AppStartup
{
    public static bool IsInstallMode;
    public static bool IsFullVersion;
    public static LicenseHelper License;

	/// <summary>
	/// Loaded from the registry. Checks in this file compare it against 0, 1, 2 and 4, and only
	/// values above 4 turn on verbose tracing.
	/// </summary>
	internal static int TraceLevel;
    internal static string NotifyEmailType;
    /// <summary>
    /// Used for the registry subkey, the edition check, the event source and the fallback task
    /// name.
    /// </summary>
    public static string ProductCode = "Pen";
    public static string TaskNameSuffix = string.Empty;
    /// <summary>
    /// Static initializers run in text order, so ProductCode is already set when JobName copies it.
    /// </summary>
    public static string JobName = ProductCode;
    /// <summary>
    /// Default SMTP timeout, kept unless the registry supplies a value.
    /// </summary>
    internal static int SmtpTimeout = 100000;
    /// <summary>
    /// Returns 1 for the settings view, a failed scheduled-task lookup or a failed quiet form.
    /// Returns 0 otherwise, including a failed license check and any caught exception.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
		PENLib.Program.Productcode = ProductCode;

		CEventLog.SetSourceId(JobName);

		if (args == null)
        {
            args = new string[0];
        }

        // The edition is known before LoadRegistrySettings runs; it is computed again further down
        // before licensing.
        IsFullVersion = AD_Utils.IsFullVersion(ProductCode);
        LoadRegistrySettings(ProductCode);
        bool bIsManual = false;
        try
        {
            // TraceLevel comes from the registry call above, so verbose mode is set before
            // InitTracing.
            if (TraceLevel > 4)
                EllaVanLib.TraceHelper.TraceLevel = System.Diagnostics.TraceLevel.Verbose;
            EllaVanLib.TraceHelper.InitTracing();
            CScheduledTaskMaster.SetJobName(JobName);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (TraceLevel > 4)
                Trace.TraceInformation("PEN task started");
            Trace.WriteLine("Task params: ");
            foreach (string MParam in args)
            {
                Trace.Write(String.Format("Param '{0}'; ", MParam));
            }
            if (TraceLevel > 4)
                Trace.TraceInformation("Show some message");
            // Install mode is true only when the first argument equals CMD_FULL exactly.
            if (args.Length > 0)
                IsInstallMode = args[0].CompareTo(cmdParams.CMD_FULL) == 0;

            // Manual (interactive) mode applies with no arguments, in install mode, or with the
            // admin argument.
            if (args.Length == 0 || IsInstallMode ||
                args[0].Equals(cmdParams.CMD_ADMIN_STRING))
            {
                if (TraceLevel > 4)
                    Trace.TraceInformation("Run in manual mode");
                bIsManual = true;
            }
            if (TraceLevel > 4)
                Trace.TraceInformation("===============BEGIN PARSING===============");
            if ((args.Length > 0) &&
                (args[0].CompareTo(cmdParams.CMD_VIEWSETTINGS) == 0))
            {
                // The settings view runs to completion, and the process then exits with 1 without
                // licensing or task setup.
                Application.Run(new NMCEnterprise());
                return 1;
            }
            string TaskTarget = string.Empty;
            // A target is taken only from a third argument when the first is CMD_RUN; it is
            // decoded from its encoded form.
            if ((args.Length > 1) && (args[0] == cmdParams.CMD_RUN))
            {
                if (args.Length > 2)
                    TaskTarget = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(args[2]);
            }
            if (TraceLevel > 4)
                Trace.TraceInformation("CUSTOMIZE MAIL TEMPLATE");

            IScheduleTasksNames taskNames = new SheduleTaskNames();
			TaskNameSuffix = taskNames.LongTaskNameSuffix;

			if (TraceLevel > 4)
                Trace.TraceInformation("TASK SCHEDULE SETTING");
            string jobNameForSetting = null;
            List<string> taskList;
            // If the scheduled task name cannot be resolved, Main exits with 1.
            if (!sessioninterfaces.Shared_Methods.GetShedTaskRealName(bIsManual, taskNames, TaskTarget, ref jobNameForSetting, out taskList, false))
                return 1;

            if (TraceLevel > 4)
                Trace.TraceInformation("TASK SCHEDULE SETTING FINISH");
            // Outside the full edition, when no job name was found, the code looks for a task
            // named from the product code. Example: ProductCode "Pen" gives "\Pen_Schedule".
            if (!IsFullVersion && string.IsNullOrEmpty(jobNameForSetting))
            {
                ScheduledTasks w_ts = new ScheduledTasks();
                try
                {
                    List<string> w_tasksList = new List<string>(w_ts.GetTaskNames());
                    if (w_tasksList.Contains("\\" + ProductCode + "_Schedule"))
                        jobNameForSetting = "\\" + ProductCode + "_Schedule";
                }
                finally
                {
                    // The finally block disposes the scheduler even if GetTaskNames throws.
                    if (w_ts != null) w_ts.Dispose();
                }
            }
            if (!string.IsNullOrEmpty(jobNameForSetting))
                CScheduledTaskMaster.SetJobName(jobNameForSetting);
            string[] products = { ProductSubCode.PENAdvanced };
            IsFullVersion = AD_Utils.IsFullVersion(ProductCode);
            PENLib.Program.MbFullVersion = IsFullVersion;
            if (TraceLevel > 4)
                Trace.TraceInformation("Trying to verify license");

            int MProductMainVer, MProductMinorVer;
            AD_Utils.GetProductVersionByAssembly(Assembly.GetExecutingAssembly(),
                out MProductMainVer, out MProductMinorVer);
            // The license helper gets the product code, job name, sub-product list, mode, edition
            // and the assembly's major and minor version.
            License = new LicenseHelper(ProductCode, JobName,
                    products, bIsManual, IsFullVersion, MProductMainVer, MProductMinorVer);

            if (TraceLevel > 4)
                Trace.TraceInformation("Lisenser is created");
            // The license is checked only in the full edition. A failed check ends Main with 0 and
            // shows nothing.
            if (IsFullVersion)
            {
                bool bLicenseIsOk = License.CheckLicense();
                Trace.WriteLine(String.Format(@"licenseExpired {0} licenseSupportExpired {1} IsOldLicenseGeneration {2} IsEval {3}",
                        License.licenseExpired, License.licenseSupportExpired, License.IsOldLicenseGeneration, License.IsEval()));

                if (bLicenseIsOk)
                {
                    Trace.TraceInformation("License is valid!");
                }
                else
                {
                    return 0;
                }
            }
            if (TraceLevel > 4)
                Trace.TraceInformation("Try to show form");
            // License must be set before ConfigureAbout, which reads it.
            PENLib.Program.License = License;
            ConfigureAbout();
            CTaskInfo w_taskInfo = CTaskInfo.GetDefault();
            if (TraceLevel > 4)
                Trace.TraceInformation("Task Info successfully object");

            // In manual mode, the form is prefilled from the scheduled task's command line only
            // when a job name was resolved; otherwise it starts from defaults.
            if (bIsManual)
            {
                if (!String.IsNullOrEmpty(jobNameForSetting))
                    CmdLineParser.ParseParams(CScheduledTaskMaster.GetCmdLineParameters(), ref w_taskInfo);

                SetReportTemplatesValue(ref w_taskInfo);
                Trace.WriteLine(w_taskInfo);
                if (TraceLevel > 4)
                    Trace.TraceInformation("SHOW MANUAL FORM");
                Application.Run(new TaskForm(w_taskInfo));
            }
            else
            {
                if (args.Length > 0 && args[0].CompareTo(cmdParams.CMD_RUN) == 0)
                {
                    Trace.TraceInformation("Task in schedule");
                    // In args[1], "@@@" stands for a double quote. Example: @@@a b@@@ becomes "a
                    // b". This text becomes the form's target, while the task settings themselves
                    // are parsed from the scheduled task's command line.
                    string cmline = args[1];
                    cmline = cmline.Replace("@@@", "\"");
                    Trace.TraceInformation("Parametrs: " + cmline);
                    // Both static flags are set before the TaskForm is constructed, so the
                    // constructor can read them.
                    TaskForm.bQuiet = true;
                    TaskForm.taskTarget = cmline;
                    CTaskInfo w_smpTaskinfo = CTaskInfo.GetDefault();
                    CmdLineParser.ParseParams(CScheduledTaskMaster.GetCmdLineParameters(), ref w_smpTaskinfo);
                    SetReportTemplatesValue(ref w_smpTaskinfo);
                    Trace.WriteLine(w_smpTaskinfo);
                    TaskForm w_frm = new TaskForm(w_smpTaskinfo);
                    // The form is only constructed, not shown with Application.Run; its failure
                    // flag is read right away.
                    if (w_frm.frmFailed) return 1;
                }
                else
                {
                    // The direct path runs NotificationSender synchronously once the arguments
                    // parse. Bad arguments are only logged to the event log.
                    if (CmdLineParser.ParseParams(args, ref w_taskInfo))
                    {
                        SetReportTemplatesValue(ref w_taskInfo);
                        Trace.WriteLine(w_taskInfo);
                        NotificationSender w_task = new NotificationSender(w_taskInfo);
                        w_task.SendNotifications();
                    }
                    else
                    {
                        CEventLog.GetInstance().LogEvent(CEventLog.EventColl.ERR, DialogMessages.LErrBadCmdLineArgs());
                    };
                }
            }
        }
        catch (Exception w_ex)
        {
            // A message box appears only in manual mode; scheduled and direct runs only trace the
            // error.
            string msg = CPENResStrings.LErrIn + w_ex.Message + ".";
            Trace.TraceInformation(msg);
            Trace.TraceError(w_ex.ToString());
            if (bIsManual)
                MessageBox.Show(msg, DialogMessages.LErrTitle(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            if (TraceLevel > 0)
                Trace.WriteLine(CPENResStrings.LStatEndOfTask);
        }
        return 0;
    }
    public static void LoadRegistrySettings(string productKey)
    {
        // If the key is missing, every default stays and nothing is copied into PENLib.Program.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NetWrix\" + productKey))
        {
            if (key == null) return;

            object value = key.GetValue(cmdParams.KEY_SMTPTimeout);
            // The value is cast straight to int, so the code expects a DWORD value here.
            if (value != null) SmtpTimeout = (int)value;
            PENLib.Program.SMTPTimeout = SmtpTimeout;

            value = key.GetValue(cmdParams.KEY_TRACE);
            if (value != null)
                TraceLevel = (int)value;
            PENLib.Program.TraceLevel = TraceLevel;

            // The notification e-mail type is read only when IsFullVersion is already true at the time
            // of this call: Main determines the edition before it calls this.
            if (!IsFullVersion)
                return;
            try
            {
                // Errors while reading the e-mail type are swallowed. An empty value keeps the
                // previous NotifyEmailType, which is still copied into PENLib.Program.
                value = key.GetValue(cmdParams.KEY_EMAIL);

                if (value != null)
                {
                    string emailType = (string)value;
                    if (!string.IsNullOrEmpty(emailType)) NotifyEmailType = emailType;
                }
                PENLib.Program.StrNotifyEmailType = NotifyEmailType;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Needs License to be set first. productCode defaults to the Audit sub-code and is replaced by
    /// ProductName in the full edition.
    /// </summary>
    public static void ConfigureAbout()
    { 
		About.SetProductInfoByAssembly();
		About.SetProductTypeAndStatus(License);
		About.SetUrlsDefault(PENLib.Program.Hotline);
		About.SetTechSupportDefault();
		About.bShowUpdSettingsBtn = true;
		About.productCode = ProductSubCode.Audit;

		if (IsFullVersion)
            About.productCode = ProductSubCode.ProductName;

		About.SetCheckLicenseInfo(License);
    }

    /// <summary>
    /// Points every template path of the task at a folder named after the encoded target, next to
    /// the executable, and creates that folder if needed. A default template file is written only
    /// when the file does not exist, so edited templates are kept. Example: domain task "corp"
    /// gives templates\&lt;encoded corp&gt;\admin_default.html.
    /// </summary>
    private static void SetReportTemplatesValue(ref CTaskInfo pTaskInfo)
    {
        // The target uses the same rule as SessionProfileName: profile name or first OU for OU
        // tasks, otherwise the domain name.
        string target = pTaskInfo.BisOU ? ((String.IsNullOrEmpty(pTaskInfo.profilenameforsessions)) ? pTaskInfo.LstOUs[0].ToString() : pTaskInfo.profilenameforsessions) : pTaskInfo.StrDomainName;
        {
            target = Shared_Methods.ConvertNormalToEncodedManObjName(target);
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // When the directory is null, no paths are reassigned, and the existence checks below
            // use whatever paths the task already had.
            if (path != null)
            {
                path = System.IO.Path.Combine(path, "templates");
                path = System.IO.Path.Combine(path, target);
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                pTaskInfo.AdminReportTemplate = System.IO.Path.Combine(path, @"admin_default.html");
                pTaskInfo.UserReportTemplates[0] = System.IO.Path.Combine(path, @"userreporttemplate0_default.html");
                pTaskInfo.UserReportTemplates[1] = System.IO.Path.Combine(path, @"userreporttemplate1_default.html");
                pTaskInfo.UserReportTemplates[2] = System.IO.Path.Combine(path, @"userreporttemplate2_default.html");
                pTaskInfo.UserReportTemplates[3] = System.IO.Path.Combine(path, @"userpwdexpiredtemplate_default.html");
            }

            if (!System.IO.File.Exists(pTaskInfo.AdminReportTemplate))
                System.IO.File.WriteAllText(pTaskInfo.AdminReportTemplate, DialogMessages.NAdminNotifyTemplate());

            if (!System.IO.File.Exists(pTaskInfo.UserReportTemplates[0]))
                System.IO.File.WriteAllText(pTaskInfo.UserReportTemplates[0], DialogMessages.NUserNotifyTemplate());

            if (!System.IO.File.Exists(pTaskInfo.UserReportTemplates[1]))
                System.IO.File.WriteAllText(pTaskInfo.UserReportTemplates[1], DialogMessages.NUserNotifyTemplate());

            if (!System.IO.File.Exists(pTaskInfo.UserReportTemplates[2]))
                System.IO.File.WriteAllText(pTaskInfo.UserReportTemplates[2], DialogMessages.NUserNotifyTemplate());
            // The expired-password template file gets the same default text as the three user
            // templates.
            if (!System.IO.File.Exists(pTaskInfo.UserReportTemplates[3]))
                System.IO.File.WriteAllText(pTaskInfo.UserReportTemplates[3], DialogMessages.NUserNotifyTemplate());
            if (path != null)
            {
                // The SMS templates are plain .txt files and get the SMS default text.
                pTaskInfo.UserSmsReportTemplates[0] = System.IO.Path.Combine(path, @"usersmsreporttemplate0_default.txt");
                pTaskInfo.UserSmsReportTemplates[1] = System.IO.Path.Combine(path, @"usersmsreporttemplate1_default.txt");
                pTaskInfo.UserSmsReportTemplates[2] = System.IO.Path.Combine(path, @"usersmsreporttemplate2_default.txt");
                pTaskInfo.UserSmsReportTemplates[3] = System.IO.Path.Combine(path, @"usersmsreporttemplate3_default.txt");
            }
            if (!System.IO.File.Exists(pTaskInfo.UserSmsReportTemplates[0]))
                System.IO.File.WriteAllText(pTaskInfo.UserSmsReportTemplates[0], DialogMessages.NUserSmsTemplate());
            if (!System.IO.File.Exists(pTaskInfo.UserSmsReportTemplates[1]))
                System.IO.File.WriteAllText(pTaskInfo.UserSmsReportTemplates[1], DialogMessages.NUserSmsTemplate());
            if (!System.IO.File.Exists(pTaskInfo.UserSmsReportTemplates[2]))
                System.IO.File.WriteAllText(pTaskInfo.UserSmsReportTemplates[2], DialogMessages.NUserSmsTemplate());
            if (!System.IO.File.Exists(pTaskInfo.UserSmsReportTemplates[3]))
                System.IO.File.WriteAllText(pTaskInfo.UserSmsReportTemplates[3], DialogMessages.NUserSmsTemplate());
            if (path != null)
            {
                pTaskInfo.ManagerReportTemplate = System.IO.Path.Combine(path, "managerreporttemplate_default.html");
            }
            if (!System.IO.File.Exists(pTaskInfo.ManagerReportTemplate))
                System.IO.File.WriteAllText(pTaskInfo.ManagerReportTemplate, DialogMessages.NManagerNotifyTemplate());

            if (path != null)
            {
                pTaskInfo.AccountExpTemplate = System.IO.Path.Combine(path, "admin_account_expireation_notify_default.html");
            }
            if (!System.IO.File.Exists(pTaskInfo.AccountExpTemplate))
                System.IO.File.WriteAllText(pTaskInfo.AccountExpTemplate, DialogMessages.NAdminNotifyTemplateExpiration());
        }
    }

    /// <summary>
    /// Only traces the exception and whether the runtime is terminating; it does not stop
    /// termination.
    /// </summary>
    static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError("" + sender + Environment.NewLine + e.ExceptionObject);
        Trace.TraceInformation(e.IsTerminating.ToString());
    }
}

/// <summary>
/// Wraps a raw window handle so it can be passed where an IWin32Window is required.
/// </summary>
public sealed class WindowHandleProvider: IWin32Window
{
    readonly IntPtr mhandle;
	public WindowHandleProvider(IntPtr handle)
    {
        mhandle = handle;
    }
	/// <summary>
	/// Returns the handle unchanged from the constructor; it cannot be reassigned.
	/// </summary>
	public IntPtr Handle => mhandle;
}
