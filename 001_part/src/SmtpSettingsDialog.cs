/*
 * A modal dialog for a task's SMTP sending and user-filtering options. The constructor copies
 * values from the CTaskInfo into the controls, and OK validates and writes them back before
 * closing; Cancel closes without writing those values. InitializeComponent must run first, because
 * the constructor's Checked assignments fire the CheckedChanged handlers it wires up. In the free
 * edition, checking authentication or SSL runs a reset that sets
 * TaskInfo.BCommercialControlsEnabled to false at once, so that change sticks even if the dialog
 * is then cancelled.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using EllaVanLib;
using EllaVanLib.Controls;
using PENLib;

public sealed class SmtpSettingsDialog : Form
{
    private CheckBox checkBoxIgnoreNextLogonChangePwdUsers;
    private CheckBox checkBoxIgnorePwdNeveExpUsers;
    private CheckBox checkBoxIgnoreUsersWithoutEmail;
    private CheckBox chkIgnoreExpired;
    private Label label1;
    private Button btnTemplate;
    private Label smtpPasswordLabel;
    private TextBox txtSmtpPass;
    private Label smtpUserNameLabel;
    private TextBox txtSmtpUserName;
    private CheckBox chkSmtpAuthUse;
    private Button cmdOK;
    private Button cmdCancel;
    private TextBox tbWildcardsByAccountName;
    private CheckBox cbFilterByAccountName;
    private PictureBox picSnapshotSmall;
    private Label lblDescription;
    private Label labelBanner;
    private Button buttEmailTemplates;
    private Label label2;
    private CheckBox chkSmtpUseSSL;
    private CheckBox cbUseSSLImplicit;
    private IContainer components = null;
    /// <summary>
    /// Splits on each character of TaskForm.DOT_COMMA and drops empty pieces, without trimming.
    /// With a semicolon delimiter, "a;;b; c" gives "a", "b" and " c", keeping the leading space.
    /// </summary>
    static ArrayList SplitArray(string sArr)
    {
        return new ArrayList(sArr.Split(TaskForm.DOT_COMMA.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
    }
    /// <summary>
    /// Shared with the caller. It is read by the constructor and written by cmdOK_Click, and the
    /// free-edition resets also write BCommercialControlsEnabled into it directly.
    /// </summary>
    public CTaskInfo TaskInfo;

    private CheckBox checkBoxWorkOnlyWithFineGrandedPolicies;
    private CheckBox chbTrackExpiringUsers;
    private HelpIcon helpIcon;
    private CredentialControl cred;
    public SmtpSettingsDialog(CTaskInfo ti, PictureBox targetDialogPictureBox)
    {
        InitializeComponent();
        TaskInfo = ti;
        picSnapshotSmall.Image = targetDialogPictureBox.Image;
        // Authentication starts checked only when the task asks for it and the full edition and
        // paid controls are both on. Changing Checked here fires chkSmtpAuthUse_CheckedChanged, which
        // enables the text boxes.
        chkSmtpAuthUse.Checked = ti.SmtpAuth && AppStartup.IsFullVersion && TaskInfo.BCommercialControlsEnabled;
        smtpUserNameLabel.Enabled = smtpPasswordLabel.Enabled = chkSmtpAuthUse.Checked;
        chkSmtpAuthUse.Enabled = TaskInfo.BCommercialControlsEnabled;
        txtSmtpUserName.Text = ti.SmtpUserName;
        txtSmtpPass.Text = ti.SmtpPass;
        cred.Creds = ti.Credentials;
        TopMost = false;
        // Only a change to true fires the handler that enables the wildcard box and its label.
        // Unchecked, they keep their designer-disabled state.
        cbFilterByAccountName.Checked = TaskInfo.BFilterByAccountName;
        checkBoxIgnoreUsersWithoutEmail.Checked = TaskInfo.BIgnoreUsersWithoutEmails;
        checkBoxIgnorePwdNeveExpUsers.Checked = TaskInfo.BIgnorePwdNeveExpUsers;
        checkBoxIgnoreNextLogonChangePwdUsers.Checked = TaskInfo.BIgnoreNextLogonChangePwdUsers;
        chkIgnoreExpired.Checked = TaskInfo.BIgnoreExpiredUsers;
        btnTemplate.Enabled = TaskInfo.BCommercialControlsEnabled;
        chbTrackExpiringUsers.Checked = TaskInfo.TrackExpiringUsers;
        chkSmtpUseSSL.Checked = TaskInfo.SmtpUseSSL;
        cbUseSSLImplicit.Checked = TaskInfo.UseSSLImplicit;
        cbUseSSLImplicit.Enabled = TaskInfo.SmtpUseSSL;
        checkBoxWorkOnlyWithFineGrandedPolicies.Checked = TaskInfo.IsWorkOnlyWithFineGrandedPolicies;
        chkSmtpUseSSL.Enabled = TaskInfo.BCommercialControlsEnabled;
        // The cast to string[] needs every list element to be a string, or ToArray throws. This
        // text replaces the designer's placeholder text.
        tbWildcardsByAccountName.Text = String.Join(TaskForm.DOT_COMMA, (string[])TaskInfo.LstUsersWildcards.ToArray(typeof(string)));
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The email-templates button checks the edition on each click. In the free edition it disables
    /// itself and clears BCommercialControlsEnabled on the task.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(SmtpSettingsDialog));
        this.checkBoxIgnoreNextLogonChangePwdUsers = new CheckBox();
        this.checkBoxIgnorePwdNeveExpUsers = new CheckBox();
        this.checkBoxIgnoreUsersWithoutEmail = new CheckBox();
        this.chkIgnoreExpired = new CheckBox();
        this.label1 = new Label();
        this.btnTemplate = new Button();
        this.smtpPasswordLabel = new Label();
        this.txtSmtpPass = new TextBox();
        this.smtpUserNameLabel = new Label();
        this.txtSmtpUserName = new TextBox();
        this.chkSmtpAuthUse = new CheckBox();
        this.cmdOK = new Button();
        this.cmdCancel = new Button();
        this.tbWildcardsByAccountName = new TextBox();
        this.cbFilterByAccountName = new CheckBox();
        this.picSnapshotSmall = new PictureBox();
        this.lblDescription = new Label();
        this.labelBanner = new Label();
        this.buttEmailTemplates = new Button();
        this.label2 = new Label();
        this.chkSmtpUseSSL = new CheckBox();
        this.checkBoxWorkOnlyWithFineGrandedPolicies = new CheckBox();
        this.chbTrackExpiringUsers = new CheckBox();
        this.cred = new CredentialControl();
        this.helpIcon = new HelpIcon();
        this.cbUseSSLImplicit = new CheckBox();
        ((System.ComponentModel.ISupportInitialize)(this.picSnapshotSmall)).BeginInit();
        this.SuspendLayout();
        this.checkBoxIgnoreNextLogonChangePwdUsers.Anchor = (AnchorStyles.Bottom);
        this.checkBoxIgnoreNextLogonChangePwdUsers.AutoSize = true;
        this.checkBoxIgnoreNextLogonChangePwdUsers.Location = new System.Drawing.Point(13, 130);
        this.checkBoxIgnoreNextLogonChangePwdUsers.Name = "checkBoxIgnoreNextLogonChangePwdUsers";
        this.checkBoxIgnoreNextLogonChangePwdUsers.Size = new System.Drawing.Size(339, 17);
        this.checkBoxIgnoreNextLogonChangePwdUsers.TabIndex = 5;
        this.checkBoxIgnoreNextLogonChangePwdUsers.Text = CLocalization.SIGN_IN_NEXT_LOGON;
        this.checkBoxIgnoreNextLogonChangePwdUsers.UseVisualStyleBackColor = true;
        this.checkBoxIgnorePwdNeveExpUsers.Anchor = (AnchorStyles.Bottom);
        this.checkBoxIgnorePwdNeveExpUsers.AutoSize = true;
        this.checkBoxIgnorePwdNeveExpUsers.Location = new System.Drawing.Point(13, 153);
        this.checkBoxIgnorePwdNeveExpUsers.Name = "checkBoxIgnorePwdNeveExpUsers";
        this.checkBoxIgnorePwdNeveExpUsers.Size = new System.Drawing.Size(302, 17);
        this.checkBoxIgnorePwdNeveExpUsers.TabIndex = 6;
        this.checkBoxIgnorePwdNeveExpUsers.Text = CLocalization.SIGN_IN_DONOOT_EXP;
        this.checkBoxIgnorePwdNeveExpUsers.UseVisualStyleBackColor = true;
        this.checkBoxIgnoreUsersWithoutEmail.Anchor = (AnchorStyles.Bottom);
        this.checkBoxIgnoreUsersWithoutEmail.AutoSize = true;
        this.checkBoxIgnoreUsersWithoutEmail.Location = new System.Drawing.Point(13, 176);
        this.checkBoxIgnoreUsersWithoutEmail.Name = "checkBoxIgnoreUsersWithoutEmail";
        this.checkBoxIgnoreUsersWithoutEmail.Size = new System.Drawing.Size(241, 17);
        this.checkBoxIgnoreUsersWithoutEmail.TabIndex = 7;
        this.checkBoxIgnoreUsersWithoutEmail.Text = CLocalization.SIGN_IN_ONLY_EMAIL;
        this.checkBoxIgnoreUsersWithoutEmail.UseVisualStyleBackColor = true;
        this.chkIgnoreExpired.Anchor = (AnchorStyles.Bottom);
        this.chkIgnoreExpired.AutoSize = true;
        this.chkIgnoreExpired.Location = new System.Drawing.Point(13, 199);
        this.chkIgnoreExpired.Name = "chkIgnoreExpired";
        this.chkIgnoreExpired.Size = new System.Drawing.Size(272, 17);
        this.chkIgnoreExpired.TabIndex = 8;
        this.chkIgnoreExpired.Text = CLocalization.SIGN_IGNORE_EXPIRED;
        this.chkIgnoreExpired.UseVisualStyleBackColor = true;
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(9, 55);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(161, 13);
        this.label1.TabIndex = 1;
        this.label1.Text = CLocalization.SIGN_IN_CUSTOM_TEMPLATE;
        this.btnTemplate.Location = new System.Drawing.Point(265, 50);
        this.btnTemplate.Name = "btnTemplate";
        this.btnTemplate.Size = new System.Drawing.Size(72, 23);
        this.btnTemplate.TabIndex = 2;
        this.btnTemplate.Text = CLocalization.SIGN_IN_EDIT;
        this.btnTemplate.UseVisualStyleBackColor = true;
        this.btnTemplate.Click += new System.EventHandler(this.btnTemplate_Click);
        this.smtpPasswordLabel.Anchor = (AnchorStyles.Bottom);
        this.smtpPasswordLabel.AutoSize = true;
        this.smtpPasswordLabel.Location = new System.Drawing.Point(32, 320);
        this.smtpPasswordLabel.Name = "smtpPasswordLabel";
        this.smtpPasswordLabel.Size = new System.Drawing.Size(56, 13);
        this.smtpPasswordLabel.TabIndex = 15;
        this.smtpPasswordLabel.Text = CLocalization.SIGN_IN_PASSWORD;
        this.txtSmtpPass.Anchor = (AnchorStyles.Bottom);
        this.txtSmtpPass.Enabled = false;
        this.txtSmtpPass.Location = new System.Drawing.Point(93, 315);
        this.txtSmtpPass.Name = "txtSmtpPass";
        this.txtSmtpPass.Size = new System.Drawing.Size(244, 20);
        this.txtSmtpPass.TabIndex = 16;
        this.txtSmtpPass.UseSystemPasswordChar = true;
        this.smtpUserNameLabel.Anchor = (AnchorStyles.Bottom);
        this.smtpUserNameLabel.AutoSize = true;
        this.smtpUserNameLabel.Location = new System.Drawing.Point(32, 294);
        this.smtpUserNameLabel.Name = "smtpUserNameLabel";
        this.smtpUserNameLabel.Size = new System.Drawing.Size(61, 13);
        this.smtpUserNameLabel.TabIndex = 13;
        this.smtpUserNameLabel.Text = CLocalization.SIGN_IN_USERNAME;
        this.txtSmtpUserName.Anchor = (AnchorStyles.Bottom);
        this.txtSmtpUserName.Enabled = false;
        this.txtSmtpUserName.Location = new System.Drawing.Point(93, 292);
        this.txtSmtpUserName.Name = "txtSmtpUserName";
        this.txtSmtpUserName.Size = new System.Drawing.Size(244, 20);
        this.txtSmtpUserName.TabIndex = 14;
        this.chkSmtpAuthUse.Anchor = (AnchorStyles.Bottom);
        this.chkSmtpAuthUse.AutoSize = true;
        this.chkSmtpAuthUse.Location = new System.Drawing.Point(13, 264);
        this.chkSmtpAuthUse.Name = "chkSmtpAuthUse";
        this.chkSmtpAuthUse.Size = new System.Drawing.Size(163, 17);
        this.chkSmtpAuthUse.TabIndex = 12;
        this.chkSmtpAuthUse.Text = CLocalization.SIGN_IN_AUTH;
        this.chkSmtpAuthUse.UseVisualStyleBackColor = true;
        this.chkSmtpAuthUse.CheckedChanged += new System.EventHandler(this.chkSmtpAuthUse_CheckedChanged);
        this.cmdOK.Anchor = (AnchorStyles.Bottom);
        this.cmdOK.Location = new System.Drawing.Point(182, 536);
        this.cmdOK.Name = "cmdOK";
        this.cmdOK.Size = new System.Drawing.Size(75, 23);
        this.cmdOK.TabIndex = 20;
        this.cmdOK.Text = CLocalization.BTN_OK;
        this.cmdOK.UseVisualStyleBackColor = true;
        this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
        this.cmdCancel.Anchor = (AnchorStyles.Bottom);
        this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cmdCancel.Location = new System.Drawing.Point(263, 536);
        this.cmdCancel.Name = "cmdCancel";
        this.cmdCancel.Size = new System.Drawing.Size(72, 23);
        this.cmdCancel.TabIndex = 21;
        this.cmdCancel.Text = CLocalization.BTN_CANCEL;
        this.cmdCancel.UseVisualStyleBackColor = true;
        this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
        this.tbWildcardsByAccountName.Anchor = (AnchorStyles.Bottom);
        this.tbWildcardsByAccountName.Enabled = false;
        this.tbWildcardsByAccountName.Location = new System.Drawing.Point(147, 220);
        this.tbWildcardsByAccountName.Name = "tbWildcardsByAccountName";
        this.tbWildcardsByAccountName.Size = new System.Drawing.Size(190, 20);
        this.tbWildcardsByAccountName.TabIndex = 10;
        this.tbWildcardsByAccountName.Text = "enter users names here";
        this.cbFilterByAccountName.Anchor = (AnchorStyles.Bottom);
        this.cbFilterByAccountName.Location = new System.Drawing.Point(13, 222);
        this.cbFilterByAccountName.Name = "cbFilterByAccountName";
        this.cbFilterByAccountName.Size = new System.Drawing.Size(144, 17);
        this.cbFilterByAccountName.TabIndex = 9;
        this.cbFilterByAccountName.Text = CLocalization.SIGN_IN_ONLY_NAME;
        this.cbFilterByAccountName.UseVisualStyleBackColor = true;
        this.cbFilterByAccountName.CheckedChanged += new EventHandler((sender, e) => { tbWildcardsByAccountName.Enabled = label2.Enabled = cbFilterByAccountName.Checked; });
        this.picSnapshotSmall.BackColor = System.Drawing.SystemColors.Control;
        this.picSnapshotSmall.Location = new System.Drawing.Point(12, 12);
        this.picSnapshotSmall.Name = "picSnapshotSmall";
        this.picSnapshotSmall.Size = new System.Drawing.Size(32, 32);
        this.picSnapshotSmall.TabIndex = 63;
        this.picSnapshotSmall.TabStop = false;
        this.lblDescription.Location = new System.Drawing.Point(50, 15);
        this.lblDescription.Name = "lblDescription";
        this.lblDescription.Size = new System.Drawing.Size(283, 28);
        this.lblDescription.TabIndex = 0;
        this.lblDescription.Text = CLocalization.SIGN_IN_BIG_TEXT;
        this.labelBanner.AutoSize = true;
        this.labelBanner.Location = new System.Drawing.Point(10, 84);
        this.labelBanner.Name = "labelBanner";
        this.labelBanner.Size = new System.Drawing.Size(149, 13);
        this.labelBanner.TabIndex = 3;
        this.labelBanner.Text = CLocalization.SIGN_IN_REP_TITLE;
        this.buttEmailTemplates.Location = new System.Drawing.Point(265, 79);
        this.buttEmailTemplates.Name = "buttEmailTemplates";
        this.buttEmailTemplates.Size = new System.Drawing.Size(72, 23);
        this.buttEmailTemplates.TabIndex = 4;
        this.buttEmailTemplates.Text = CLocalization.SIGN_IN_EDIT;
        this.buttEmailTemplates.UseVisualStyleBackColor = true;
        this.buttEmailTemplates.Click += new System.EventHandler((s, e) =>
        {
            if (!AppStartup.IsFullVersion)
            {
                MessageBox.Show(DialogMessages.FeatureMessage(),
                                DialogMessages.Caption(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);

                buttEmailTemplates.Enabled = TaskInfo.BCommercialControlsEnabled = false;
            }
            else
            {
                using (PenTemplateEditor t = new PenTemplateEditor(TaskInfo, TaskInfo.AdminReportTemplate))
                    t.ShowDialog(this);
            }
        });
        this.label2.Anchor = (AnchorStyles.Bottom);
        this.label2.AutoSize = true;
        this.label2.Enabled = false;
        this.label2.Location = new System.Drawing.Point(143, 243);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(84, 13);
        this.label2.TabIndex = 11;
        this.label2.Text = "(semicolon delimited)";
        this.chkSmtpUseSSL.Anchor = (AnchorStyles.Bottom);
        this.chkSmtpUseSSL.AutoSize = true;
        this.chkSmtpUseSSL.Location = new System.Drawing.Point(13, 340);
        this.chkSmtpUseSSL.Name = "chkSmtpUseSSL";
        this.chkSmtpUseSSL.Size = new System.Drawing.Size(288, 17);
        this.chkSmtpUseSSL.TabIndex = 17;
        this.chkSmtpUseSSL.Text = CLocalization.USE_SSL;
        this.chkSmtpUseSSL.UseVisualStyleBackColor = true;
        this.chkSmtpUseSSL.CheckedChanged += new System.EventHandler(this.chkSmtpUseSSL_CheckedChanged);

        this.checkBoxWorkOnlyWithFineGrandedPolicies.Anchor = (AnchorStyles.Bottom);
        this.checkBoxWorkOnlyWithFineGrandedPolicies.AutoSize = true;
        this.checkBoxWorkOnlyWithFineGrandedPolicies.Location = new System.Drawing.Point(13, 508);
        this.checkBoxWorkOnlyWithFineGrandedPolicies.Name = "checkBoxWorkOnlyWithFineGrandedPolicies";
        this.checkBoxWorkOnlyWithFineGrandedPolicies.Size = new System.Drawing.Size(275, 17);
        this.checkBoxWorkOnlyWithFineGrandedPolicies.TabIndex = 79;
        this.checkBoxWorkOnlyWithFineGrandedPolicies.Text = CLocalization.SIGN_IN_FINE_GRANDED;
        this.checkBoxWorkOnlyWithFineGrandedPolicies.UseVisualStyleBackColor = true;

        this.chbTrackExpiringUsers.AutoSize = true;
        this.chbTrackExpiringUsers.Location = new System.Drawing.Point(13, 108);
        this.chbTrackExpiringUsers.Name = "chbTrackExpiringUsers";
        this.chbTrackExpiringUsers.Size = new System.Drawing.Size(232, 17);
        this.chbTrackExpiringUsers.TabIndex = 80;
        this.chbTrackExpiringUsers.Text = CLocalization.SIGN_IN_TRACK_EXPIRING;
        this.chbTrackExpiringUsers.UseVisualStyleBackColor = true;

        this.cred.Anchor = (AnchorStyles.Bottom);
        this.cred.Creds = new Credentials
                              {
                                  CryptedPassword = string.Empty,
                                  Login = string.Empty,
                                  Password = string.Empty,
                                  UseCreds = false
                              };
        this.cred.Location = new System.Drawing.Point(13, 386);
        this.cred.Name = "cred";
        this.cred.Size = new System.Drawing.Size(327, 116);
        this.cred.TabIndex = 78;
        this.helpIcon.Anchor = (AnchorStyles.Bottom);
        this.helpIcon.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon.Image")));
        this.helpIcon.Location = new System.Drawing.Point(238, 363);
        this.helpIcon.Name = "helpIcon";
        this.helpIcon.Size = new System.Drawing.Size(16, 16);
        this.helpIcon.TabIndex = 19;
        this.helpIcon.TabStop = false;
        this.helpIcon.ToolTipText = resources.GetString("helpIcon.ToolTipText");
        this.cbUseSSLImplicit.Anchor = (AnchorStyles.Bottom);
        this.cbUseSSLImplicit.AutoSize = true;
        this.cbUseSSLImplicit.Location = new System.Drawing.Point(36, 363);
        this.cbUseSSLImplicit.Name = "cbUseSSLImplicit";
        this.cbUseSSLImplicit.Size = new System.Drawing.Size(206, 17);
        this.cbUseSSLImplicit.TabIndex = 18;
        this.cbUseSSLImplicit.Text = CLocalization.USE_SSL_IMPLICIT;
        this.cbUseSSLImplicit.UseVisualStyleBackColor = true;

        this.AcceptButton = this.cmdOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cmdCancel;
        this.ClientSize = new System.Drawing.Size(349, 571);

        this.Controls.Add(this.chbTrackExpiringUsers);
        this.Controls.Add(this.checkBoxWorkOnlyWithFineGrandedPolicies);
        this.Controls.Add(this.cred);
        this.Controls.Add(this.helpIcon);
        this.Controls.Add(this.cbUseSSLImplicit);
        this.Controls.Add(this.chkSmtpUseSSL);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.buttEmailTemplates);
        this.Controls.Add(this.labelBanner);
        this.Controls.Add(this.picSnapshotSmall);
        this.Controls.Add(this.lblDescription);
        this.Controls.Add(this.tbWildcardsByAccountName);
        this.Controls.Add(this.cbFilterByAccountName);
        this.Controls.Add(this.cmdOK);
        this.Controls.Add(this.cmdCancel);
        this.Controls.Add(this.smtpPasswordLabel);
        this.Controls.Add(this.txtSmtpPass);
        this.Controls.Add(this.smtpUserNameLabel);
        this.Controls.Add(this.txtSmtpUserName);
        this.Controls.Add(this.chkSmtpAuthUse);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.btnTemplate);
        this.Controls.Add(this.chkIgnoreExpired);
        this.Controls.Add(this.checkBoxIgnoreUsersWithoutEmail);
        this.Controls.Add(this.checkBoxIgnorePwdNeveExpUsers);
        this.Controls.Add(this.checkBoxIgnoreNextLogonChangePwdUsers);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "frmAdvancedSettings";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = CLocalization.SIGN_IN_CHANGES;

        this.Load += new EventHandler((sender, e) => { });
        ((System.ComponentModel.ISupportInitialize)(this.picSnapshotSmall)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    /// <summary>
    /// A warning appears only when ShowPages returns false.
    /// </summary>
    private void btnTemplate_Click(object sender, EventArgs e)
    {
        if (!EllaVanLib.TaskScheduler.CScheduledTaskMaster.ShowPages())
        {
            MessageBox.Show(DialogMessages.FeatureHelpMessage(),
                            DialogMessages.Caption(),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
        }

    }
    /// <summary>
    /// The user-name and password boxes and their labels follow the authentication check box.
    /// </summary>
    private void FixedTextChangedUI()
    {
        txtSmtpUserName.Enabled = chkSmtpAuthUse.Checked;
        txtSmtpPass.Enabled = chkSmtpAuthUse.Checked;
        smtpUserNameLabel.Enabled = chkSmtpAuthUse.Checked;
        smtpPasswordLabel.Enabled = chkSmtpAuthUse.Checked;
    }
    private void chkSmtpAuthUse_CheckedChanged(object sender, EventArgs e)
    {
        var bIsErrorMessageShow = !AppStartup.IsFullVersion && chkSmtpAuthUse.Checked;

        if (bIsErrorMessageShow)
        {
            smtpUserNameLabel.Enabled = smtpPasswordLabel.Enabled = false;
            chkSmtpAuthUse.Checked = TaskInfo.BCommercialControlsEnabled = false;
            chkSmtpAuthUse.Enabled = false;
            chkSmtpUseSSL.Checked = TaskInfo.BCommercialControlsEnabled = false;
            chkSmtpUseSSL.Enabled = false;

            MessageBox.Show(DialogMessages.FeatureMessage(), DialogMessages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        else
        {
            FixedTextChangedUI();
        }
    }
    /// <summary>
    /// If either user-name check fails, the dialog stays open and TaskInfo is untouched. Both
    /// checks use trimmed text, but the values are saved untrimmed.
    /// </summary>
    private void cmdOK_Click(object sender, EventArgs e)
    {
        if ((chkSmtpAuthUse.Checked && (string.IsNullOrEmpty(txtSmtpUserName.Text.Trim()))))
        {
            MessageBox.Show(CLocalization.SIGN_IN_USERNAME_REQUIRED, DialogMessages.Caption(), MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
            txtSmtpUserName.Select();
        }
        else
            if (cred.Creds.UseCreds && (string.IsNullOrEmpty(cred.Creds.Login.Trim())))
            {
                MessageBox.Show(CLocalization.SIGN_IN_CRED_USERNAME_REQUIRED, DialogMessages.Caption(), MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                cred.SelectLoginField();
            }
            else
            {
                TaskInfo.SmtpAuth = chkSmtpAuthUse.Checked;
                // " bob " passes the check and is stored with its spaces.
                TaskInfo.SmtpUserName = txtSmtpUserName.Text;
                TaskInfo.SmtpPass = txtSmtpPass.Text;
                TaskInfo.BFilterByAccountName = cbFilterByAccountName.Checked;
                TaskInfo.LstUsersWildcards = SplitArray(tbWildcardsByAccountName.Text);
                TaskInfo.BIgnoreNextLogonChangePwdUsers = checkBoxIgnoreNextLogonChangePwdUsers.Checked;
                TaskInfo.BIgnorePwdNeveExpUsers = checkBoxIgnorePwdNeveExpUsers.Checked;
                TaskInfo.BIgnoreUsersWithoutEmails = checkBoxIgnoreUsersWithoutEmail.Checked;
                TaskInfo.BIgnoreExpiredUsers = chkIgnoreExpired.Checked;
                TaskInfo.SmtpUseSSL = chkSmtpUseSSL.Checked;
                TaskInfo.UseSSLImplicit = cbUseSSLImplicit.Checked;
                TaskInfo.Credentials = cred.Creds;
                TaskInfo.IsWorkOnlyWithFineGrandedPolicies = checkBoxWorkOnlyWithFineGrandedPolicies.Checked;
                TaskInfo.TrackExpiringUsers = chbTrackExpiringUsers.Checked;
                Close();
            }
    }
    private void cmdCancel_Click(object sender, EventArgs e)
    {
        Close();
    }
    private void chkSmtpUseSSL_CheckedChanged(object sender, EventArgs e)
    {
        // This is the same free-edition reset as chkSmtpAuthUse_CheckedChanged. Either box locks both
        // the authentication and SSL options.
        var bIsErrorMessageShow = !AppStartup.IsFullVersion && chkSmtpUseSSL.Checked;

        if (bIsErrorMessageShow)
        {
            smtpUserNameLabel.Enabled = smtpPasswordLabel.Enabled = false;
            chkSmtpAuthUse.Checked = TaskInfo.BCommercialControlsEnabled = false;
            chkSmtpAuthUse.Enabled = false;
            chkSmtpUseSSL.Checked = TaskInfo.BCommercialControlsEnabled = false;
            chkSmtpUseSSL.Enabled = false;

            MessageBox.Show(DialogMessages.FeatureMessage(), DialogMessages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        else
        {
            // Unchecking SSL only disables the implicit box; its Checked value stays, and OK still
            // saves it to UseSSLImplicit.
            cbUseSSLImplicit.Enabled = chkSmtpUseSSL.Checked;
        }

    }
}
