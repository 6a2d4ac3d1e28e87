/*
 * Loads one MapLayer's values into controls when the form opens, lets the user change them, and
 * writes them back in button_OK_Click. Colours are kept as raw DGN values in fields and converted
 * to and from system colours only for the buttons. The attribute grid has one row per layer
 * attribute in the same order, and OK relies on this when copying pick list names back. Pick list
 * editing goes to the active map rather than to the layer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using FDOAddIn.MS32;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Edits the symbology, query, annotation and attribute pick lists of one map layer. The
    /// controls are written back to MapLayer on OK only, so Cancel leaves the layer untouched.
    /// </summary>
    public class FrmEditMapLayer : Bentley.MicroStation.WinForms.Adapter
    {
        /// <summary>
        /// Must be set before the form is shown, or the load handler returns and the controls stay
        /// empty.
        /// </summary>
        private MapLayer mapLayer;
        // Raw DGN colours, changed only through the colour buttons.
        private int color;
        private int fillColor;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox_LevelName;
        private System.Windows.Forms.TextBox textBox_Query;
        private System.Windows.Forms.Button button_Color;
        private System.Windows.Forms.NumericUpDown numericUpDown_Weight;
        private System.Windows.Forms.ComboBox comboBox_LineStyle;
        private System.Windows.Forms.ComboBox comboBox_FillType;
        private System.Windows.Forms.Button button_FillColor;
        private System.Windows.Forms.NumericUpDown numericUpDown_Transparency;
        private System.Windows.Forms.TextBox textBox_AnnotationColumn;
        private System.Windows.Forms.TextBox textBox_RotationColumn;
        private System.Windows.Forms.CheckBox checkBox_UseAttributes;
        private System.Windows.Forms.DataGridView dataGridView_Attributes;
        private System.Windows.Forms.Button button_EditPickList;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        public MapLayer MapLayer
        {
            get { return mapLayer; }
            set { mapLayer = value; }
        }

        public FrmEditMapLayer()
        {
            InitializeComponent();
        }

        private void FrmEditMapLayer_Load(object sender, EventArgs e)
        {
            if (mapLayer == null) return;

            this.Text = "Edit Map Layer - " + mapLayer.FeatureName;
            this.textBox_LevelName.Text = mapLayer.LevelName;
            this.textBox_Query.Text = mapLayer.Query;
            color = mapLayer.Color;
            fillColor = mapLayer.FillColor;
            this.button_Color.BackColor = DgnHelper.GetSystemColorFromRawColor(color);
            this.button_FillColor.BackColor = DgnHelper.GetSystemColorFromRawColor(fillColor);
            // Clamped to the up-down's 0..31 range, since assigning a value outside
            // Minimum..Maximum throws; a stored weight of 40 shows as 31 and is saved as 31 on OK.
            this.numericUpDown_Weight.Value = Math.Max(0, Math.Min(31, mapLayer.Weight));

            foreach (string style in DgnHelper.GetLineStyleList())
                this.comboBox_LineStyle.Items.Add(style);
            // A style missing from the DGN list is appended so the layer's own style can still be
            // selected; with a null style the index is usually -1, and OK then leaves Style as it
            // was.
            if (mapLayer.Style != null && this.comboBox_LineStyle.FindStringExact(mapLayer.Style) < 0)
                this.comboBox_LineStyle.Items.Add(mapLayer.Style);
            this.comboBox_LineStyle.SelectedIndex = this.comboBox_LineStyle.FindStringExact(mapLayer.Style ?? string.Empty);

            // The combo holds the enum names, and OK turns the chosen text back into a value with
            // Enum.Parse.
            this.comboBox_FillType.Items.AddRange(Enum.GetNames(typeof(FillType)));
            this.comboBox_FillType.SelectedItem = mapLayer.FillType.ToString();
            // Clamped to 0..100 for the same reason as the weight, so a stored 150 is saved back
            // as 100.
            this.numericUpDown_Transparency.Value = (decimal)Math.Max(0, Math.Min(100, mapLayer.Transparency));
            this.textBox_AnnotationColumn.Text = mapLayer.AnnotationColumn;
            this.textBox_RotationColumn.Text = mapLayer.RotationColumn;
            this.checkBox_UseAttributes.Checked = mapLayer.UseAttributes;

            foreach (ElementAttribute attribute in mapLayer.Attributes)
                this.dataGridView_Attributes.Rows.Add(attribute.Name, attribute.PickListName);
        }

        private int ChooseColor(Button button, int rawColor)
        {
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.Color = button.BackColor;
            // On Cancel the old raw colour comes back, and the button and field stay unchanged.
            if (colorDialog.ShowDialog(this) != DialogResult.OK) return rawColor;
            button.BackColor = colorDialog.Color;
            return DgnHelper.GetRawColorFromSystemColor(colorDialog.Color);
        }

        private void button_Color_Click(object sender, EventArgs e)
        {
            color = ChooseColor(this.button_Color, color);
        }

        private void button_FillColor_Click(object sender, EventArgs e)
        {
            fillColor = ChooseColor(this.button_FillColor, fillColor);
        }

        private void button_EditPickList_Click(object sender, EventArgs e)
        {
            DataGridViewRow row = this.dataGridView_Attributes.CurrentRow;
            if (row == null) return;

            // Without a pick list name the list is named after the attribute.
            string name = row.Cells[1].Value as string;
            if (string.IsNullOrEmpty(name)) name = (string)row.Cells[0].Value;

            Map map = Globals.ActiveMap;
            // Pick lists are changed in the active map, not in mapLayer, so edits made here stay
            // even if this dialog is cancelled.
            if (map.PickLists == null) map.PickLists = new ArrayList();
            AttributePickList pickList = map.GetPickList(name);
            if (pickList == null)
            {
                pickList = new AttributePickList(name);
                map.PickLists.Add(pickList);
            }

            FrmEditPickList frmEditPickList = new FrmEditPickList();
            frmEditPickList.PickList = pickList;
            frmEditPickList.ShowDialog(this);
            // The pick list dialog may have renamed the list.
            row.Cells[1].Value = pickList.Name;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited, so a pick list name typed but not yet confirmed
            // is read below.
            this.dataGridView_Attributes.EndEdit();

            mapLayer.LevelName = this.textBox_LevelName.Text;
            mapLayer.Query = this.textBox_Query.Text;
            if (color != mapLayer.Color) mapLayer.Color = color;
            mapLayer.FillColor = fillColor;
            mapLayer.Weight = (int)this.numericUpDown_Weight.Value;
            if (this.comboBox_LineStyle.SelectedIndex >= 0) mapLayer.Style = this.comboBox_LineStyle.Text;
            mapLayer.FillType = (FillType)Enum.Parse(typeof(FillType), this.comboBox_FillType.Text);
            mapLayer.Transparency = (double)this.numericUpDown_Transparency.Value;
            // Empty text is stored as null rather than as an empty string, for both columns.
            mapLayer.AnnotationColumn = this.textBox_AnnotationColumn.Text.Length > 0 ? this.textBox_AnnotationColumn.Text : null;
            mapLayer.RotationColumn = this.textBox_RotationColumn.Text.Length > 0 ? this.textBox_RotationColumn.Text : null;
            mapLayer.UseAttributes = this.checkBox_UseAttributes.Checked;
            for (int i = 0; i < mapLayer.Attributes.Count; i++)
            {
                string pickListName = this.dataGridView_Attributes.Rows[i].Cells[1].Value as string;
                // An empty cell clears the attribute's pick list link by storing null.
                mapLayer.Attributes[i].PickListName = string.IsNullOrEmpty(pickListName) ? null : pickListName;
            }

            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Places a caption at the left of a row and its control beside it.
        private void AddRow(int row, string caption, Control control, int width)
        {
            // Rows are 30 px apart from y 12, so row 10 sits at 312 and the grid at 345 stays
            // clear below; TabIndex follows the row number.
            int y = 12 + row * 30;
            this.Controls.Add(new Label() { AutoSize = true, Location = new Point(12, y + 3), Text = caption });
            control.Location = new Point(150, y);
            control.Size = new Size(width, 24);
            control.TabIndex = row;
            this.Controls.Add(control);
        }

        private void InitializeComponent()
        {
            this.textBox_LevelName = new System.Windows.Forms.TextBox() { Name = "textBox_LevelName" };
            this.textBox_Query = new System.Windows.Forms.TextBox() { Name = "textBox_Query" };
            this.button_Color = new System.Windows.Forms.Button() { Name = "button_Color" };
            this.numericUpDown_Weight = new System.Windows.Forms.NumericUpDown() { Name = "numericUpDown_Weight", Maximum = 31 };
            this.comboBox_LineStyle = new System.Windows.Forms.ComboBox() { Name = "comboBox_LineStyle", DropDownStyle = ComboBoxStyle.DropDownList };
            this.comboBox_FillType = new System.Windows.Forms.ComboBox() { Name = "comboBox_FillType", DropDownStyle = ComboBoxStyle.DropDownList };
            this.button_FillColor = new System.Windows.Forms.Button() { Name = "button_FillColor" };
            this.numericUpDown_Transparency = new System.Windows.Forms.NumericUpDown() { Name = "numericUpDown_Transparency", Maximum = 100, DecimalPlaces = 1 };
            this.textBox_AnnotationColumn = new System.Windows.Forms.TextBox() { Name = "textBox_AnnotationColumn" };
            this.textBox_RotationColumn = new System.Windows.Forms.TextBox() { Name = "textBox_RotationColumn" };
            this.checkBox_UseAttributes = new System.Windows.Forms.CheckBox() { Name = "checkBox_UseAttributes", Text = "Use attributes" };
            this.dataGridView_Attributes = new System.Windows.Forms.DataGridView();
            this.button_EditPickList = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Attributes)).BeginInit();
            this.SuspendLayout();
            // 
            // one row per layer setting
            // 
            AddRow(0, "Level name:", this.textBox_LevelName, 300);
            AddRow(1, "Query:", this.textBox_Query, 300);
            AddRow(2, "Color:", this.button_Color, 60);
            AddRow(3, "Weight:", this.numericUpDown_Weight, 60);
            AddRow(4, "Line style:", this.comboBox_LineStyle, 160);
            AddRow(5, "Fill type:", this.comboBox_FillType, 160);
            AddRow(6, "Fill color:", this.button_FillColor, 60);
            AddRow(7, "Transparency (%):", this.numericUpDown_Transparency, 80);
            AddRow(8, "Annotation column:", this.textBox_AnnotationColumn, 200);
            AddRow(9, "Rotation column:", this.textBox_RotationColumn, 200);
            AddRow(10, "Attributes:", this.checkBox_UseAttributes, 200);
            this.button_Color.Click += new System.EventHandler(this.button_Color_Click);
            this.button_FillColor.Click += new System.EventHandler(this.button_FillColor_Click);
            // 
            // dataGridView_Attributes
            // 
            this.dataGridView_Attributes.AllowUserToAddRows = false;
            this.dataGridView_Attributes.AllowUserToDeleteRows = false;
            this.dataGridView_Attributes.Columns.Add("Attribute", "Attribute");
            this.dataGridView_Attributes.Columns.Add("PickList", "Pick list");
            this.dataGridView_Attributes.Columns[0].ReadOnly = true;
            this.dataGridView_Attributes.Columns[0].Width = 190;
            this.dataGridView_Attributes.Columns[1].Width = 190;
            this.dataGridView_Attributes.Location = new System.Drawing.Point(12, 345);
            this.dataGridView_Attributes.Name = "dataGridView_Attributes";
            this.dataGridView_Attributes.RowHeadersVisible = false;
            this.dataGridView_Attributes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_Attributes.Size = new System.Drawing.Size(438, 150);
            this.dataGridView_Attributes.TabIndex = 11;
            // 
            // button_EditPickList
            // 
            this.button_EditPickList.Location = new System.Drawing.Point(12, 505);
            this.button_EditPickList.Name = "button_EditPickList";
            this.button_EditPickList.Size = new System.Drawing.Size(130, 30);
            this.button_EditPickList.TabIndex = 12;
            this.button_EditPickList.Text = "Edit Pick List...";
            this.button_EditPickList.Click += new System.EventHandler(this.button_EditPickList_Click);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(256, 505);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(94, 30);
            this.button_OK.TabIndex = 13;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(356, 505);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(94, 30);
            this.button_Cancel.TabIndex = 14;
            this.button_Cancel.Text = "Cancel";
            // 
            // FrmEditMapLayer
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(462, 547);
            this.Controls.Add(this.dataGridView_Attributes);
            this.Controls.Add(this.button_EditPickList);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmEditMapLayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Map Layer";
            this.Load += new System.EventHandler(this.FrmEditMapLayer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Attributes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
