namespace sessioninterfaces
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    public class NMCEnterprise : Form
    {
        private IContainer components;
        private Label label1;
        private Button button1;
        private LinkLabel linkLabel1;
        private PictureBox pictureBox1;

        public NMCEnterprise()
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
            ComponentResourceManager manager = new ComponentResourceManager(typeof(NMCEnterprise));
            this.label1 = new Label();
            this.button1 = new Button();
            this.linkLabel1 = new LinkLabel();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(476, 51);
            this.label1.TabIndex = 0;
            this.label1.Text = manager.GetString("label1.Text");
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Font = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.button1.Location = new Point(398, 411);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.linkLabel1.ActiveLinkColor = Color.RoyalBlue;
            this.linkLabel1.BackColor = Color.Transparent;
            this.linkLabel1.Font = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.linkLabel1.LinkArea = new LinkArea(51, 43);
            this.linkLabel1.Location = new Point(15, 409);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(286, 34);
            this.linkLabel1.TabIndex = 2;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "EllaVan Enterprise Management Console requires certain network ports to be opened. Click here to see the list of ports.";
            this.linkLabel1.TextAlign = ContentAlignment.TopRight;
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.pictureBox1.Image = (Image) manager.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(15, 63);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(458, 342);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            base.CancelButton = this.button1;
            base.ClientSize = new Size(485, 447);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.linkLabel1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "NMCEnterprise";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "EllaVan Enterprise Management Console";
            ((ISupportInitialize) this.pictureBox1).EndInit();
            base.ResumeLayout(false);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(StringResources.ResourceText22());
            }
            catch (Exception)
            {
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Color lightGray = Color.LightGray;
            Color white = Color.White;
            float angle = 30f;
            Graphics graphics = pevent.Graphics;
            Rectangle rect = new Rectangle(0, 0, base.Width, base.Height);
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, lightGray, white, angle);
            graphics.FillRectangle(brush, rect);
            brush.Dispose();
        }
    }
}
