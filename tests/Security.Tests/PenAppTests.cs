using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using EllaVanLib.TaskScheduler;
using Microsoft.Win32;
using PENLib;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// pen.exe's jobs, run as its users run them: in this process through AppStartup.Main where a
    /// window must be closed, otherwise as its own process. Tasks and profiles go to a temporary
    /// data folder (XDG_DATA_HOME), traces to a temporary folder.
    /// </summary>
    [Collection("GUI")]
    public class PenAppTests : TempDataHome
    {
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Where pen.exe's Main, run in this process, writes the templates: beside the test host.
        /// </summary>
        private static readonly string HostDir = Path.GetDirectoryName(Application.ExecutablePath);

        public PenAppTests()
        {
            TaskForm.bQuiet = false;
        }

        private sealed class Capture : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        /// <summary>
        /// Runs act; meanwhile every open window is handed to onWindow, which closes those it knows.
        /// </summary>
        internal static void WithWindows(Action<Form> onWindow, Action act)
        {
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    onWindow(f);
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// The text of a message box (Mono's MessageBoxForm), or null for another window.
        /// </summary>
        internal static string MessageText(Form f)
        {
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text == null ? null : (string)text.GetValue(f);
        }

        /// <summary>
        /// Runs pen.exe's Main here; every open window is handed to onWindow, which closes it.
        /// </summary>
        internal static int RunMain(Action<Form> onWindow, out string trace, params string[] args)
        {
            var capture = new Capture();
            int code = 0;
            Trace.Listeners.Add(capture);
            try
            {
                MethodInfo main = typeof(AppStartup).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                WithWindows(onWindow, () => code = (int)main.Invoke(null, new object[] { args }));
                return code;
            }
            finally
            {
                Trace.Listeners.Remove(capture);
                trace = capture.Text.ToString();
            }
        }

        /// <summary>
        /// Runs pen.exe as its own process and returns its exit code and the trace file it wrote.
        /// </summary>
        private int RunPen(out string trace, params string[] args)
        {
            string tmp = Path.Combine(dataHome, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            var psi = new ProcessStartInfo("mono", "pen.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = BinDir,
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            using (Process p = Process.Start(psi))
            {
                bool exited = p.WaitForExit(60000);
                if (!exited) p.Kill();
                Assert.True(exited, "pen.exe did not exit");
                string log = Path.Combine(tmp, "pen.log");
                trace = File.Exists(log) ? File.ReadAllText(log) : string.Empty;
                return p.ExitCode;
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void NoArgument_WritesTemplatesAndOpensTaskFormOnDefaults()
        {
            CTaskInfo defaults = CTaskInfo.GetDefault();
            string templates = Templates(HostDir, Shared_Methods.ConvertNormalToEncodedManObjName(defaults.StrDomainName));
            string domainShown = null, adminsShown = null;
            int code = RunMain(f =>
            {
                domainShown = Find<TextBox>(f, "txtDomain").Text;
                adminsShown = Find<TextBox>(f, "txtAdmins").Text;
                f.Close();
            }, out string trace);

            Assert.Equal(0, code);
            Assert.Equal(defaults.StrDomainName, domainShown);
            Assert.Equal(defaults.SmtpUserFrom, adminsShown);
            Assert.Equal(11, Directory.GetFiles(templates).Length);
            Assert.Contains("%Login%", File.ReadAllText(Path.Combine(templates, "userreporttemplate0_default.html")));
        }

        [Fact]
        public void ViewSettings_ShowsNMCEnterpriseAndExitsWith1WhenClosed()
        {
            string label = null;
            int code = RunMain(f =>
            {
                label = Find<Label>(f, "label1").Text;
                Find<Button>(f, "button1").PerformClick();
            }, out string trace, "/viewsettings");

            Assert.Equal(1, code);
            Assert.False(string.IsNullOrEmpty(label));
        }

        [Fact]
        public void CommandLineRun_ParsesTheTaskAndStopsAtTheFirstHiddenString()
        {
            string templates = Templates(BinDir, "corp.example");
            int code = RunPen(out string trace, "-DomainName=corp.example", "-SmtpSrv=localhost", "-port=25",
                "-SmtpUserF=pen@corp.example", "-nuser=true", "-UsrEx=14,14,7,3", "-nap=true",
                "-Admins=admin@corp.example", "-AdmmEx=14");

            Assert.Equal(0, code);
            Assert.Contains("StrDomainName: [corp.example", trace);
            Assert.Contains("SmtpPort: [25", trace);
            Assert.Contains("Begin process of making session", trace);
            Assert.Contains("StringDecoder.DecodeString", trace);
            Assert.True(File.Exists(Path.Combine(templates, "admin_default.html")));
        }

        [Fact]
        public void CommandLineRun_WithABadArgument_LogsTheErrorAndRunsNothing()
        {
            int code = RunPen(out string trace, "oops");

            Assert.Equal(0, code);
            Assert.Contains("Bad command-line arguments", trace);
            Assert.DoesNotContain("Begin process of making session", trace);
        }

        [Fact]
        public void FullEdition_LicenceRefused_ExitsWith0WithoutWindowOrRun()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NetWrix\Pen");
            key.SetValue("Edition", "Full");
            key.SetValue("NotifyEmailType", "smtp");
            key.Flush();
            try
            {
                int code = RunPen(out string trace);

                Assert.Equal(0, code);
                Assert.Contains("licenseExpired True", trace);
                Assert.DoesNotContain("License is valid", trace);

                // The full edition reads the notification e-mail type from the product's key.
                RunMain(f => f.Close(), out trace);
                Assert.Equal("smtp", PENLib.Program.StrNotifyEmailType);
            }
            finally
            {
                PENLib.Program.StrNotifyEmailType = string.Empty;
                key.DeleteValue("NotifyEmailType");
                key.DeleteValue("Edition");
                key.Close();
            }
        }

        [Fact]
        public void Save_WritesProfileAndTask_AndPenShowsThemWhenOpenedAgain()
        {
            CScheduledTaskMaster.SetJobName("Pen");
            var form = new TaskForm(CTaskInfo.GetDefault());
            form.Show();
            Find<TextBox>(form, "txtDomain").Text = "saved.example";
            Find<TextBox>(form, "txtPort").Text = "70000";
            Find<TextBox>(form, "txtUserDays1").Text = "9";
            form.Save();
            form.Close();

            CScheduledTaskMaster.SetJobName(@"\Pen_Schedule");
            Assert.Equal("-profile=saved.example", CScheduledTaskMaster.GetCmdLineParameters());
            CTaskInfo stored = CTaskInfo.LoadTaskInfo(Path.Combine(EllaVanLib.HelperFunc.GetConsoleDefaultPath(), "saved.example"));
            Assert.Equal(65535, stored.SmtpPort);
            Assert.Equal(9, stored.NDayExpPeriodNotify[1]);

            string domainShown = null, portShown = null;
            Templates(HostDir, "saved.example");
            RunMain(f =>
            {
                domainShown = Find<TextBox>(f, "txtDomain").Text;
                portShown = Find<TextBox>(f, "txtPort").Text;
                f.Close();
            }, out string trace);
            Assert.Equal("saved.example", domainShown);
            Assert.Equal("65535", portShown);
        }

        [Fact]
        public void ProfileRun_LoadsTheSavedSettingsAndStartsTheRun()
        {
            var task = CTaskInfo.GetDefault();
            task.StrDomainName = "profile.example";
            task.SmtpPort = 2525;
            task.StoreTaskInfo(Path.Combine(EllaVanLib.HelperFunc.GetConsoleDefaultPath(), "profile.example"));
            Templates(BinDir, "profile.example");
            int code = RunPen(out string trace, "-profile=profile.example");

            Assert.Equal(0, code);
            Assert.Contains("SmtpPort: [2525", trace);
            Assert.Contains("StringDecoder.DecodeString", trace);
        }

        [Fact]
        public void ScheduledRun_FindsTheTargetsTaskRunsQuietlyAndFails_AndAMissingTargetExitsBeforeTheLicence()
        {
            var task = CTaskInfo.GetDefault();
            task.StrDomainName = "sched.example";
            task.StoreTaskInfo(Path.Combine(EllaVanLib.HelperFunc.GetConsoleDefaultPath(), "sched.example"));
            CScheduledTaskMaster.SetJobName(@"\Pen_sched.example_Schedule");
            CScheduledTaskMaster.SetCmdLineParameters("-profile=sched.example");
            Templates(BinDir, "sched.example");
            int code = RunPen(out string trace, "/run", "-profile=sched.example", "sched.example");
            Assert.Equal(1, code);
            Assert.Contains("Task in schedule", trace);
            Assert.Contains("StringDecoder.DecodeString", trace);

            code = RunPen(out trace, "/run", "-profile=sched.example", "other.example");
            Assert.Equal(1, code);
            Assert.DoesNotContain("licenseExpired", trace);
            Assert.DoesNotContain("Task in schedule", trace);
        }

        [Fact]
        public void QuietTaskForm_RunsTheNotificationWithoutAWindowAndRecordsTheFailure()
        {
            TaskForm.bQuiet = true;
            var task = CTaskInfo.GetDefault();
            task.StrDomainName = "quiet.example";

            var form = new TaskForm(task);

            Assert.True(form.frmFailed);
            Assert.False(form.Visible);
        }
    }
}
