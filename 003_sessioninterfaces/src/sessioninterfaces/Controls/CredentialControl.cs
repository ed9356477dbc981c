/*
 * A user control that edits one set of server credentials with a checkbox, a login box and a
 * masked password box, all laid out by InitializeComponent. Callers read and write the values
 * through Creds. The checkbox decides whether the two text boxes can be edited.
 */
namespace sessioninterfaces.Controls
{
    using EllaVanLib;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class CredentialControl : UserControl
    {
        private IContainer components;
        private CheckBox cbUseCreds;
        private TextBox tbLogin;
        private TextBox tbPassword;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label6;

        public CredentialControl()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbUseCreds = new CheckBox();
            this.tbLogin = new TextBox();
            this.tbPassword = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label6 = new Label();
            base.SuspendLayout();
            this.cbUseCreds.AutoSize = true;
            this.cbUseCreds.Location = new Point(23, 50);
            this.cbUseCreds.Name = "cbUseCreds";
            this.cbUseCreds.Size = new Size(135, 17);
            this.cbUseCreds.TabIndex = 0;
            this.cbUseCreds.Text = "Use the following credentials";
            this.cbUseCreds.UseVisualStyleBackColor = true;
            this.cbUseCreds.CheckedChanged += new EventHandler(this.cbUseCreds_CheckedChanged);
            this.tbLogin.Location = new Point(83, 73);
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.Size = new Size(239, 20);
            this.tbLogin.TabIndex = 1;
            this.tbPassword.Location = new Point(83, 96);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new Size(239, 20);
            this.tbPassword.TabIndex = 2;
            this.tbPassword.UseSystemPasswordChar = true;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25f);
            this.label1.Location = new Point(20, 76);
            this.label1.Name = "label1";
            this.label1.Size = new Size(61, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Username:";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 99);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Password:";
            this.label3.Location = new Point(20, 16);
            this.label3.Name = "label3";
            this.label3.Size = new Size(302, 26);
            this.label3.TabIndex = 13;
            this.label3.Text = "If the Current User On Server checkbox was checked use the following credentials during all recurring tasks:";
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)204);
            this.label4.Location = new Point(-3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(97, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Server Credentials";
            this.label6.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label6.BorderStyle = BorderStyle.Fixed3D;
            this.label6.Location = new Point(53, 7);
            this.label6.Name = "label6";
            this.label6.Size = new Size(269, 1);
            this.label6.TabIndex = 12;
            this.label6.TextAlign = ContentAlignment.MiddleLeft;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.tbPassword);
            base.Controls.Add(this.tbLogin);
            base.Controls.Add(this.cbUseCreds);
            this.Name = "CredentialControl";
            base.Size = new Size(322, 119);
            base.Load += new EventHandler((object sender, EventArgs e) => { });
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Each get builds a new Credentials from the current control values, so changing the
        /// returned object does not change the control. The setter needs a non-null value.
        /// </summary>
        public Credentials Creds
        {
            get
            {
                Credentials credentials = new Credentials();
                credentials.Login = this.tbLogin.Text;
                credentials.Password = this.tbPassword.Text;
                credentials.UseCreds = this.cbUseCreds.Checked;
                return credentials;
            }
            set
            {
                this.tbLogin.Text = value.Login;
                this.tbPassword.Text = value.Password;
                this.cbUseCreds.Checked = value.UseCreds;
                // Assigning Checked the value it already has raises no CheckedChanged, so the
                // enabled state is refreshed here explicitly.
                this.SetControlsState();
            }
        }

        private void cbUseCreds_CheckedChanged(object sender, EventArgs e)
        {
            this.SetControlsState();
        }

        /// <summary>
        /// Disabled boxes keep their text, and Creds still returns it.
        /// </summary>
        private void SetControlsState()
        {
            bool enabled = this.cbUseCreds.Checked;
            this.tbPassword.Enabled = enabled;
            this.tbLogin.Enabled = enabled;
        }
    }
}
