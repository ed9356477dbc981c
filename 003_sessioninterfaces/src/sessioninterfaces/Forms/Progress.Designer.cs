namespace sessioninterfaces.Forms {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class Progress : Form
    {
        private IContainer components;
        private ProgressBar progressBarFiles;
        private Button btnHide;
        public event CancelEventHandler Cancel;

        public Progress()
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Progress));
            this.progressBarFiles = new ProgressBar();
            this.btnHide = new Button();
            base.SuspendLayout();
            this.progressBarFiles.Location = new Point(16, 77);
            this.progressBarFiles.Name = "progressBarFiles";
            this.progressBarFiles.Size = new Size(300, 23);
            this.progressBarFiles.TabIndex = 0;
            this.btnHide.Location = new Point(127, 106);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new Size(75, 23);
            this.btnHide.TabIndex = 1;
            this.btnHide.Text = "Hide";
            this.btnHide.UseVisualStyleBackColor = true;
            this.btnHide.Click += delegate (object sender, EventArgs e) {
                if (this.Cancel != null)
                {
                    this.Cancel(this, new CancelEventArgs(true));
                }
            };
            base.ClientSize = new Size(331, 134);
            base.Controls.Add(this.progressBarFiles);
            base.Controls.Add(this.btnHide);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Progress";
            base.ResumeLayout(false);
        }

        public ProgressBarStyle Style
        {
            get
            {
                return this.progressBarFiles.Style;
            }
            set
            {
                this.progressBarFiles.Style = value;
            }
        }

        public int ProgressBarValue
        {
            get
            {
                return this.progressBarFiles.Value;
            }
            set
            {
                this.progressBarFiles.Value = value;
            }
        }

        public int Minimum
        {
            get
            {
                return this.progressBarFiles.Minimum;
            }
            set
            {
                this.progressBarFiles.Minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return this.progressBarFiles.Maximum;
            }
            set
            {
                this.progressBarFiles.Maximum = value;
            }
        }
    }
}
