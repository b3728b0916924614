/*
 * Shows a fixed-size About dialog with no minimize or maximize box. The constructor builds a logo,
 * four labels and an OK button at fixed positions, and the Load handler fills them from Info and
 * the app resources. OK is both AcceptButton and CancelButton, so Enter, Escape or a click all run
 * Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Typer
{
    public class AboutForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox logoBox;
        private Label nameLabel;
        private Label versionLabel;
        private Label copyrightLabel;
        private Label descLabel;
        private Button okBtn;

        public AboutForm()
        {
            InitializeComponent();
        }

        private void AboutForm_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ic_app;
            logoBox.Image = Properties.Resources.app_logo;
            nameLabel.Text = Info.Name;
            versionLabel.Text = "Version " + Info.Version;
            copyrightLabel.Text = Info.Copyright;
            descLabel.Text = Info.Desc;
            // The layout is absolute, so hiding an empty description only leaves a gap above OK.
            descLabel.Visible = Info.Desc.Length > 0;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.logoBox = new PictureBox();
            this.nameLabel = new Label();
            this.versionLabel = new Label();
            this.copyrightLabel = new Label();
            this.descLabel = new Label();
            this.okBtn = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logoBox
            // 
            this.logoBox.Location = new Point(12, 12);
            this.logoBox.Name = "logoBox";
            this.logoBox.Size = new Size(64, 64);
            this.logoBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.logoBox.TabIndex = 0;
            this.logoBox.TabStop = false;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.nameLabel.Location = new Point(88, 12);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.TabIndex = 1;
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(89, 38);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.TabIndex = 2;
            // 
            // copyrightLabel
            // 
            this.copyrightLabel.AutoSize = true;
            this.copyrightLabel.Location = new Point(89, 58);
            this.copyrightLabel.Name = "copyrightLabel";
            this.copyrightLabel.TabIndex = 3;
            // 
            // descLabel
            // 
            this.descLabel.Location = new Point(89, 80);
            this.descLabel.Name = "descLabel";
            this.descLabel.Size = new Size(220, 30);
            this.descLabel.TabIndex = 4;
            // 
            // okBtn
            // 
            this.okBtn.Location = new Point(234, 116);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new Size(75, 23);
            this.okBtn.TabIndex = 5;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new EventHandler(this.okBtn_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.okBtn;
            this.ClientSize = new Size(321, 151);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.descLabel);
            this.Controls.Add(this.copyrightLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.logoBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.Load += new EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
