/*
 * Shows a map of strings to replace, each with a replacement and an order key, as an editable grid
 * in a fixed-size form. Load and Reset copy a map from Program.interceptor into a new bound list,
 * sorted by order key. Save rebuilds a map from that list, hands it back to the interceptor, saves
 * it and closes the form.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Typer
{
    public class ReplacementsEditor : Form
    {
        BindingList<ReplacementData> source;
        Font olChikiFont;

        private IContainer components = null;
        private DataGridView dataGridView;
        private Button saveBtn;
        private Button resetBtn;
        private Button addBtn;

        public ReplacementsEditor()
        {
            InitializeComponent();
            olChikiFont = new Font(Fonts.OlChiki, 11);
        }

        private void ReplacementsEditor_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ic_app;
            SetSource(Program.interceptor.CurrentReplacementMap);
        }

        private void SetSource(ImmutableDictionary<string, (string, long)> map)
        {
            // A fresh list each time means Reset drops any unsaved edits and added rows.
            source = new BindingList<ReplacementData>();

            foreach (var m in map.OrderBy(m => m.Value.Item2))
            {
                source.Add(new ReplacementData() { OrderKey = m.Value.Item2, ToReplace = m.Key, ReplaceWith = m.Value.Item1 });
            }

            dataGridView.DataSource = source;

            // The Ol Chiki font goes on the first two columns only.
            dataGridView.Columns[0].DefaultCellStyle.Font =
                dataGridView.Columns[1].DefaultCellStyle.Font = olChikiFont;
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            var newMap = new Dictionary<string, (string, long)>();
            // A new row has no order key yet: it goes after the last one.
            var lastOrderKey = source.Select(x => x.OrderKey).DefaultIfEmpty().Max();

            foreach (var x in source)
            {
                if (string.IsNullOrEmpty(x.ToReplace))
                    continue;

                // With existing keys 3 and 7, two new rows (key 0) get 8 and then 9. If two rows
                // share a ToReplace, the later row overwrites the earlier one.
                newMap[x.ToReplace] = (x.ReplaceWith ?? "", x.OrderKey > 0 ? x.OrderKey : ++lastOrderKey);
            }

            Program.interceptor.CurrentReplacementMap = newMap.ToImmutableDictionary();
            Program.interceptor.SaveReplacementMap();
            Close();
        }

        void resetBtn_Click(object sender, EventArgs e)
        {
            SetSource(Program.interceptor.DefaultReplacementMap);
        }

        // Rows are added here rather than through the grid's new row, which Mono's grid can't
        // commit when it is bound to a list.
        void addBtn_Click(object sender, EventArgs e)
        {
            source.Add(new ReplacementData());
            // Putting the current cell on the new row's first cell lets the user start typing
            // there at once.
            dataGridView.CurrentCell = dataGridView.Rows[source.Count - 1].Cells[0];
            dataGridView.Focus();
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
            this.addBtn = new Button();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = Color.White;
            this.dataGridView.BorderStyle = BorderStyle.None;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.GridColor = Color.Gainsboro;
            this.dataGridView.Location = new Point(12, 12);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowTemplate.Height = 26;
            this.dataGridView.Size = new Size(328, 426);
            this.dataGridView.TabIndex = 0;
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
            // addBtn
            // 
            this.addBtn.Location = new Point(175, 455);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new Size(75, 23);
            this.addBtn.TabIndex = 3;
            this.addBtn.Text = "Add";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new EventHandler(this.addBtn_Click);
            // 
            // ReplacementsEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(343, 490);
            this.Controls.Add(this.addBtn);
            this.Controls.Add(this.resetBtn);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.dataGridView);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReplacementsEditor";
            this.Text = "Replacements Editor";
            this.Load += new EventHandler(this.ReplacementsEditor_Load);
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
