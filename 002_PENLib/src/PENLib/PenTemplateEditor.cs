/*
 * Provides a dialog for editing one template file and trying it out against a directory account.
 * The constructor builds the controls, then InitializeDialog loads the file at the given path into
 * the text box. Save writes the box back to that path through SaveTemplate and closes with OK only
 * on success. Test writes the current text to a ".tmp" copy and runs ExecuteTest on that copy.
 * ExecuteTest asks for an account name and output options, looks the account up through
 * CExpPassFinder using the stored task info, then renders the result into an HTML file, mails it,
 * or both; the copy is deleted afterwards.
 */
#region Using directives
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using EllaVanLib;
#endregion

namespace PENLib
{
    /// <summary>
    /// The class defines the form for PenTemplate editing.
    /// </summary>
    public class PenTemplateEditor : System.Windows.Forms.Form
    {
        #region Windows Form objects
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtTemplateText;
        private System.Windows.Forms.Label lblTemplate;
        private System.Windows.Forms.Button btnTest;
        #endregion

        /// <summary>
        /// Path read when the dialog opens and written on Save; the test copy's path is this value
        /// with ".tmp" appended.
        /// </summary>
        private string strTemplatePath;
        /// <summary>
        /// Task info passed unchanged to ExecuteTest, which takes the domain name, the optional
        /// credentials and the SMS flag from it.
        /// </summary>
        private CTaskInfo tiTaskInfo;
        public PenTemplateEditor(CTaskInfo ti, string templatePath)
        {
            // Must come before InitializeDialog, which writes to txtTemplateText and btnOk; those
            // fields stay null until InitializeComponent creates them.
            InitializeComponent();
            strTemplatePath = templatePath;
            tiTaskInfo = ti;
            InitializeDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // components is null when the designer added nothing that needs disposing, so it is
            // checked before use; managed parts are released only on an explicit Dispose.
            if (disposing&&(components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtTemplateText = new System.Windows.Forms.TextBox();
            this.lblTemplate = new System.Windows.Forms.Label();
            this.btnTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(313, 231);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "&Save";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.OnbtnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(394, 231);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtTemplateText
            // 
            this.txtTemplateText.AcceptsReturn = true;
            this.txtTemplateText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTemplateText.Location = new System.Drawing.Point(12, 25);
            this.txtTemplateText.MaxLength = 0;
            this.txtTemplateText.Multiline = true;
            this.txtTemplateText.Name = "txtTemplateText";
            this.txtTemplateText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTemplateText.Size = new System.Drawing.Size(457, 200);
            this.txtTemplateText.TabIndex = 1;
            // 
            // lblTemplate
            // 
            this.lblTemplate.AutoSize = true;
            this.lblTemplate.Location = new System.Drawing.Point(9, 9);
            this.lblTemplate.Name = "lblTemplate";
            this.lblTemplate.Size = new System.Drawing.Size(116, 13);
            this.lblTemplate.TabIndex = 0;
            this.lblTemplate.Text = "PEN Template content:";
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.Location = new System.Drawing.Point(12, 231);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 2;
            this.btnTest.Text = "&Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.OnbtnTest_Click);
            // 
            // PenTemplateEditor
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(481, 264);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblTemplate);
            this.Controls.Add(this.txtTemplateText);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(340, 290);
            this.Name = "PenTemplateEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pen Template Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Load template text from template file
        /// </summary>
        private void InitializeDialog()
        {
            // A missing template opens the editor empty. One that exists but could not be read is
            // shown as an error and Save is disabled, so it is not overwritten with empty text.
            try {
                // The using disposes the reader even when ReadToEnd throws, so the file is not
                // left open when the catch branch runs.
                using (StreamReader reader = new StreamReader(strTemplatePath))
                    txtTemplateText.Text = reader.ReadToEnd();
            } catch (Exception ex) {
                txtTemplateText.Text = String.Empty;
                Trace.TraceError("Failed to initialize template editor. Error: " + ex);
                if (File.Exists(strTemplatePath)) {
                    btnOk.Enabled = false;
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Save template
        /// </summary>
        private void OnbtnOk_Click(object sender, EventArgs e)
        {
            // A save error is shown by SaveTemplate and the dialog stays open, so it closes with
            // OK only when the file was written.
            if (SaveTemplate(strTemplatePath))
                DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Saves the template; a failure is shown and gives false
        /// </summary>
        private bool SaveTemplate(string strPath)
        {
            try {
                // This StreamWriter constructor creates the file or truncates an existing one, so
                // the whole file is replaced by the box text rather than appended to.
                using (StreamWriter writer = new StreamWriter(strPath))
                    writer.Write(this.txtTemplateText.Text);
                // Reached only after the writer is disposed, so true means the text has been
                // flushed to the file.
                return true;
            } catch (Exception ex) {
                Trace.TraceError("Failed to save templates. Error: " + ex);
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Test template
        /// </summary>
        private void OnbtnTest_Click(object sender, EventArgs e)
        {
            // For a template at "pen.txt" the test copy is "pen.txt.tmp", so testing never touches
            // the saved template itself.
            string templatePath = strTemplatePath + ".tmp";

            // The copy holds the on-screen, unsaved text, so the test shows edits before they are
            // saved; a write error is reported by SaveTemplate.
            SaveTemplate(templatePath);
            this.Cursor = Cursors.WaitCursor;

            try {
                // Exceptions from ExecuteTest, including one it rethrows when the maximum password
                // age cannot be read, end up in this catch and are shown to the user.
                this.ExecuteTest(tiTaskInfo, templatePath);
            } catch (Exception ex) {
                Trace.TraceError("OnBtnTest_Click error. Error: " + ex);
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                // Runs whether the test returns, is cancelled in the options dialog, or throws.
                this.Cursor = Cursors.Default;
            }

            // Reached in every case, because exceptions are caught above; the existence check
            // covers a SaveTemplate that failed before creating the copy.
            if (File.Exists(templatePath))
                File.Delete(templatePath);
        }
        /// <summary>
        /// Reads the trace level from the registry
        /// </summary>
        private void GetTraceValueFromRegKey()
        {
            this.Cursor = Cursors.WaitCursor;
            
            try {
                // OpenSubKey opens the key read-only and returns null when it is absent, which
                // leaves Program.TraceLevel as it was.
                global::Microsoft.Win32.RegistryKey hklmKey = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Dalsanor\Change Reporter");

                if (hklmKey != null) {
                    Object objTraceLevel = hklmKey.GetValue("TraceLevel");
                    // GetValue has already returned the value, so the key can be closed before the
                    // value is used.
                    hklmKey.Close();
                    // The cast needs a DWORD value; any other value type throws
                    // InvalidCastException, which the catch below traces, leaving the trace level
                    // unchanged.
                    if (objTraceLevel != null)
                        Program.TraceLevel = (int)objTraceLevel;
                }
            } catch (Exception ex) {
                Trace.TraceError("GetTraceValueFromRegKey error. Error: " + ex);
            }
        }

        private void ExecuteTest(CTaskInfo ti, string templatePath)
        {
            TemplateEditorTestOptionsForm testOptionsForm = new TemplateEditorTestOptionsForm(false);

            //ask test credentials
            if (testOptionsForm.ShowDialog() == DialogResult.Cancel)
                return;

            CExpPassFinder expPassFinder = new CExpPassFinder();

            ArrayList arrUsers = new ArrayList();
            ArrayList arrMissedUsers = new ArrayList();

            List<SUserInfo> usersWithNoEmail;
            bool maxPwdAgeAttrWasRequested = true;

            //get max password age
            TimeSpan expPassAge = default(TimeSpan);
            // The maximum password age is optional only for the one exception whose message
            // contains that resource string; then expPassAge stays at its zero default and the
            // flag records it. Any other exception is rethrown.
            try {
                expPassAge = expPassFinder.GetMaxPwdAge(ti);
            } catch (Exception ex) {
                if (!ex.Message.Contains(Resources2.GetResourceString37()))
                    throw;
                maxPwdAgeAttrWasRequested = false;
            }

            // Escaping the typed account name makes it match literally instead of adding filter
            // terms, e.g. "j(x)*" becomes "j\28x\29\2a".
            string strQuery = "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + EscapeLdapFilterValue(testOptionsForm.tbAccName.Text) + "))";

            StringBuilder bldLdapPath = new StringBuilder();
            // The search root is the LDAP protocol prefix followed directly by the domain name
            // from the task info.
            bldLdapPath.Append(EllaVanLib.AD_Utils.LDAP_PROTOCOL);
            bldLdapPath.Append(ti.StrDomainName);
            
            DirectoryEntry entryToSearch = null;
            // Explicit login and password are used only when the task info asks for them;
            // otherwise the bind uses the identity of the running process.
            if (ti.Credentials.UseCreds)
                entryToSearch = new DirectoryEntry(bldLdapPath.ToString(), ti.Credentials.Login, ti.Credentials.Password);
            else
                entryToSearch = new DirectoryEntry(bldLdapPath.ToString());

            DirectorySearcher dsLDAPUsersSrch = new DirectorySearcher(entryToSearch);
            // A nonzero PageSize turns on paged results, so the search is not cut off at the
            // server's single-page size limit.
            dsLDAPUsersSrch.PageSize = 1000;

            // The timeout is NSearchTimeout in seconds, e.g. 30 gives a client timeout of
            // 00:00:30.
            dsLDAPUsersSrch.ClientTimeout = new TimeSpan(0, 0, expPassFinder.NSearchTimeout);

            //set progress bar allocation
            expPassFinder.Pbar = null;
            //get trace value (hidden opportunity)
            this.GetTraceValueFromRegKey();

            Hashtable htblDisabled;
            // DoQuery fills arrUsers and arrMissedUsers through ref and gets the test copy as a
            // one-element template list; bDone and arrUsers decide what follows.
            bool bDone = expPassFinder.DoQuery(strQuery, dsLDAPUsersSrch, expPassAge, ti, ref arrUsers, ref arrMissedUsers, new string[] { templatePath }
                , out htblDisabled, out usersWithNoEmail);
            // The searcher and its entry are released as soon as the query ends, before the slower
            // rendering and mailing steps.
            dsLDAPUsersSrch.Dispose();
            entryToSearch.Dispose();

            //send mail
            if (bDone && arrUsers.Count > 0) {
                //remove MaxPwdAge when it could not be requested
                if (!maxPwdAgeAttrWasRequested)
                    ((SUserInfo)arrUsers[0]).MProps.Remove(AD_Utils.MAX_PWD_AGE_ATTR);

                // A static flag, so once set by a test it stays true for the rest of the process.
                Program.MbFullVersion = true;
                
                //open in browser
                if (testOptionsForm.cbWeb.Checked) {
                    // The HTML goes to test.html in the folder named by the TEMP environment
                    // variable and replaces the previous test output there.
                    string strFilePath = Environment.GetEnvironmentVariable("temp") + "\\test.html";

                    using (StreamWriter sw = new StreamWriter(strFilePath)) {
                        string strBody = CMailer.CreateUserMailMessage( templatePath, (SUserInfo)arrUsers[0] , ti.StrDomainName, Environment.UserName,!ti.SendSms).Body;
                        sw.Write(strBody);
                    }

                    // Starting an .html file hands it to the program registered for that file
                    // type, normally the default browser.
                    Process.Start(strFilePath);
                }

                if (testOptionsForm.cbMail.Checked) {
                    CMailer mailer = new CMailer();
                    mailer.SendMailToUsers(ti, arrUsers,templatePath);

                    // Only the first send error is shown; the list is cleared afterwards so a
                    // later test starts with no errors.
                    if (mailer.StrSentErrors.Count > 0)
                        MessageBox.Show(this,mailer.StrSentErrors[0], Resources2.GetResourceString41());
                    mailer.StrSentErrors.Clear();
                }
            } else
                MessageBox.Show(this,Resources2.GetResourceString14(), Resources2.GetResourceString41());
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and their
        /// two-digit hex code and copies every other character as is; null gives an empty string.
        /// Each input character is handled once and the output is never rescanned, so the order of
        /// the cases does not matter.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }
    }
}
