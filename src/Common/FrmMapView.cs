/*
 * Shows the shared MapViewHandler.MapViews list and edits that same list in place, so Add and
 * Remove change it at once while Save persists it. The constructor makes sure the list exists,
 * then LoadList fills the view. Add and Remove call LoadList after each change, which keeps each
 * row index equal to its list index, and Remove relies on that match.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using FDOAddIn.MS32;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Lists, adds and removes the named map views in MapViewHandler.MapViews, and saves them.
    /// Add and Remove change the list at once; Save writes it to the map view file.
    /// </summary>
    public class FrmMapView : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listView_MapViews;
        private System.Windows.Forms.Label label_Name;
        private System.Windows.Forms.TextBox textBox_Name;
        private System.Windows.Forms.Label label_East;
        private System.Windows.Forms.TextBox textBox_East;
        private System.Windows.Forms.Label label_North;
        private System.Windows.Forms.TextBox textBox_North;
        private System.Windows.Forms.Label label_Buffer;
        private System.Windows.Forms.TextBox textBox_Buffer;
        private System.Windows.Forms.Button button_Add;
        private System.Windows.Forms.Button button_Remove;
        private System.Windows.Forms.Button button_Save;
        private System.Windows.Forms.Button button_Close;

        public FrmMapView()
        {
            InitializeComponent();

            // No view file was loaded: start an empty list.
            if (MapViewHandler.MapViews == null)
                MapViewHandler.MapViews = new ArrayList();

            // LoadList needs the non-null list set just above, because its foreach would throw on
            // null.
            LoadList();
        }

        /// <summary>
        /// Rebuilds every row from MapViews in list order, so row N shows element N. Numbers use
        /// the invariant culture, so 12.5 shows as "12.5" in any locale.
        /// </summary>
        private void LoadList()
        {
            this.listView_MapViews.Items.Clear();
            foreach (MapView view in MapViewHandler.MapViews)
                this.listView_MapViews.Items.Add(new ListViewItem(new string[] { view.Name,
                    view.Center_E.ToString(CultureInfo.InvariantCulture),
                    view.Center_N.ToString(CultureInfo.InvariantCulture),
                    view.Buffer.ToString(CultureInfo.InvariantCulture) }));
        }

        private static bool ParseNumber(TextBox box, out double value)
        {
            // Accepts a comma or a dot as the decimal mark by turning commas into dots before an
            // invariant parse, so " 12,5 " becomes "12.5" and gives 12.5. An empty box fails, and
            // so does "1,234.5", which becomes "1.234.5".
            return double.TryParse(box.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void button_Add_Click(object sender, EventArgs e)
        {
            string name = this.textBox_Name.Text.Trim();
            double east, north, buffer;
            // The checks run in order: name, then duplicate, then numbers. Any failure shows a
            // message and returns before the list changes, and the text boxes keep their contents.
            if (name.Length == 0)
            {
                MessageBox.Show(this, "Enter a name for the map view.", Text);
                return;
            }
            if (MapViewHandler.ContainsKey(name))
            {
                MessageBox.Show(this, "A map view named " + name + " already exists.", Text);
                return;
            }
            if (!ParseNumber(this.textBox_East, out east) || !ParseNumber(this.textBox_North, out north)
                || !ParseNumber(this.textBox_Buffer, out buffer))
            {
                MessageBox.Show(this, "Centre E, centre N and buffer must be numbers.", Text);
                return;
            }

            // Appends to the in-memory list, and LoadList then shows it as the last row.
            MapViewHandler.MapViews.Add(new MapView(name, east, north, buffer));
            LoadList();
        }

        private void button_Remove_Click(object sender, EventArgs e)
        {
            if (this.listView_MapViews.SelectedItems.Count == 0) return;
            // MultiSelect is off, so at most one row is selected, and its index is the list index
            // because LoadList builds the rows in list order.
            MapViewHandler.MapViews.RemoveAt(this.listView_MapViews.SelectedItems[0].Index);
            LoadList();
        }

        private void button_Save_Click(object sender, EventArgs e)
        {
            // Add and Remove have already changed the list; this only persists it.
            MapViewHandler.SaveMapViews();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Add is the AcceptButton, so Enter in a text box runs the Add checks. Close has no Click
        /// handler; its DialogResult of Cancel ends a modal showing and also answers Esc.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView_MapViews = new System.Windows.Forms.ListView();
            this.label_Name = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.label_East = new System.Windows.Forms.Label();
            this.textBox_East = new System.Windows.Forms.TextBox();
            this.label_North = new System.Windows.Forms.Label();
            this.textBox_North = new System.Windows.Forms.TextBox();
            this.label_Buffer = new System.Windows.Forms.Label();
            this.textBox_Buffer = new System.Windows.Forms.TextBox();
            this.button_Add = new System.Windows.Forms.Button();
            this.button_Remove = new System.Windows.Forms.Button();
            this.button_Save = new System.Windows.Forms.Button();
            this.button_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView_MapViews
            // 
            this.listView_MapViews.Columns.Add("Name", 140);
            this.listView_MapViews.Columns.Add("Centre E", 100);
            this.listView_MapViews.Columns.Add("Centre N", 100);
            this.listView_MapViews.Columns.Add("Buffer", 70);
            this.listView_MapViews.FullRowSelect = true;
            this.listView_MapViews.GridLines = true;
            this.listView_MapViews.HideSelection = false;
            this.listView_MapViews.MultiSelect = false;
            this.listView_MapViews.Location = new System.Drawing.Point(12, 12);
            this.listView_MapViews.Name = "listView_MapViews";
            this.listView_MapViews.Size = new System.Drawing.Size(430, 200);
            this.listView_MapViews.TabIndex = 0;
            this.listView_MapViews.View = System.Windows.Forms.View.Details;
            // 
            // labels and text boxes
            // 
            this.label_Name.AutoSize = true;
            this.label_Name.Location = new System.Drawing.Point(12, 222);
            this.label_Name.Text = "Name:";
            this.textBox_Name.Location = new System.Drawing.Point(12, 242);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(136, 22);
            this.textBox_Name.TabIndex = 1;
            this.label_East.AutoSize = true;
            this.label_East.Location = new System.Drawing.Point(154, 222);
            this.label_East.Text = "Centre E:";
            this.textBox_East.Location = new System.Drawing.Point(154, 242);
            this.textBox_East.Name = "textBox_East";
            this.textBox_East.Size = new System.Drawing.Size(96, 22);
            this.textBox_East.TabIndex = 2;
            this.label_North.AutoSize = true;
            this.label_North.Location = new System.Drawing.Point(256, 222);
            this.label_North.Text = "Centre N:";
            this.textBox_North.Location = new System.Drawing.Point(256, 242);
            this.textBox_North.Name = "textBox_North";
            this.textBox_North.Size = new System.Drawing.Size(96, 22);
            this.textBox_North.TabIndex = 3;
            this.label_Buffer.AutoSize = true;
            this.label_Buffer.Location = new System.Drawing.Point(358, 222);
            this.label_Buffer.Text = "Buffer:";
            this.textBox_Buffer.Location = new System.Drawing.Point(358, 242);
            this.textBox_Buffer.Name = "textBox_Buffer";
            this.textBox_Buffer.Size = new System.Drawing.Size(84, 22);
            this.textBox_Buffer.TabIndex = 4;
            // 
            // buttons
            // 
            this.button_Add.Location = new System.Drawing.Point(12, 276);
            this.button_Add.Name = "button_Add";
            this.button_Add.Size = new System.Drawing.Size(94, 30);
            this.button_Add.TabIndex = 5;
            this.button_Add.Text = "Add";
            this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
            this.button_Remove.Location = new System.Drawing.Point(112, 276);
            this.button_Remove.Name = "button_Remove";
            this.button_Remove.Size = new System.Drawing.Size(94, 30);
            this.button_Remove.TabIndex = 6;
            this.button_Remove.Text = "Remove";
            this.button_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            this.button_Save.Location = new System.Drawing.Point(248, 276);
            this.button_Save.Name = "button_Save";
            this.button_Save.Size = new System.Drawing.Size(94, 30);
            this.button_Save.TabIndex = 7;
            this.button_Save.Text = "Save";
            this.button_Save.Click += new System.EventHandler(this.button_Save_Click);
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Close.Location = new System.Drawing.Point(348, 276);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(94, 30);
            this.button_Close.TabIndex = 8;
            this.button_Close.Text = "Close";
            // 
            // FrmMapView
            // 
            this.AcceptButton = this.button_Add;
            this.CancelButton = this.button_Close;
            this.ClientSize = new System.Drawing.Size(454, 318);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.listView_MapViews,
                this.label_Name, this.textBox_Name, this.label_East, this.textBox_East,
                this.label_North, this.textBox_North, this.label_Buffer, this.textBox_Buffer,
                this.button_Add, this.button_Remove, this.button_Save, this.button_Close });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMapView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Map Views";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
