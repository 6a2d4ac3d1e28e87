/*
 * Copies the switches and output model name from Globals into the controls when the form is built.
 * It writes them all back only when OK is clicked, and Cancel closes through its DialogResult
 * without touching Globals. The model choices come from DgnHelper.GetModelList, with the current
 * name added when it is missing.
 */
using System;
using System.Windows.Forms;
using FDOAddIn.MS32;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Edits the read switches in Globals and the output model. OK writes them, Cancel does not.
    /// </summary>
    public class FrmSettings : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox checkBox_RawRead;
        private System.Windows.Forms.CheckBox checkBox_CreateLayersOnly;
        private System.Windows.Forms.CheckBox checkBox_UseSchemaName;
        private System.Windows.Forms.CheckBox checkBox_AutoIncrementColor;
        private System.Windows.Forms.Label label_OutputModel;
        private System.Windows.Forms.ComboBox comboBox_OutputModel;
        private System.Windows.Forms.CheckBox checkBox_ClearOutputModel;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        public FrmSettings()
        {
            InitializeComponent();

            this.checkBox_RawRead.Checked = Globals.RawRead;
            this.checkBox_CreateLayersOnly.Checked = Globals.CreateLayersOnly;
            this.checkBox_UseSchemaName.Checked = Globals.UseSchemaName;
            this.checkBox_AutoIncrementColor.Checked = Globals.AutoIncrementColor;
            this.checkBox_ClearOutputModel.Checked = Globals.ClearOutputModel;

            // Normal models only; the current output model is listed even if it is not one.
            foreach (string model in DgnHelper.GetModelList())
                this.comboBox_OutputModel.Items.Add(model);
            // FindStringExact ignores case and returns -1 for a missing name. Inserting the
            // current name at the top lets the lookup below find it, so the selection is not left
            // empty and OK does not write an empty name.
            if (this.comboBox_OutputModel.FindStringExact(Globals.OutputModelName) < 0)
                this.comboBox_OutputModel.Items.Insert(0, Globals.OutputModelName);
            this.comboBox_OutputModel.SelectedIndex = this.comboBox_OutputModel.FindStringExact(Globals.OutputModelName);
        }

        /// <summary>
        /// In a DropDownList, Text is the selected item, so the chosen model name is written.
        /// Setting DialogResult then ends a modal showing.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            Globals.RawRead = this.checkBox_RawRead.Checked;
            Globals.CreateLayersOnly = this.checkBox_CreateLayersOnly.Checked;
            Globals.UseSchemaName = this.checkBox_UseSchemaName.Checked;
            Globals.AutoIncrementColor = this.checkBox_AutoIncrementColor.Checked;
            Globals.ClearOutputModel = this.checkBox_ClearOutputModel.Checked;
            Globals.OutputModelName = this.comboBox_OutputModel.Text;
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

        /// <summary>
        /// The DropDownList style limits the output model to the listed names.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox_RawRead = new System.Windows.Forms.CheckBox();
            this.checkBox_CreateLayersOnly = new System.Windows.Forms.CheckBox();
            this.checkBox_UseSchemaName = new System.Windows.Forms.CheckBox();
            this.checkBox_AutoIncrementColor = new System.Windows.Forms.CheckBox();
            this.label_OutputModel = new System.Windows.Forms.Label();
            this.comboBox_OutputModel = new System.Windows.Forms.ComboBox();
            this.checkBox_ClearOutputModel = new System.Windows.Forms.CheckBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBox_RawRead
            // 
            this.checkBox_RawRead.AutoSize = true;
            this.checkBox_RawRead.Location = new System.Drawing.Point(15, 12);
            this.checkBox_RawRead.Name = "checkBox_RawRead";
            this.checkBox_RawRead.TabIndex = 0;
            this.checkBox_RawRead.Text = "Raw read (no levels, symbology or attributes)";
            // 
            // checkBox_CreateLayersOnly
            // 
            this.checkBox_CreateLayersOnly.AutoSize = true;
            this.checkBox_CreateLayersOnly.Location = new System.Drawing.Point(15, 38);
            this.checkBox_CreateLayersOnly.Name = "checkBox_CreateLayersOnly";
            this.checkBox_CreateLayersOnly.TabIndex = 1;
            this.checkBox_CreateLayersOnly.Text = "Create levels only";
            // 
            // checkBox_UseSchemaName
            // 
            this.checkBox_UseSchemaName.AutoSize = true;
            this.checkBox_UseSchemaName.Location = new System.Drawing.Point(15, 64);
            this.checkBox_UseSchemaName.Name = "checkBox_UseSchemaName";
            this.checkBox_UseSchemaName.TabIndex = 2;
            this.checkBox_UseSchemaName.Text = "Use schema name in level names";
            // 
            // checkBox_AutoIncrementColor
            // 
            this.checkBox_AutoIncrementColor.AutoSize = true;
            this.checkBox_AutoIncrementColor.Location = new System.Drawing.Point(15, 90);
            this.checkBox_AutoIncrementColor.Name = "checkBox_AutoIncrementColor";
            this.checkBox_AutoIncrementColor.TabIndex = 3;
            this.checkBox_AutoIncrementColor.Text = "Give new layers their own color";
            // 
            // label_OutputModel
            // 
            this.label_OutputModel.AutoSize = true;
            this.label_OutputModel.Location = new System.Drawing.Point(12, 125);
            this.label_OutputModel.Name = "label_OutputModel";
            this.label_OutputModel.Text = "Output model:";
            // 
            // comboBox_OutputModel
            // 
            this.comboBox_OutputModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_OutputModel.Location = new System.Drawing.Point(120, 122);
            this.comboBox_OutputModel.Name = "comboBox_OutputModel";
            this.comboBox_OutputModel.Size = new System.Drawing.Size(200, 24);
            this.comboBox_OutputModel.TabIndex = 4;
            // 
            // checkBox_ClearOutputModel
            // 
            this.checkBox_ClearOutputModel.AutoSize = true;
            this.checkBox_ClearOutputModel.Location = new System.Drawing.Point(15, 155);
            this.checkBox_ClearOutputModel.Name = "checkBox_ClearOutputModel";
            this.checkBox_ClearOutputModel.TabIndex = 5;
            this.checkBox_ClearOutputModel.Text = "Clear the output model before reading";
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(126, 190);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(94, 30);
            this.button_OK.TabIndex = 6;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(226, 190);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(94, 30);
            this.button_Cancel.TabIndex = 7;
            this.button_Cancel.Text = "Cancel";
            // 
            // FrmSettings
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(332, 232);
            this.Controls.Add(this.checkBox_RawRead);
            this.Controls.Add(this.checkBox_CreateLayersOnly);
            this.Controls.Add(this.checkBox_UseSchemaName);
            this.Controls.Add(this.checkBox_AutoIncrementColor);
            this.Controls.Add(this.label_OutputModel);
            this.Controls.Add(this.comboBox_OutputModel);
            this.Controls.Add(this.checkBox_ClearOutputModel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
