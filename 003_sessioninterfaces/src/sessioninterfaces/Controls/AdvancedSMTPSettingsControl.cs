/*
 * A WinForms user control that edits SMTP logon and secure-connection options. The SMTPSettings
 * setter loads an EllaVanSMTPSettings object into the check boxes and text boxes, and the getter
 * writes the controls back into that same held object. Checking the logon box enables the user
 * name and password fields, and checking the secure-connection box enables the connection-method
 * box. TargetProductName is used only as the caption of the message box that the Configure button
 * can show.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using EllaVanLib;

namespace sessioninterfaces.Controls
{
    public class AdvancedSMTPSettingsControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created up front so the getter has an object to fill even if the setter is never called.
        /// </summary>
        private EllaVanSMTPSettings m_SMTPSettings = new EllaVanSMTPSettings();
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_Config_Button;
        private EllaVanLib.Controls.HelpIcon helpIcon1;
        private System.Windows.Forms.CheckBox m_UseSSLImpl;
        private System.Windows.Forms.CheckBox m_UseSSL;
        private System.Windows.Forms.MaskedTextBox m_UserPwd;
        private System.Windows.Forms.Label Password_lbl;
        private System.Windows.Forms.MaskedTextBox m_UserName;
        private System.Windows.Forms.Label User_name_lbl;
        private System.Windows.Forms.CheckBox m_UseAuth;
        private string m_TargetProductName = string.Empty;

        #region Constructors
        public AdvancedSMTPSettingsControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        #region Accessors
        public EllaVanSMTPSettings SMTPSettings
        {
            get
            {
                // Each get overwrites the stored object's fields with the current control values
                // and returns that same instance.
                m_SMTPSettings.UserName = m_UserName.Text;
                m_SMTPSettings.UserPwd = m_UserPwd.Text;
                m_SMTPSettings.UseAuth = m_UseAuth.Checked;
                m_SMTPSettings.UseSSL = m_UseSSL.Checked;
                m_SMTPSettings.UseSSLImpl = m_UseSSLImpl.Checked;
                return m_SMTPSettings;
            }
            set
            {
                // The passed object itself is kept, so later gets write into the caller's
                // instance.
                m_SMTPSettings = value;
                m_UserName.Text = m_SMTPSettings.UserName;
                m_UserPwd.Text = m_SMTPSettings.UserPwd;
                m_UseAuth.Checked = m_SMTPSettings.UseAuth;
                m_UseSSL.Checked = m_SMTPSettings.UseSSL;
                m_UseSSLImpl.Checked = m_SMTPSettings.UseSSLImpl;
                // Setting Checked raises CheckedChanged only when the value changes. The designer
                // starts with the logon box unchecked, its labels enabled and its fields disabled.
                // Loading UseAuth = false therefore raises no event, and this explicit call is
                // what disables the labels too.
                SmtpLogonSettingsCheck();
                SslSettingsCheck();
            }
        }

        public string TargetProductName
        {
            get
            {
                return m_TargetProductName;
            }
            set
            {
                m_TargetProductName = value;
            }
        }
        #endregion Accessors
        #endregion Constructors

        #region Events
        /// <summary>
        /// handling of the smtp use logon checkbox state change</summary>
        private void m_UseAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            SmtpLogonSettingsCheck();
        }

        /// <summary>
        /// smtp use logon checkbox's handler
        /// </summary>
        private void SmtpLogonSettingsCheck()
        {
            // Labels and input fields are switched together so they always follow the logon check
            // box.
            bool UseAuth = m_UseAuth.Checked;
            User_name_lbl.Enabled = UseAuth;
            Password_lbl.Enabled = UseAuth;
            m_UserName.Enabled = UseAuth;
            m_UserPwd.Enabled = UseAuth;
        }

        /// <summary>
        /// handling the change of the 'Use SSL' checkbox state</summary>
        private void m_UseSSL_CheckedChanged(object sender, System.EventArgs e)
        {
            SslSettingsCheck();
        }
        /// <summary>
        ///  handling of the 'Use SSL' checkbox
        /// </summary>
        private void SslSettingsCheck()
        {
            bool UseSSLCheckBoxChecked = m_UseSSL.Checked;
            // Disabling only greys the box out and keeps its Checked value, which the getter still
            // reads.
            m_UseSSLImpl.Enabled = UseSSLCheckBoxChecked;
        }
        #endregion Events

        #region Dispose
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Forms Designer
        /// <summary>
        /// The Configure button shows a warning only when ShowPages returns false.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSMTPSettingsControl));
            this.label1 = new System.Windows.Forms.Label();
            this.m_Config_Button = new System.Windows.Forms.Button();
            this.helpIcon1 = new EllaVanLib.Controls.HelpIcon();
            this.m_UseSSLImpl = new System.Windows.Forms.CheckBox();
            this.m_UseSSL = new System.Windows.Forms.CheckBox();
            this.m_UserPwd = new System.Windows.Forms.MaskedTextBox();
            this.Password_lbl = new System.Windows.Forms.Label();
            this.m_UserName = new System.Windows.Forms.MaskedTextBox();
            this.User_name_lbl = new System.Windows.Forms.Label();
            this.m_UseAuth = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "SMTP Logon Settings:";
            //
            // m_Config_Button
            //
            this.m_Config_Button.Location = new System.Drawing.Point(249, 3);
            this.m_Config_Button.Name = "m_Config_Button";
            this.m_Config_Button.Size = new System.Drawing.Size(75, 23);
            this.m_Config_Button.TabIndex = 32;
            this.m_Config_Button.Text = "Configure...";
            this.m_Config_Button.UseVisualStyleBackColor = true;
            this.m_Config_Button.Click += new System.EventHandler( (sender, e)=>
            {
                if (EllaVanLib.TaskScheduler.CScheduledTaskMaster.ShowPages()){ return; }
                string msg = StringResources.ResourceText20();
                System.Windows.Forms.MessageBox.Show(msg, TargetProductName, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Exclamation);
            }); 
            //
            // helpIcon1
            //
            this.helpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon1.Image")));
            this.helpIcon1.Location = new System.Drawing.Point(213, 127);
            this.helpIcon1.Name = "helpIcon1";
            this.helpIcon1.Size = new System.Drawing.Size(16, 16);
            this.helpIcon1.TabIndex = 30;
            this.helpIcon1.TabStop = false;
            this.helpIcon1.ToolTipText = resources.GetString("helpIcon1.ToolTipText");
            //
            // m_UseSSLImpl
            //
            this.m_UseSSLImpl.AutoSize = true;
            this.m_UseSSLImpl.Location = new System.Drawing.Point(19, 127);
            this.m_UseSSLImpl.Name = "m_UseSSLImpl";
            this.m_UseSSLImpl.Size = new System.Drawing.Size(188, 17);
            this.m_UseSSLImpl.TabIndex = 29;
            this.m_UseSSLImpl.Text = "I want to specify connection method";
            this.m_UseSSLImpl.UseVisualStyleBackColor = true;
            //
            // m_UseSSL
            //
            this.m_UseSSL.AutoSize = true;
            this.m_UseSSL.Location = new System.Drawing.Point(0, 109);
            this.m_UseSSL.Name = "m_UseSSL";
            this.m_UseSSL.Size = new System.Drawing.Size(288, 17);
            this.m_UseSSL.TabIndex = 28;
            this.m_UseSSL.Text = "Use mail server that requires secure connection";
            this.m_UseSSL.UseVisualStyleBackColor = true;
            this.m_UseSSL.CheckedChanged += new System.EventHandler(this.m_UseSSL_CheckedChanged);
            //
            // m_UserPwd
            //
            this.m_UserPwd.Enabled = false;
            this.m_UserPwd.Location = new System.Drawing.Point(83, 80);
            this.m_UserPwd.Name = "m_UserPwd";
            this.m_UserPwd.Size = new System.Drawing.Size(240, 20);
            this.m_UserPwd.TabIndex = 27;
            this.m_UserPwd.UseSystemPasswordChar = true;
            //
            // Password_lbl
            //
            this.Password_lbl.AutoSize = true;
            this.Password_lbl.Location = new System.Drawing.Point(16, 83);
            this.Password_lbl.Name = "Password_lbl";
            this.Password_lbl.Size = new System.Drawing.Size(56, 13);
            this.Password_lbl.TabIndex = 26;
            this.Password_lbl.Text = "Password:";
            //
            // m_UserName
            //
            this.m_UserName.Enabled = false;
            this.m_UserName.Location = new System.Drawing.Point(83, 54);
            this.m_UserName.Name = "m_UserName";
            this.m_UserName.Size = new System.Drawing.Size(240, 20);
            this.m_UserName.TabIndex = 25;
            //
            // User_name_lbl
            //
            this.User_name_lbl.AutoSize = true;
            this.User_name_lbl.Location = new System.Drawing.Point(16, 57);
            this.User_name_lbl.Name = "User_name_lbl";
            this.User_name_lbl.Size = new System.Drawing.Size(61, 13);
            this.User_name_lbl.TabIndex = 24;
            this.User_name_lbl.Text = "User name:";
            //
            // m_UseAuth
            //
            this.m_UseAuth.AutoSize = true;
            this.m_UseAuth.Location = new System.Drawing.Point(0, 35);
            this.m_UseAuth.Name = "m_UseAuth";
            this.m_UseAuth.Size = new System.Drawing.Size(148, 17);
            this.m_UseAuth.TabIndex = 23;
            this.m_UseAuth.Text = "SMTP server requires logon";
            this.m_UseAuth.UseVisualStyleBackColor = true;
            this.m_UseAuth.CheckedChanged += new System.EventHandler(this.m_UseAuth_CheckedChanged);
            //
            // AdvancedSMTPSettingsControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_Config_Button);
            this.Controls.Add(this.helpIcon1);
            this.Controls.Add(this.m_UseSSLImpl);
            this.Controls.Add(this.m_UseSSL);
            this.Controls.Add(this.m_UserPwd);
            this.Controls.Add(this.Password_lbl);
            this.Controls.Add(this.m_UserName);
            this.Controls.Add(this.User_name_lbl);
            this.Controls.Add(this.m_UseAuth);
            this.Name = "AdvancedSMTPSettingsControl";
            this.Size = new System.Drawing.Size(323, 148);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
