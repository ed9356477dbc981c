/*
 * Builds a fixed dialog whose public account box and two check boxes the caller reads after
 * ShowDialog; OK and Cancel close it through their DialogResult values, and Enter and Esc are
 * mapped to them.
 */
using System;
using System.Windows.Forms;

namespace PENLib
{
    /// <summary>
    /// Asks PenTemplateEditor's Test for the account to build the notification for and whether
    /// to open it in the browser, send it by mail, or both.
    /// </summary>
    public class TemplateEditorTestOptionsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblAccName;
        public System.Windows.Forms.TextBox tbAccName;
        public System.Windows.Forms.CheckBox cbWeb;
        public System.Windows.Forms.CheckBox cbMail;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// An SMS template has no page to show, so for it the browser option is hidden and off.
        /// </summary>
        public TemplateEditorTestOptionsForm(bool bSmsTemplate)
        {
            InitializeComponent();
            if (bSmsTemplate)
            {
                // Unchecked as well as hidden, so a caller reading cbWeb.Checked never opens a
                // browser for an SMS template.
                cbWeb.Checked = false;
                cbWeb.Visible = false;
            }
        }

        private void InitializeComponent()
        {
            this.lblAccName = new System.Windows.Forms.Label();
            this.tbAccName = new System.Windows.Forms.TextBox();
            this.cbWeb = new System.Windows.Forms.CheckBox();
            this.cbMail = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAccName
            // 
            this.lblAccName.AutoSize = true;
            this.lblAccName.Location = new System.Drawing.Point(9, 9);
            this.lblAccName.Name = "lblAccName";
            this.lblAccName.TabIndex = 0;
            this.lblAccName.Text = "Test account (sAMAccountName):";
            // 
            // tbAccName
            // 
            this.tbAccName.Location = new System.Drawing.Point(12, 27);
            this.tbAccName.Name = "tbAccName";
            this.tbAccName.Size = new System.Drawing.Size(280, 20);
            this.tbAccName.TabIndex = 1;
            // 
            // cbWeb
            // 
            this.cbWeb.AutoSize = true;
            this.cbWeb.Checked = true;
            this.cbWeb.Location = new System.Drawing.Point(12, 56);
            this.cbWeb.Name = "cbWeb";
            this.cbWeb.TabIndex = 2;
            this.cbWeb.Text = "Open the notification in the browser";
            this.cbWeb.UseVisualStyleBackColor = true;
            // 
            // cbMail
            // 
            this.cbMail.AutoSize = true;
            this.cbMail.Location = new System.Drawing.Point(12, 79);
            this.cbMail.Name = "cbMail";
            this.cbMail.TabIndex = 3;
            this.cbMail.Text = "Send the notification by e-mail";
            this.cbMail.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(136, 108);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(217, 108);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // TemplateEditorTestOptionsForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(304, 141);
            this.Controls.Add(this.lblAccName);
            this.Controls.Add(this.tbAccName);
            this.Controls.Add(this.cbWeb);
            this.Controls.Add(this.cbMail);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemplateEditorTestOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Test Template";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
