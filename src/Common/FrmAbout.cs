/*
 * Builds a small fixed dialog whose labels show the name and version from this add-in's own
 * assembly metadata, with one button that closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Shows the add-in's name and assembly version; modeless, closed with Close.
    /// </summary>
    public class FrmAbout : Bentley.MicroStation.WinForms.Adapter
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_Name;
        private System.Windows.Forms.Label label_Version;
        private System.Windows.Forms.Button button_Close;

        public FrmAbout()
        {
            InitializeComponent();

            // Uses the assembly that holds FrmAbout, not the host's, so the text follows whatever
            // the build stamps into it.
            AssemblyName assemblyName = typeof(FrmAbout).Assembly.GetName();
            this.label_Name.Text = assemblyName.Name;
            // Version.ToString() gives all four parts, e.g. 1.2.0.0.
            this.label_Version.Text = "Version " + assemblyName.Version.ToString();
        }

        private void button_Close_Click(object sender, EventArgs e)
        {
            // Enter and Esc also land here, since the button is both AcceptButton and
            // CancelButton.
            this.Close();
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
            this.label_Name = new System.Windows.Forms.Label();
            this.label_Version = new System.Windows.Forms.Label();
            this.button_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Name
            // 
            this.label_Name.AutoSize = true;
            this.label_Name.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.label_Name.Location = new System.Drawing.Point(15, 15);
            this.label_Name.Name = "label_Name";
            // 
            // label_Version
            // 
            this.label_Version.AutoSize = true;
            this.label_Version.Location = new System.Drawing.Point(15, 45);
            this.label_Version.Name = "label_Version";
            // 
            // button_Close
            // 
            this.button_Close.Location = new System.Drawing.Point(186, 80);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(94, 30);
            this.button_Close.TabIndex = 0;
            this.button_Close.Text = "Close";
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // FrmAbout
            // 
            this.AcceptButton = this.button_Close;
            this.CancelButton = this.button_Close;
            this.ClientSize = new System.Drawing.Size(292, 122);
            this.Controls.Add(this.label_Name);
            this.Controls.Add(this.label_Version);
            this.Controls.Add(this.button_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
