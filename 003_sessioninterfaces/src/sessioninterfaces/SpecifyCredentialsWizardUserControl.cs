/*
 * A wizard page where the user picks either a default account or a custom user name and password.
 * The constructor stores the default name, builds the controls, then sets the default radio
 * button's label from a format string and checks it. Both radio buttons share one CheckedChanged
 * handler, which enables the text boxes only for the custom choice. Public properties let the
 * wizard read or set the choice and the credentials.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EllaVanLib;

namespace sessioninterfaces
{
    public class SpecifyCredentialsWizardUserControl : UserControl
    {
        private IContainer components;
        private RadioButton radioButton_UseDefaultAccount;
        private RadioButton radioButton_UseCustomAccount;
        private Label label1;
        private TextBox tbUserPass;
        private TextBox tbUserName;
        private Label label_UserName;
        private Label label_UserPass;
        private Label _DomainLine;
        private Label label2;
        /// <summary>
        /// True only while InitRestoreValues runs; read through IsLoadingData.
        /// </summary>
        private bool m_bLoadingData = false;
        private string m_DefaultAccount;

        public SpecifyCredentialsWizardUserControl(string defaultAccountName)
		{
            m_DefaultAccount = defaultAccountName;
            InitializeComponent();
            // Must follow InitializeComponent, because it uses the radio buttons created there.
            InitRestoreValues();
		}

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            radioButton_UseDefaultAccount = new RadioButton();
            radioButton_UseCustomAccount = new RadioButton();
            label1 = new Label();
            tbUserPass = new TextBox();
            tbUserName = new TextBox();
            label_UserName = new Label();
            label_UserPass = new Label();
            _DomainLine = new Label();
            label2 = new Label();
            this.SuspendLayout();
            // 
            // radioButton_UseDefaultAccount
            // 
            this.radioButton_UseDefaultAccount.AutoSize = true;
            this.radioButton_UseDefaultAccount.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioButton_UseDefaultAccount.Location = new System.Drawing.Point(9, 64);
            this.radioButton_UseDefaultAccount.Name = "radioButton_UseDefaultAccount";
            this.radioButton_UseDefaultAccount.Size = new System.Drawing.Size(79, 19);
            this.radioButton_UseDefaultAccount.TabIndex = 2;
            this.radioButton_UseDefaultAccount.TabStop = true;
            this.radioButton_UseDefaultAccount.Text = "Use SYSTEM";
            this.radioButton_UseDefaultAccount.UseVisualStyleBackColor = true;
            this.radioButton_UseDefaultAccount.CheckedChanged += new System.EventHandler(this.UseDefaultAccount_StateChange);
            // 
            // radioButton_UseCustomAccount
            // 
            this.radioButton_UseCustomAccount.AutoSize = true;
            this.radioButton_UseCustomAccount.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioButton_UseCustomAccount.Location = new System.Drawing.Point(9, 89);
            this.radioButton_UseCustomAccount.Name = "radioButton_UseCustomAccount";
            this.radioButton_UseCustomAccount.Size = new System.Drawing.Size(76, 19);
            this.radioButton_UseCustomAccount.TabIndex = 3;
            this.radioButton_UseCustomAccount.TabStop = true;
            this.radioButton_UseCustomAccount.Text = "Specify:";
            this.radioButton_UseCustomAccount.UseVisualStyleBackColor = true;
            this.radioButton_UseCustomAccount.CheckedChanged += new System.EventHandler(this.UseDefaultAccount_StateChange);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(6, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 15);
            this.label1.TabIndex = 4;
            this.label1.Text = "User or account name:";
            // 
            // tbUserPass
            // 
            this.tbUserPass.Location = new System.Drawing.Point(102, 141);
            this.tbUserPass.Name = "tbUserPass";
            this.tbUserPass.Size = new System.Drawing.Size(203, 20);
            this.tbUserPass.TabIndex = 5;
            this.tbUserPass.UseSystemPasswordChar = true;
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(102, 115);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(203, 20);
            this.tbUserName.TabIndex = 4;
            // 
            // label_UserName
            // 
            this.label_UserName.AutoSize = true;
            this.label_UserName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_UserName.Location = new System.Drawing.Point(24, 117);
            this.label_UserName.Name = "label_UserName";
            this.label_UserName.Size = new System.Drawing.Size(66, 15);
            this.label_UserName.TabIndex = 8;
            this.label_UserName.Text = "User name:";
            // 
            // label_UserPass
            // 
            this.label_UserPass.AutoSize = true;
            this.label_UserPass.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_UserPass.Location = new System.Drawing.Point(24, 143);
            this.label_UserPass.Name = "label_UserPass";
            this.label_UserPass.Size = new System.Drawing.Size(60, 15);
            this.label_UserPass.TabIndex = 9;
            this.label_UserPass.Text = "Password:";
            // 
            // _DomainLine
            // 
            this._DomainLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._DomainLine.Location = new System.Drawing.Point(112, 12);
            this._DomainLine.Name = "_DomainLine";
            this._DomainLine.Size = new System.Drawing.Size(391, 2);
            this._DomainLine.TabIndex = 140;
            this._DomainLine.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(6, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(487, 35);
            this.label2.TabIndex = 141;
            this.label2.Text = "Ellavan Auditor services installed on other computers will be started using the d" +
                "efault account. To specify an alternate account that will be used to run ";
            // 
            // SpecifyCredentialsWizardUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label_UserPass);
            this.Controls.Add(this.label_UserName);
            this.Controls.Add(this.tbUserName);
            this.Controls.Add(this.tbUserPass);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.radioButton_UseCustomAccount);
            this.Controls.Add(this.radioButton_UseDefaultAccount);
            this.Controls.Add(this._DomainLine);
            this.Name = "SpecifyCredentialsWizardUserControl";
            this.Size = new System.Drawing.Size(515, 286);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void InitRestoreValues()
        {
            m_bLoadingData = true;

            // A null default name becomes empty, so the label shows no name rather than failing.
            string sDefAccountName = (string.IsNullOrEmpty(m_DefaultAccount)) ? string.Empty : m_DefaultAccount;
            radioButton_UseDefaultAccount.Text = string.Format(Strings.strIUT_SpefyCredentialsSceneUCDefaultLabelMask, sDefAccountName);
            // Raises CheckedChanged, so the text boxes start disabled.
            radioButton_UseDefaultAccount.Checked = true;
            radioButton_UseCustomAccount.Checked = false;

            m_bLoadingData = false;
        }

        public string DefaultAccountName
        {
            get { return m_DefaultAccount; }
            set
            {
                m_DefaultAccount = value;
                radioButton_UseDefaultAccount.Text = string.Format(Strings.strIUT_SpefyCredentialsSceneUCDefaultLabelMask, m_DefaultAccount);
            }
        }


        /// <summary>
        /// Setting this changes both buttons, and each change refreshes the text boxes' enabled
        /// state.
        /// </summary>
        public bool UseDefaultAccount
        {
            get { return radioButton_UseDefaultAccount.Checked; }
            set
            {
                radioButton_UseCustomAccount.Checked = !value;
                radioButton_UseDefaultAccount.Checked = value;
            }
        }

        public string UserName
        {
            get { return tbUserName.Text; }
            set { tbUserName.Text = value; }
        }
        public string Password
        {
            get { return tbUserPass.Text; }
            set { tbUserPass.Text =value; }

        }

        /// <summary>
        /// Returns True while loading control data.
        /// Triggering state change events in this state is useless.
        /// </summary>
        private bool IsLoadingData
        {
            get { return m_bLoadingData; }
        }

        /// <summary>
        /// For example, checking the custom button enables both boxes, and checking the default
        /// button disables them.
        /// </summary>
        private void UseDefaultAccount_StateChange(object sender, EventArgs e)
        {
            tbUserName.Enabled = radioButton_UseCustomAccount.Checked;
            tbUserPass.Enabled = radioButton_UseCustomAccount.Checked;
        }
    }
}
