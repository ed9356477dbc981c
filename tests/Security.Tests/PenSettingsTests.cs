/*
 * Exercises SmtpSettingsDialog, the Advanced settings dialog, in the free and full editions. Open
 * sets the global AppStartup.IsFullVersion before building the dialog, then shows it modelessly so
 * tests can set controls and press buttons directly. Messages runs an action through WithWindows
 * from PenAppTests. It hands each reported window to MessageText, records the text of each one
 * that has a message and closes that window. The schedule test also hosts the scheduler settings
 * control and sets the scheduled job's name and parameters through CScheduledTaskMaster.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using EllaVanLib.TaskScheduler;
using PENLib;
using Xunit;
using static Security.Tests.PenAppTests;

namespace Security.Tests
{
    /// <summary>
    /// The Advanced dialog that pen.exe's settings window opens.
    /// </summary>
    [Collection("GUI")]
    public class PenSettingsTests
    {
        private static SmtpSettingsDialog Open(CTaskInfo task, bool fullVersion)
        {
            // The edition flag is global and set before the dialog is built, so the dialog is
            // constructed under the edition chosen here.
            AppStartup.IsFullVersion = fullVersion;
            var dialog = new SmtpSettingsDialog(task, new PictureBox());
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Runs act and returns the texts of the message boxes it showed, closing each.
        /// </summary>
        private static List<string> Messages(Action act)
        {
            var texts = new List<string>();
            WithWindows(f =>
            {
                string text = MessageText(f);
                if (text != null) { texts.Add(text); f.Close(); }
            }, act);
            return texts;
        }

        [Fact]
        public void Ok_WritesTheSettingsBackIntoTheTask()
        {
            var task = CTaskInfo.GetDefault();
            SmtpSettingsDialog dialog = Open(task, false);
            Find<CheckBox>(dialog, "cbFilterByAccountName").Checked = true;
            // Empty entries between separators are dropped: a*;;b; becomes a* and b.
            Find<TextBox>(dialog, "tbWildcardsByAccountName").Text = "a*;;b;";
            Find<CheckBox>(dialog, "checkBoxIgnoreUsersWithoutEmail").Checked = true;

            // OK copies the controls into the task and hides the dialog.
            Find<Button>(dialog, "cmdOK").PerformClick();

            Assert.True(task.BFilterByAccountName);
            Assert.True(task.BIgnoreUsersWithoutEmails);
            Assert.Equal(new[] { "a*", "b" }, task.LstUsersWildcards.ToArray());
            Assert.False(dialog.Visible);
        }

        [Fact]
        public void FreeEdition_AuthenticationAndTemplates_ShowTheFeatureMessageAndLockTheirControls()
        {
            var task = CTaskInfo.GetDefault();
            // The commercial controls start enabled; in the free edition, trying either one clears
            // this flag in the task.
            task.BCommercialControlsEnabled = true;
            SmtpSettingsDialog dialog = Open(task, false);
            var auth = Find<CheckBox>(dialog, "chkSmtpAuthUse");
            var templates = Find<Button>(dialog, "buttEmailTemplates");

            // Checking authentication and clicking Templates each show the feature message once.
            // Afterwards, authentication is unchecked and both controls are disabled.
            List<string> shown = Messages(() => auth.Checked = true);
            shown.AddRange(Messages(() => templates.PerformClick()));

            Assert.Equal(new[] { DialogMessages.FeatureMessage(), DialogMessages.FeatureMessage() }, shown);
            Assert.False(auth.Checked);
            Assert.False(auth.Enabled);
            Assert.False(templates.Enabled);
            Assert.False(task.BCommercialControlsEnabled);
            dialog.Close();
        }

        [Fact]
        public void Ok_WithAnEmptyUserName_WarnsAndKeepsTheDialogAndTheTask()
        {
            var task = CTaskInfo.GetDefault();
            task.BCommercialControlsEnabled = true;
            SmtpSettingsDialog dialog = Open(task, true);
            Find<CheckBox>(dialog, "chkSmtpAuthUse").Checked = true;
            // A user name of only spaces counts as empty.
            Find<TextBox>(dialog, "txtSmtpUserName").Text = "  ";

            List<string> shown = Messages(() => Find<Button>(dialog, "cmdOK").PerformClick());

            Assert.Equal(new[] { CLocalization.SIGN_IN_USERNAME_REQUIRED }, shown);
            // The warning leaves SmtpAuth unset in the task and keeps the dialog open.
            Assert.False(task.SmtpAuth);
            Assert.True(dialog.Visible);
            dialog.Close();
            // Puts the global edition flag back to the free edition for later tests.
            AppStartup.IsFullVersion = false;
        }

        [Fact]
        public void ScheduleButton_ShowsTheTasksPages_OrWarnsWhenThereIsNoTask()
        {
            using (new TempDataHome())
            {
                SmtpSettingsDialog dialog = Open(CTaskInfo.GetDefault(), false);
                // The handler is private, so it is invoked by reflection with a null sender.
                MethodInfo click = typeof(SmtpSettingsDialog).GetMethod("btnTemplate_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                CScheduledTaskMaster.SetJobName(@"\Pen_Schedule");

                var host = new Form();
                var control = new sessioninterfaces.Controls.AdvancedSMTPSettingsControl();
                host.Controls.Add(control);
                host.Show();

                // With no scheduled task yet, the dialog's click shows the feature help message,
                // and the control's m_Config_Button shows a message mentioning Task Scheduler.
                List<string> shown = Messages(() => click.Invoke(dialog, new object[] { null, EventArgs.Empty }));
                shown.AddRange(Messages(() => Find<Button>(control, "m_Config_Button").PerformClick()));
                Assert.Equal(DialogMessages.FeatureHelpMessage(), shown[0]);
                Assert.Contains("Task Scheduler", shown[1]);
                host.Close();

                // Once command-line parameters are set, the click opens the Scheduled task window,
                // whose textParameters box shows them.
                CScheduledTaskMaster.SetCmdLineParameters("-profile=corp.example");
                string pages = null;
                WithWindows(f =>
                {
                    if (f.Text != "Scheduled task") return;
                    pages = f.Controls.Find("textParameters", true)[0].Text;
                    f.Close();
                }, () => click.Invoke(dialog, new object[] { null, EventArgs.Empty }));
                Assert.Equal("-profile=corp.example", pages);
                dialog.Close();
            }
        }
    }
}
