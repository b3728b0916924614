/*
 * Shows one window that lays out the interceptor's current key map as tiles, each with the key
 * name, its shifted output and its normal output. The static ShowOne makes a new window only when
 * there is none or the last one was closed and disposed. It rebuilds every tile from the map on
 * each call, then shows and raises the window; CloseOne closes it if it is still alive.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Typer
{
    public class VirtualKeyboard : Form
    {
        static VirtualKeyboard openOne;
        Font olChikiFont;

        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel keysPanel;

        public VirtualKeyboard()
        {
            InitializeComponent();
            Icon = Properties.Resources.ic_app;
            olChikiFont = new Font(Fonts.OlChiki, 12);
        }

        public static void ShowOne()
        {
            if (openOne == null || openOne.IsDisposed)
                openOne = new VirtualKeyboard();

            openOne.ShowKeyMap();
            openOne.Show();
            openOne.BringToFront();
        }

        public static void ShowOne(Point location)
        {
            ShowOne();
            openOne.Location = location;
        }

        public static void CloseOne()
        {
            if (openOne != null && !openOne.IsDisposed)
                openOne.Close();
        }

        private void ShowKeyMap()
        {
            // Disposing a control also removes it from the panel, so the count falls on each pass
            // and the old tiles are freed, not just detached.
            while (keysPanel.Controls.Count > 0)
                keysPanel.Controls[0].Dispose();

            var map = Program.interceptor.CurrentKeyMap;

            foreach (var code in Program.interceptor.KeyMapDictOrder)
            {
                var key = new KeyData() { Code = code, Normal = map[code].Item1, Shift = map[code].Item2 };
                // With the default 3-pixel margins each tile takes 72 pixels across, so the padded
                // panel's 720-pixel inner width fits ten tiles per row.
                var keyPanel = new Panel() { BorderStyle = BorderStyle.FixedSingle, Size = new Size(66, 56) };

                keyPanel.Controls.Add(new Label() { AutoSize = true, Location = new Point(2, 2), Text = key.Key });
                keyPanel.Controls.Add(new Label() { AutoSize = true, Location = new Point(36, 2), Font = olChikiFont, Text = key.Shift });
                keyPanel.Controls.Add(new Label() { AutoSize = true, Location = new Point(4, 26), Font = olChikiFont, Text = key.Normal });
                keysPanel.Controls.Add(keyPanel);
            }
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
            this.keysPanel = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // keysPanel
            // 
            this.keysPanel.Dock = DockStyle.Fill;
            this.keysPanel.Name = "keysPanel";
            this.keysPanel.Padding = new Padding(6);
            this.keysPanel.TabIndex = 0;
            // 
            // VirtualKeyboard
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(732, 322);
            this.Controls.Add(this.keysPanel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VirtualKeyboard";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Virtual Keyboard";
            this.ResumeLayout(false);
        }
    }
}
