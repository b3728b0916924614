/*
 * Shows a suggestion in a borderless, topmost, disabled pop-up that sizes itself to its text,
 * drawn centered in Fonts.OlChiki at 16 points. Visibility follows the Open property alone:
 * SetVisibleCore refuses to show the window while the open flag is false, so Show() or Visible =
 * true does nothing until Open is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Typer
{
    public class AutocompleteForm : Form
    {
        bool open = false;
        Font replacementFont;

        private System.ComponentModel.IContainer components = null;

        public AutocompleteForm()
        {
            InitializeComponent();
            ResizeRedraw = true;
            replacementFont = new Font(Fonts.OlChiki, 16);
        }

        public bool Open
        {
            get => open;
            set
            {
                // The flag must be set before Visible, since SetVisibleCore checks it; in the
                // other order, opening would leave the window hidden.
                open = value;
                Visible = value;
            }
        }

        // The pop-up takes no focus, so the letters go on into the window being typed in.
        protected override bool ShowWithoutActivation => true;

        // Show() only readies the pop-up: it appears while Open is set.
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && open);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // For text measuring 30 by 22 pixels the client area becomes 42 by 30, leaving 6
            // pixels of margin across and 4 down in all.
            ClientSize = TextRenderer.MeasureText(Text, replacementFont) + new Size(12, 8);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, replacementFont, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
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
            this.SuspendLayout();
            // 
            // AutocompleteForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Info;
            this.ClientSize = new Size(40, 32);
            this.Enabled = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "AutocompleteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
