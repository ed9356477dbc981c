namespace sessioninterfaces.Forms {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class Progress : Form
    {
        private IContainer components;
        private ProgressBar progressBar1;
        private Button button1;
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
            ComponentResourceManager manager = new ComponentResourceManager(typeof(Progress));
            this.progressBar1 = new ProgressBar();
            this.button1 = new Button();
            base.SuspendLayout();
            this.progressBar1.Location = new Point(0x10, 0x4d);
            this.progressBar1.Name = "progressBarFiles";
            this.progressBar1.Size = new Size(300, 0x17);
            this.progressBar1.TabIndex = 0;
            this.button1.Location = new Point(0x7f, 0x6a);
            this.button1.Name = "btnHide";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 1;
            this.button1.Text = "Hide";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += delegate (object sender, EventArgs e) {
                if (this.Cancel != null)
                {
                    this.Cancel(this, new CancelEventArgs(true));
                }
            };
            base.ClientSize = new Size(331, 0x86);
            base.Controls.Add(this.progressBar1);
            base.Controls.Add(this.button1);
            base.Icon = (Icon)manager.GetObject("$this.Icon");
            this.Name = "Progress";
            base.ResumeLayout(false);
        }

        public ProgressBarStyle Style
        {
            get
            {
                return this.progressBar1.Style;
            }
            set
            {
                this.progressBar1.Style = value;
            }
        }

        public int ProgressBarValue
        {
            get
            {
                return this.progressBar1.Value;
            }
            set
            {
                this.progressBar1.Value = value;
            }
        }

        public int Minimum
        {
            get
            {
                return this.progressBar1.Minimum;
            }
            set
            {
                this.progressBar1.Minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return this.progressBar1.Maximum;
            }
            set
            {
                this.progressBar1.Maximum = value;
            }
        }
    }
}
