/*
 * A user control with a checkbox and login and password boxes, exposed together as a Credentials
 * value; the login and password boxes are enabled only while the checkbox is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PENLib {
public class CredentialControl : System.Windows.Forms.UserControl {
    public CredentialControl() {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private IContainer components;

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        this.m_ChkUseCreds = new CheckBox();
        this.m_TxtLogin = new TextBox();
        this.m_TxtPassword = new TextBox();
        this.m_LblLogin = new Label();
        this.m_LblPassword = new Label();
        this.m_LblGroupTitle = new Label();
        this.m_LblLine = new Label();
        this.SuspendLayout();

        m_ChkUseCreds.Location = new System.Drawing.Point(23, 16);
        m_ChkUseCreds.Name = "m_ChkUseCreds";
        m_ChkUseCreds.Size = new System.Drawing.Size(298, 51);
        m_ChkUseCreds.TabIndex = 0;
        m_ChkUseCreds.Text = ReportPeriodControl_Overrides.BtSpecCreds;
        m_ChkUseCreds.UseVisualStyleBackColor = true;
        this.m_ChkUseCreds.CheckedChanged += new System.EventHandler(this.m_ChkUseCreds_CheckedChanged);

        this.m_TxtLogin.Location = new System.Drawing.Point(83, 73);
        this.m_TxtLogin.Name = "m_TxtLogin";
        this.m_TxtLogin.Size = new System.Drawing.Size(239, 20);
        this.m_TxtLogin.TabIndex = 1;

        this.m_TxtPassword.Location = new System.Drawing.Point(83, 96);
        this.m_TxtPassword.Name = "m_TxtPassword";
        this.m_TxtPassword.Size = new System.Drawing.Size(239, 20);
        this.m_TxtPassword.TabIndex = 2;
        this.m_TxtPassword.UseSystemPasswordChar = true;

        this.m_LblLogin.AutoSize = true;
        this.m_LblLogin.Font = new System.Drawing.Font(
            "Microsoft Sans Serif", 8.25F);
        this.m_LblLogin.Location = new System.Drawing.Point(20, 76);
        this.m_LblLogin.Name = "m_LblLogin";
        this.m_LblLogin.Size = new System.Drawing.Size(61, 13);
        this.m_LblLogin.TabIndex = 3;
        this.m_LblLogin.Text = ReportPeriodControl_Overrides.LabelUser;

        this.m_LblPassword.AutoSize = true;
        this.m_LblPassword.Location = new System.Drawing.Point(20, 99);
        this.m_LblPassword.Name = "m_LblPassword";
        this.m_LblPassword.Size = new System.Drawing.Size(56, 13);
        this.m_LblPassword.TabIndex = 4;
        this.m_LblPassword.Text = ReportPeriodControl_Overrides.LabelPwd;

        this.m_LblGroupTitle.AutoSize = true;
        this.m_LblGroupTitle.Font = new System.Drawing.Font(
            "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, 
            System.Drawing.GraphicsUnit.Point, 204);
        this.m_LblGroupTitle.Location = new System.Drawing.Point(-3, 0);
        this.m_LblGroupTitle.Name = "m_LblGroupTitle";
        this.m_LblGroupTitle.Size = new System.Drawing.Size(85, 13);
        this.m_LblGroupTitle.TabIndex = 11;
        this.m_LblGroupTitle.Text = ReportPeriodControl_Overrides.LabelGrpTitle;

        this.m_LblLine.Anchor = ((AnchorStyles) (((AnchorStyles.Top | AnchorStyles.Left) 
                    | AnchorStyles.Right)));
        this.m_LblLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.m_LblLine.Location = new System.Drawing.Point(53, 7);
        this.m_LblLine.Name = "m_LblLine";
        this.m_LblLine.Size = new System.Drawing.Size(269, 1);
        this.m_LblLine.TabIndex = 12;
        this.m_LblLine.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.m_LblGroupTitle);
        this.Controls.Add(this.m_LblLine);
        this.Controls.Add(this.m_LblPassword);
        this.Controls.Add(this.m_LblLogin);
        this.Controls.Add(this.m_TxtPassword);
        this.Controls.Add(this.m_TxtLogin);
        this.Controls.Add(this.m_ChkUseCreds);
        this.Name = "CredentialControl";
        this.Size = new System.Drawing.Size(324, 119);

        Load += delegate{ };

        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    /// <summary>
    /// The getter builds a new Credentials on each read, so changing the returned object does not
    /// touch the control. The setter calls OnUseCredentialsChecked itself because assigning Checked
    /// an unchanged value raises no CheckedChanged, and the boxes would otherwise keep their old
    /// enabled state.
    /// </summary>
    public Credentials Creds {
        get {
            Credentials info = new Credentials();
            info.Login = m_TxtLogin.Text;
            info.Password = m_TxtPassword.Text;
            info.UseCreds = m_ChkUseCreds.Checked;
            return info;
        }
        set {
        	m_TxtLogin.Text = value.Login;
            m_TxtPassword.Text = value.Password;
            m_ChkUseCreds.Checked = value.UseCreds;
            OnUseCredentialsChecked();
        }
    }

    public void SelectLoginField(){
        m_TxtLogin.Select();
    }

    private Label m_LblLine;
    private Label m_LblGroupTitle;
    private Label m_LblPassword;
    private Label m_LblLogin;
    private TextBox m_TxtPassword;
    private TextBox m_TxtLogin;
    private CheckBox m_ChkUseCreds;


    #region event handlers
    private void m_ChkUseCreds_CheckedChanged(object sender, EventArgs e) {
        OnUseCredentialsChecked();
    }

    /// <summary>
    /// Both text boxes share one enabled state, copied from the checkbox.
    /// </summary>
    private void OnUseCredentialsChecked() {
        bool useCredentials = m_ChkUseCreds.Checked;
        m_TxtPassword.Enabled =
        m_TxtLogin.Enabled = useCredentials;
    }

    #endregion
}
}
