/*
 * Shows a pen.exe task's settings in a window built in code, or, when bQuiet is set before
 * construction, just runs the notification. The constructor copies the given CTaskInfo into the
 * controls; Save copies them back into the same object, stores it as a profile file and writes a
 * command line built from it into the scheduled task.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using PENLib;
using sessioninterfaces;

/// <summary>
/// The settings window of pen.exe. In quiet mode (a scheduled run) it shows no window: the
/// constructor runs the notification and records in frmFailed whether it failed.
/// </summary>
public sealed class TaskForm : Form
{
    /// <summary>
    /// Separates the admin addresses and the account wildcards in one text box.
    /// </summary>
    public const string DOT_COMMA = ";";
    public static bool bQuiet;
    /// <summary>
    /// The parameters the scheduled run was started with.
    /// </summary>
    public static string taskTarget;
    /// <summary>
    /// Set only in quiet mode, when sending throws; otherwise it stays false.
    /// </summary>
    public bool frmFailed;

    private readonly CTaskInfo TaskInfo;
    private TextBox txtDomain;
    private TextBox txtSmtpServer;
    private CNumericTextBox txtPort;
    private TextBox txtFrom;
    private TextBox txtAdmins;
    private CheckBox chkNotifyUsers;
    /// <summary>
    /// Four boxes, each holding one number of days before expiration.
    /// </summary>
    private CNumericTextBox[] txtUserDays;
    private CheckBox chkNotifyAdmins;
    private CNumericTextBox txtAdminDays;
    private PictureBox picSnapshot;
    private Button btnAdvanced;
    private Button btnSave;
    private Button btnClose;

    public TaskForm(CTaskInfo ti)
    {
        TaskInfo = ti;
        if (bQuiet)
        {
            try
            {
                new NotificationSender(TaskInfo).SendNotifications();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Quiet run of " + taskTarget + " failed: " + ex);
                frmFailed = true;
            }
            // Returning here skips InitializeComponent, so in quiet mode every control field stays
            // null.
            return;
        }
        InitializeComponent();
        txtDomain.Text = ti.StrDomainName;
        txtSmtpServer.Text = ti.SmtpServer;
        txtPort.Text = ti.SmtpPort.ToString();
        txtFrom.Text = ti.SmtpUserFrom;
        txtAdmins.Text = String.Join(DOT_COMMA, (string[])ti.LstAdminAddrs.ToArray(typeof(string)));
        chkNotifyUsers.Checked = ti.BNotifyUser;
        // Stored values beyond the four boxes are not shown, and missing ones show 0: stored {14,
        // 7} gives 14, 7, 0, 0.
        for (int i = 0; i < txtUserDays.Length; i++)
            txtUserDays[i].Text = i < ti.NDayExpPeriodNotify.Length ? ti.NDayExpPeriodNotify[i].ToString() : "0";
        chkNotifyAdmins.Checked = ti.BNotifyAdmins;
        txtAdminDays.Text = ti.NDayExpPeriodAdmNotify.ToString();
    }

    /// <summary>
    /// Each AddRow call advances y, so the controls stack downward and the client height follows
    /// the last row.
    /// </summary>
    private void InitializeComponent()
    {
        txtDomain = new TextBox { Name = "txtDomain" };
        txtSmtpServer = new TextBox { Name = "txtSmtpServer" };
        txtPort = new CNumericTextBox { Name = "txtPort", MinValue = 1, MaxValue = 65535 };
        txtFrom = new TextBox { Name = "txtFrom" };
        txtAdmins = new TextBox { Name = "txtAdmins" };
        chkNotifyUsers = new CheckBox { Name = "chkNotifyUsers", Text = "Notify users, days before expiration:", AutoSize = true };
        txtUserDays = new CNumericTextBox[4];
        chkNotifyAdmins = new CheckBox { Name = "chkNotifyAdmins", Text = "Notify administrators, days before expiration:", AutoSize = true };
        txtAdminDays = new CNumericTextBox { Name = "txtAdminDays", MaxValue = 365 };
        picSnapshot = new PictureBox { Name = "picSnapshot", Location = new Point(12, 12), Size = new Size(32, 32) };
        btnAdvanced = new Button { Name = "btnAdvanced", Text = "Advanced...", Size = new Size(90, 23) };
        btnSave = new Button { Name = "btnSave", Text = "Save", Size = new Size(75, 23) };
        btnClose = new Button { Name = "btnClose", Text = "Close", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };

        SuspendLayout();
        Controls.Add(picSnapshot);
        int y = 56;
        AddRow("Domain:", txtDomain, ref y);
        AddRow("SMTP server:", txtSmtpServer, ref y);
        AddRow("Port:", txtPort, ref y);
        AddRow("Sender address:", txtFrom, ref y);
        AddRow("Admin addresses (semicolon delimited):", txtAdmins, ref y);
        chkNotifyUsers.Location = new Point(12, y);
        Controls.Add(chkNotifyUsers);
        y += 26;
        for (int i = 0; i < txtUserDays.Length; i++)
        {
            txtUserDays[i] = new CNumericTextBox { Name = "txtUserDays" + i, MaxValue = 365, Location = new Point(30 + i * 60, y), Size = new Size(50, 20) };
            Controls.Add(txtUserDays[i]);
        }
        y += 30;
        chkNotifyAdmins.Location = new Point(12, y);
        Controls.Add(chkNotifyAdmins);
        y += 26;
        txtAdminDays.Location = new Point(30, y);
        txtAdminDays.Size = new Size(50, 20);
        Controls.Add(txtAdminDays);
        y += 36;
        btnAdvanced.Location = new Point(12, y);
        btnSave.Location = new Point(200, y);
        btnClose.Location = new Point(285, y);
        btnAdvanced.Click += (s, e) =>
        {
            using (SmtpSettingsDialog dlg = new SmtpSettingsDialog(TaskInfo, picSnapshot))
                dlg.ShowDialog(this);
        };
        btnSave.Click += (s, e) => Save();
        btnClose.Click += (s, e) => Close();
        Controls.Add(btnAdvanced);
        Controls.Add(btnSave);
        Controls.Add(btnClose);

        CancelButton = btnClose;
        ClientSize = new Size(372, y + 35);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = DialogMessages.Caption();
        ResumeLayout(false);
    }

    private void AddRow(string label, Control box, ref int y)
    {
        // Each row takes 48 pixels: from y = 56 the label sits at 59, the box at 76 and the next
        // row starts at 104.
        Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
        y += 20;
        box.Location = new Point(12, y);
        box.Size = new Size(348, 20);
        Controls.Add(box);
        y += 28;
    }

    /// <summary>
    /// Writes the settings as the profile file and into the scheduled task that runs it. With no
    /// task yet, the product's plain schedule task is created.
    /// </summary>
    public void Save()
    {
        // Leaving each number box brings a value out of its range back to its bound.
        ValidateChildren();
        TaskInfo.StrDomainName = txtDomain.Text;
        TaskInfo.SmtpServer = txtSmtpServer.Text;
        TaskInfo.SmtpPort = int.Parse(txtPort.Text);
        TaskInfo.SmtpUserFrom = txtFrom.Text;
        // Empty pieces are dropped, so "a@x;;b@x;" gives two addresses.
        TaskInfo.LstAdminAddrs = new System.Collections.ArrayList(txtAdmins.Text.Split(DOT_COMMA.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        TaskInfo.BNotifyUser = chkNotifyUsers.Checked;
        // Save always writes four values, one per box, even when fewer were stored.
        TaskInfo.NDayExpPeriodNotify = Array.ConvertAll(txtUserDays, box => int.Parse(box.Text));
        TaskInfo.BNotifyAdmins = chkNotifyAdmins.Checked;
        TaskInfo.NDayExpPeriodAdmNotify = int.Parse(txtAdminDays.Text);
        // The profile file is named after the encoded domain: "corp/x" becomes "corp%2Fx".
        TaskInfo.Profile = TaskInfo.StrDomainName;
        TaskInfo.StoreTaskInfo(Path.Combine(HelperFunc.GetConsoleDefaultPath(), Shared_Methods.ConvertNormalToEncodedManObjName(TaskInfo.Profile)));
        if (string.IsNullOrEmpty(CScheduledTaskMaster.GetCmdLineParameters()))
            CScheduledTaskMaster.SetJobName(new SheduleTaskNames().OldTaskName);
        CScheduledTaskMaster.SetCmdLineParameters(CmdLineParser.GenerateCmdLine(TaskInfo));
    }
}
