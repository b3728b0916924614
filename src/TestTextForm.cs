/*
 * Hosts a borderless multiline text box in a small window and makes Ctrl+Backspace delete the word
 * before the caret.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Typer
{
    public class TestTextForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox textBox1;

        public TestTextForm()
        {
            InitializeComponent();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Back))
            {
                // Ctrl+Shift+Left selects back to the previous word boundary, then Backspace
                // deletes that selection.
                SendKeys.SendWait("^+{LEFT}{BACKSPACE}");
                // True marks the key as handled, so the text box never sees the original
                // Ctrl+Backspace.
                return true;
            }
            else
                return base.ProcessCmdKey(ref msg, keyData);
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
            this.textBox1 = new TextBox();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.textBox1.AutoCompleteSource = AutoCompleteSource.RecentlyUsedList;
            this.textBox1.BorderStyle = BorderStyle.None;
            this.textBox1.Font = new Font("Calibri", 26F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(537, 255);
            this.textBox1.TabIndex = 0;
            // 
            // TestTextForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(561, 279);
            this.Controls.Add(this.textBox1);
            this.Location = new Point(20, 20);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TestTextForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Test Text";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
