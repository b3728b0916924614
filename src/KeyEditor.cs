/*
 * Lets the user edit the interceptor's key map in a grid. Rows come from the current map on load
 * or from the default map on Reset, always in the interceptor's KeyMapDictOrder. Edits stay in the
 * bound list until Save builds an immutable map from it, hands that map to the interceptor,
 * persists it and closes the form.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


namespace Typer
{
    public class KeyEditor : Form
    {
        BindingList<KeyData> source;
        Font olChikiFont;

        private IContainer components = null;
        private DataGridView dataGridView;
        private Button saveBtn;
        private Button resetBtn;

        public KeyEditor()
        {
            InitializeComponent();
            olChikiFont = new Font(Fonts.OlChiki, 11);
        }

        private void KeyEditor_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ic_app;
            SetSource(Program.interceptor.CurrentKeyMap);
        }

        /// <summary>
        /// Builds a new row list on every call, so Reset drops unsaved edits. map[k] throws
        /// KeyNotFoundException if the order names a code the map lacks.
        /// </summary>
        private void SetSource(ImmutableDictionary<uint, (string, string)> map)
        {
            source = new BindingList<KeyData>();

            foreach (var k in Program.interceptor.KeyMapDictOrder)
            {
                var m = map[k];

                source.Add(new KeyData() { Code = k, Normal = m.Item1, Shift = m.Item2, });
            }

            dataGridView.DataSource = source;

            // Only the code column is locked; columns 1 and 2 stay editable and get the font set
            // below.
            dataGridView.Columns[0].ReadOnly = true;

            var style = dataGridView.DefaultCellStyle;

            // Copying the plain colours into the selection colours hides the selection highlight.
            style.SelectionBackColor = style.BackColor;
            style.SelectionForeColor = style.ForeColor;

            dataGridView.ColumnHeadersDefaultCellStyle = style;

            dataGridView.Columns[1].DefaultCellStyle.Font =
                dataGridView.Columns[2].DefaultCellStyle.Font = olChikiFont;

            style.Padding = new Padding(8, 0, 8, 0);
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            var newMap = new Dictionary<uint, (string, string)>();

            foreach (var x in source)
            {
                // Empty cells bind as null and are saved as empty strings. Add throws
                // ArgumentException if two rows share a code.
                newMap.Add(x.Code, (x.Normal ?? "", x.Shift ?? ""));
            }

            // Nothing reaches the interceptor before this point, so closing the form any other way
            // discards the edits.
            Program.interceptor.CurrentKeyMap = newMap.ToImmutableDictionary();
            Program.interceptor.SaveKeyMap();
            Close();
        }

        void resetBtn_Click(object sender, EventArgs e)
        {
            SetSource(Program.interceptor.DefaultKeyMap);
        }

        private void KeyEditor_Shown(object sender, EventArgs e)
        {
            // Opens the virtual keyboard 20 pixels right of the editor's right edge, level with
            // its top. For example, a form at X 100 with width 359 puts it at X 479.
            VirtualKeyboard.ShowOne(new Point() { X = Location.X + Size.Width + 20, Y = Location.Y});
        }

        void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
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
            this.dataGridView = new DataGridView();
            this.saveBtn = new Button();
            this.resetBtn = new Button();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = Color.White;
            this.dataGridView.BorderStyle = BorderStyle.None;
            this.dataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            this.dataGridView.EnableHeadersVisualStyles = false;
            this.dataGridView.GridColor = Color.Gainsboro;
            this.dataGridView.Location = new Point(12, 12);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowTemplate.Height = 26;
            this.dataGridView.Size = new Size(328, 426);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            // 
            // saveBtn
            // 
            this.saveBtn.Location = new Point(256, 455);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new Size(75, 23);
            this.saveBtn.TabIndex = 1;
            this.saveBtn.Text = "Save";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new EventHandler(this.saveBtn_Click);
            // 
            // resetBtn
            // 
            this.resetBtn.Location = new Point(13, 455);
            this.resetBtn.Name = "resetBtn";
            this.resetBtn.Size = new Size(106, 23);
            this.resetBtn.TabIndex = 2;
            this.resetBtn.Text = "Reset to default";
            this.resetBtn.UseVisualStyleBackColor = true;
            this.resetBtn.Click += new EventHandler(this.resetBtn_Click);
            // 
            // KeyEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(343, 490);
            this.Controls.Add(this.resetBtn);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.dataGridView);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyEditor";
            this.Text = "Key Editor";
            this.Load += new EventHandler(this.KeyEditor_Load);
            this.Shown += new EventHandler(this.KeyEditor_Shown);
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
