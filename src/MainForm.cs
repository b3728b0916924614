/*
 * Main settings window that ties saved preferences to the shared interceptor. Load copies each
 * preference into its control and into the interceptor, and every later control change writes the
 * value back to both and saves preferences at once. The form also owns the tray icon: a single
 * click toggles the interceptor, a double click reopens the window, and its menu opens the virtual
 * keyboard or exits. Closing either hides the form to the tray or, for a real close, releases the
 * keyboard hooks that MainForm_Shown installed.
 */
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Typer
{
    public class MainForm : Form
    {
        /// <summary>
        /// Set from Program.interceptor in Load before any control is changed, so the change
        /// handlers can rely on it.
        /// </summary>
        Interceptor ic;

        private System.ComponentModel.IContainer components = null;
        private CheckBox enableCheck;
        private CheckBox customKeyCheck;
        private ComboBox hotkeyCombo;
        private NotifyIcon notifyIcon;
        private CheckBox minimizeToTrayCheck;
        private Button editKeyBtn;
        private Button virtualKeyboardBtn;
        private Label label2;
        private Label label3;
        private CheckBox showTrayTipCheck;
        private Label label4;
        private Button editReplacementBtn;
        private CheckBox contextKeysCheck;
        private LabelEx makerInfo;
        private LabelEx howToUse;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // In debug mode the window gets a fixed position and a test text form is opened next
            // to it.
            if (Program.isDebug)
            {
                Location = new Point(700, 60);
                new TestTextForm().Show();
            }

            Text = "Ol Chiki Gaban";
            Icon = Properties.Resources.ic_app;
            makerInfo.Text = "About v1.0.0";

            ic = Program.interceptor;

            // Keeps the checkbox and tray icon in step whenever the interceptor is toggled, for
            // example from a tray click. Setting Checked fires enableCheck_CheckedChanged, so such
            // toggles are saved to preferences too.
            ic.ToggleCallbacks.Add(isEnabled =>
            {
                enableCheck.Checked = isEnabled;
                updateIcon();
            });

            ic.Enabled = Preferences.data.Enabled;


            // Items follow the order of ic.Hotkeys, so a combo index is directly a HotkeyIdx.
            for (int i = 0; i < ic.Hotkeys.Length; i++)
                hotkeyCombo.Items.Add(ic.Hotkeys[i]);

            // When true, this raises customKeyCheck_CheckedChanged, the only place that enables
            // the combo; the designer leaves it disabled.
            customKeyCheck.Checked = Preferences.data.CustomHotkey;

            // Without a custom hotkey, index 0 is forced. Setting SelectedIndex fires
            // hotkeyCombo_SelectedIndexChanged, which then stores 0 over the saved index. A saved
            // index outside the item range throws here.
            hotkeyCombo.SelectedIndex = ic.HotkeyIdx = customKeyCheck.Checked ? Preferences.data.HotkeyIdx : 0;

            minimizeToTrayCheck.Checked = Preferences.data.MinimizeToTray;
            showTrayTipCheck.Enabled = Preferences.data.MinimizeToTray;
            showTrayTipCheck.Checked = Preferences.data.ShowTrayTip;

            contextKeysCheck.Checked = Preferences.data.ContextualKeys;

            ContextMenu menu = new ContextMenu();

            MenuItem virtualKeyboardItem = new MenuItem() { Index = 0, Text = "Open &Virtual Keyboard" };
            MenuItem exitItem = new MenuItem() { Index = 1, Text = "E&xit" };

            // A right click also reaches notifyIcon_MouseClick and starts a pending toggle.
            // Clearing clicked here cancels it when the item is chosen within the double-click
            // time.
            virtualKeyboardItem.Click += (o, ps) => { clicked = false; VirtualKeyboard.ShowOne(); };
            // appClosing makes MainForm_FormClosing really close instead of hiding to the tray.
            exitItem.Click += (o, ps) => { appClosing = true; Close(); };

            menu.MenuItems.AddRange(new MenuItem[] { virtualKeyboardItem, exitItem });

            notifyIcon.ContextMenu = menu;
            // Created here but shown only in MainForm_Shown.
            ic.autoForm = new AutocompleteForm();

            Program.UpdateApp();
        }

        private void customKeyCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking resets the combo to index 0, and the combo's change handler then saves
            // that index as well.
            Preferences.data.CustomHotkey = hotkeyCombo.Enabled = customKeyCheck.Checked;

            if (!customKeyCheck.Checked)
                hotkeyCombo.SelectedIndex = 0;

            Preferences.Save();
        }

        private void enableCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            Preferences.data.Enabled = ic.Enabled = enableCheck.Checked;
            updateIcon();
            Preferences.Save();
        }

        void hotkeyCombo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Preferences.data.HotkeyIdx = ic.HotkeyIdx = hotkeyCombo.SelectedIndex;
            Preferences.Save();
        }

        /// <summary>
        /// A property that returns a new lambda on each read and is called as updateIcon(). The
        /// icon and tooltip text follow ic.Enabled.
        /// </summary>
        System.Action updateIcon => () =>
        {
            notifyIcon.Icon = ic.Enabled ? Properties.Resources.ic_nactive : Properties.Resources.ic_ninactive;
            notifyIcon.Text = "Ol Chiki Gaban - " + (ic.Enabled ? "Enabled" : "Disabled");
        };

        /// <summary>
        /// Set once the tray tip has been shown, so the tip appears at most once per run.
        /// </summary>
        bool balloonTipShown = false;
        /// <summary>
        /// Set only by the Exit menu item, to bypass hiding to the tray.
        /// </summary>
        bool appClosing = false;

        /// <summary>
        /// Tells single clicks from double clicks. The first click sets clicked and waits the
        /// system double-click time, for example 500 ms. A second click in that window returns at
        /// once, and the double-click handler clears clicked so the wait ends without toggling.
        /// Only an undisturbed single click flips ic.Enabled.
        /// </summary>
        private async void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (clicked)
                return;

            clicked = true;

            await Task.Delay(SystemInformation.DoubleClickTime);

            if (!clicked)
                return;

            clicked = false;

            ic.Enabled = !ic.Enabled;
        }

        bool clicked = false;

        void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            clicked = false;
            Show();
            Activate();
        }

        /// <summary>
        /// The autocomplete form is shown with Open false, then the keyboard hooks are installed;
        /// they stay until MainForm_FormClosing releases them.
        /// </summary>
        void MainForm_Shown(object sender, System.EventArgs e)
        {
            Activate();
            ic.autoForm.Open = false;
            ic.autoForm.Show();
            ic.SetHooks();
        }

        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hides instead of closing only for a user close with minimize-to-tray on and not from
            // Exit. Every other close, such as a shutdown or Exit, releases the hooks and lets the
            // form close.
            if (minimizeToTrayCheck.Checked && e.CloseReason == CloseReason.UserClosing && !appClosing)
            {
                e.Cancel = true;
                Hide();

                if (!balloonTipShown && Preferences.data.ShowTrayTip)
                {
                    notifyIcon.BalloonTipText = "Click the app icon in notification tray to on/off the keyboard. Double click to open options.";
                    notifyIcon.ShowBalloonTip(1000);
                    balloonTipShown = true;
                }
            }
            else
                ic.ReleaseHooks();
        }

        private void minimizeToTrayCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            showTrayTipCheck.Enabled = minimizeToTrayCheck.Checked;
            Preferences.data.MinimizeToTray = minimizeToTrayCheck.Checked;
            Preferences.Save();
        }

        private void showTrayTipCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            Preferences.data.ShowTrayTip = showTrayTipCheck.Checked;
            Preferences.Save();
        }

        private void editKeyBtn_Click(object sender, System.EventArgs e)
        {
            // ShowDialog blocks this form until the editor closes.
            new KeyEditor().ShowDialog();
        }

        private void contextKeysCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            Preferences.data.ContextualKeys = contextKeysCheck.Checked;
            Preferences.Save();
        }

        private void editReplacementBtn_Click(object sender, System.EventArgs e)
        {
            new ReplacementsEditor().ShowDialog();
        }

        private void virtualKeyboardBtn_Click(object sender, System.EventArgs e)
        {
            VirtualKeyboard.ShowOne();
        }

        /// <summary>
        /// Closes the virtual keyboard only when the main form really closes, not when it merely
        /// hides to the tray.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            VirtualKeyboard.CloseOne();
        }

        private void makerInfo_Click(object sender, System.EventArgs e)
        {
            new AboutForm().ShowDialog();
        }

        private void howToUse_Click(object sender, System.EventArgs e)
        {
            // Process.Start on a link hands it to the shell, which opens it in the default
            // browser.
            System.Diagnostics.Process.Start("https://typing-guide.example/how-to-use");
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container owns the tray icon, so disposing it removes the icon along
            // with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.enableCheck = new CheckBox();
            this.customKeyCheck = new CheckBox();
            this.hotkeyCombo = new ComboBox();
            this.notifyIcon = new NotifyIcon(this.components);
            this.minimizeToTrayCheck = new CheckBox();
            this.editKeyBtn = new Button();
            this.virtualKeyboardBtn = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.showTrayTipCheck = new CheckBox();
            this.label4 = new Label();
            this.editReplacementBtn = new Button();
            this.contextKeysCheck = new CheckBox();
            this.howToUse = new LabelEx();
            this.makerInfo = new LabelEx();
            this.SuspendLayout();
            // 
            // enableCheck
            // 
            this.enableCheck.AutoSize = true;
            this.enableCheck.Location = new Point(13, 18);
            this.enableCheck.Name = "enableCheck";
            this.enableCheck.Size = new Size(106, 17);
            this.enableCheck.TabIndex = 2;
            this.enableCheck.Text = "Enable keyboard";
            this.enableCheck.UseVisualStyleBackColor = true;
            this.enableCheck.CheckedChanged += new System.EventHandler(this.enableCheck_CheckedChanged);
            // 
            // customKeyCheck
            // 
            this.customKeyCheck.AutoSize = true;
            this.customKeyCheck.Location = new Point(13, 41);
            this.customKeyCheck.Name = "customKeyCheck";
            this.customKeyCheck.Size = new Size(96, 17);
            this.customKeyCheck.TabIndex = 3;
            this.customKeyCheck.Text = "Custom hotkey";
            this.customKeyCheck.UseVisualStyleBackColor = true;
            this.customKeyCheck.CheckedChanged += new System.EventHandler(this.customKeyCheck_CheckedChanged);
            // 
            // hotkeyCombo
            // 
            this.hotkeyCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.hotkeyCombo.Enabled = false;
            this.hotkeyCombo.FormattingEnabled = true;
            this.hotkeyCombo.Location = new Point(168, 37);
            this.hotkeyCombo.Name = "hotkeyCombo";
            this.hotkeyCombo.Size = new Size(142, 21);
            this.hotkeyCombo.TabIndex = 4;
            this.hotkeyCombo.SelectedIndexChanged += new System.EventHandler(this.hotkeyCombo_SelectedIndexChanged);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = ((Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new MouseEventHandler(this.notifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // minimizeToTrayCheck
            // 
            this.minimizeToTrayCheck.AutoSize = true;
            this.minimizeToTrayCheck.Location = new Point(13, 65);
            this.minimizeToTrayCheck.Name = "minimizeToTrayCheck";
            this.minimizeToTrayCheck.Size = new Size(280, 17);
            this.minimizeToTrayCheck.TabIndex = 6;
            this.minimizeToTrayCheck.Text = "Minimize to system tray on close (runs on background)";
            this.minimizeToTrayCheck.UseVisualStyleBackColor = true;
            this.minimizeToTrayCheck.CheckedChanged += new System.EventHandler(this.minimizeToTrayCheck_CheckedChanged);
            // 
            // editKeyBtn
            // 
            this.editKeyBtn.Location = new Point(168, 162);
            this.editKeyBtn.Name = "editKeyBtn";
            this.editKeyBtn.Size = new Size(137, 23);
            this.editKeyBtn.TabIndex = 7;
            this.editKeyBtn.Text = "Edit";
            this.editKeyBtn.UseVisualStyleBackColor = true;
            this.editKeyBtn.Click += new System.EventHandler(this.editKeyBtn_Click);
            // 
            // virtualKeyboardBtn
            // 
            this.virtualKeyboardBtn.Location = new Point(168, 218);
            this.virtualKeyboardBtn.Name = "virtualKeyboardBtn";
            this.virtualKeyboardBtn.Size = new Size(137, 23);
            this.virtualKeyboardBtn.TabIndex = 8;
            this.virtualKeyboardBtn.Text = "Open";
            this.virtualKeyboardBtn.UseVisualStyleBackColor = true;
            this.virtualKeyboardBtn.Click += new System.EventHandler(this.virtualKeyboardBtn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 167);
            this.label2.Name = "label2";
            this.label2.Size = new Size(86, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Key assignments";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 223);
            this.label3.Name = "label3";
            this.label3.Size = new Size(83, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Virtual keyboard";
            // 
            // showTrayTipCheck
            // 
            this.showTrayTipCheck.AutoSize = true;
            this.showTrayTipCheck.Location = new Point(32, 89);
            this.showTrayTipCheck.Name = "showTrayTipCheck";
            this.showTrayTipCheck.Size = new Size(157, 17);
            this.showTrayTipCheck.TabIndex = 11;
            this.showTrayTipCheck.Text = "Show tip on tray icon usage";
            this.showTrayTipCheck.UseVisualStyleBackColor = true;
            this.showTrayTipCheck.CheckedChanged += new System.EventHandler(this.showTrayTipCheck_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(12, 196);
            this.label4.Name = "label4";
            this.label4.Size = new Size(75, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Replacements";
            // 
            // editReplacementBtn
            // 
            this.editReplacementBtn.Location = new Point(168, 190);
            this.editReplacementBtn.Name = "editReplacementBtn";
            this.editReplacementBtn.Size = new Size(137, 23);
            this.editReplacementBtn.TabIndex = 12;
            this.editReplacementBtn.Text = "Edit";
            this.editReplacementBtn.UseVisualStyleBackColor = true;
            this.editReplacementBtn.Click += new System.EventHandler(this.editReplacementBtn_Click);
            // 
            // contextKeysCheck
            // 
            this.contextKeysCheck.AutoSize = true;
            this.contextKeysCheck.Location = new Point(13, 112);
            this.contextKeysCheck.Name = "contextKeysCheck";
            this.contextKeysCheck.Size = new Size(168, 17);
            this.contextKeysCheck.TabIndex = 14;
            this.contextKeysCheck.Text = "Switch keys based on context";
            this.contextKeysCheck.UseVisualStyleBackColor = true;
            this.contextKeysCheck.CheckedChanged += new System.EventHandler(this.contextKeysCheck_CheckedChanged);
            // 
            // howToUse
            // 
            this.howToUse.AutoSize = true;
            this.howToUse.Location = new Point(12, 267);
            this.howToUse.Name = "howToUse";
            this.howToUse.Size = new Size(67, 13);
            this.howToUse.TabIndex = 15;
            this.howToUse.Text = "How to use?";
            this.howToUse.Click += new System.EventHandler(this.howToUse_Click);
            // 
            // makerInfo
            // 
            this.makerInfo.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.makerInfo.Location = new Point(227, 262);
            this.makerInfo.Name = "makerInfo";
            this.makerInfo.Size = new Size(83, 18);
            this.makerInfo.TabIndex = 5;
            this.makerInfo.Text = "About v0.0.1";
            this.makerInfo.TextAlign = ContentAlignment.BottomRight;
            this.makerInfo.Click += new System.EventHandler(this.makerInfo_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(322, 293);
            this.Controls.Add(this.howToUse);
            this.Controls.Add(this.contextKeysCheck);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.editReplacementBtn);
            this.Controls.Add(this.showTrayTipCheck);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.virtualKeyboardBtn);
            this.Controls.Add(this.editKeyBtn);
            this.Controls.Add(this.minimizeToTrayCheck);
            this.Controls.Add(this.makerInfo);
            this.Controls.Add(this.hotkeyCombo);
            this.Controls.Add(this.customKeyCheck);
            this.Controls.Add(this.enableCheck);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Typer";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
