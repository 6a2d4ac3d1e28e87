/*
 * Builds its property fields at runtime from whichever FDO provider is chosen. On load it lists
 * the providers LoadProviders returns and selects the one the passed ConnectionInfo names, then
 * the name GetInstalledProvider gives for it, then the first entry. Each provider change asks a
 * temporary connection for its property names and lays out one label and text box per property,
 * prefilled from the passed ConnectionInfo. Test and OK both go through BuildConnectionInfo, but
 * only OK replaces ConnectionInfo and stores a typed password.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OSGeo.FDO.Connections;
using FDOAddIn.MS32;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Chooses an FDO provider and fills its connection properties. OK hands back a new
    /// ConnectionInfo with Provider, parameters, connect string and an FDO connection; Cancel
    /// leaves the ConnectionInfo that was passed in as it was.
    /// </summary>
    public class FrmConnect : Bentley.MicroStation.WinForms.Adapter
    {
        /// <summary>
        /// Read for prefilling and for the connection name; inside the form only button_OK_Click
        /// reassigns it.
        /// </summary>
        private ConnectionInfo connectionInfo;
        // One text box per connection property of the chosen provider, keyed by property name.
        private Dictionary<string, TextBox> propertyBoxes = new Dictionary<string, TextBox>();
        /// <summary>
        /// Name of the provider property whose localized name reads as password, or null; if
        /// several match, the last one wins.
        /// </summary>
        private string passwordProperty;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_Provider;
        private System.Windows.Forms.ComboBox comboBox_Provider;
        private System.Windows.Forms.Panel panel_Properties;
        private System.Windows.Forms.Button button_Test;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        /// <summary>
        /// May be null, or prefilled (e.g. from a map file or FDO_DEFAULT_CONNECT).
        /// </summary>
        public ConnectionInfo ConnectionInfo
        {
            get { return connectionInfo; }
            set { connectionInfo = value; }
        }

        public FrmConnect()
        {
            InitializeComponent();
        }

        private void FrmConnect_Load(object sender, EventArgs e)
        {
            var providers = ConnectionHandler.LoadProviders();
            if (providers != null)
                foreach (OSGeo.FDO.ClientServices.Provider provider in providers)
                    comboBox_Provider.Items.Add(provider.Name);

            int idx = -1;
            if (connectionInfo != null && !string.IsNullOrEmpty(connectionInfo.Provider))
            {
                // With an empty provider list, idx stays -1 and no fields are built.
                idx = comboBox_Provider.FindStringExact(connectionInfo.Provider);
                if (idx < 0)
                {
                    string installed = ConnectionHandler.GetInstalledProvider(connectionInfo.Provider);
                    if (installed != null) idx = comboBox_Provider.FindStringExact(installed);
                }
            }
            if (idx < 0 && comboBox_Provider.Items.Count > 0) idx = 0;
            // Fires comboBox_Provider_SelectedIndexChanged, which lists the properties.
            comboBox_Provider.SelectedIndex = idx;
        }

        private void comboBox_Provider_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cleared before the index check, so a deselection leaves no boxes from the previous
            // provider.
            panel_Properties.Controls.Clear();
            propertyBoxes.Clear();
            passwordProperty = null;
            if (comboBox_Provider.SelectedIndex < 0) return;

            try
            {
                // The connection is created only to read its property names; if anything throws,
                // the fields added so far stay on the panel and the error is shown.
                IConnection conn = ConnectionHandler.FDOManager.CreateConnection(comboBox_Provider.Text);
                IConnectionPropertyDictionary props = conn.ConnectionInfo.ConnectionProperties;
                int y = 4;
                foreach (string name in props.PropertyNames)
                {
                    string localName = props.GetLocalizedName(name);
                    // Case-insensitive and ignoring trailing spaces, e.g. "Password " matches but
                    // "User password" does not.
                    bool isPassword = localName.ToLower().TrimEnd().Equals("password");
                    Label label = new Label() { Text = localName + ":", Location = new Point(4, y + 3), Size = new Size(130, 20) };
                    TextBox box = new TextBox() { Name = "textBox_" + name, Location = new Point(138, y), Size = new Size(290, 22) };
                    if (isPassword)
                    {
                        box.UseSystemPasswordChar = true;
                        passwordProperty = name;
                    }
                    // Prefill from the connection passed in; a password not in it comes from
                    // the store it was saved to under the connection's name.
                    string value = connectionInfo != null ? connectionInfo.GetParameter(name) : null;
                    if (value == null && isPassword && connectionInfo != null)
                        value = Helper.GetPassword(connectionInfo.Name);
                    box.Text = value ?? string.Empty;
                    panel_Properties.Controls.Add(label);
                    panel_Properties.Controls.Add(box);
                    propertyBoxes.Add(name, box);
                    // 28 px per row: the first box sits at y 4, the second at 32, the third at 60.
                    y += 28;
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "FrmConnect: " + ex.Message, string.Empty, MessageAlert.Dialog);
            }
        }

        /// <summary>
        /// A new ConnectionInfo from the dialog's fields, with its connect string built and its
        /// FDO connection created (not opened). Empty fields are left out.
        /// </summary>
        private ConnectionInfo BuildConnectionInfo()
        {
            // Keeps the passed connection's name, so a saved password goes under the same name
            // that GetPassword later reads; a new connection gets the instant name.
            ConnectionInfo ci = new ConnectionInfo(connectionInfo != null && !string.IsNullOrEmpty(connectionInfo.Name)
                ? connectionInfo.Name : Globals.INSTANT_CONNECTION_NAME);
            ci.Provider = comboBox_Provider.Text;
            foreach (KeyValuePair<string, TextBox> kvp in propertyBoxes)
                if (kvp.Value.Text.Length > 0)
                    ci.AddParameter(kvp.Key, kvp.Value.Text);
            // The connect string is built from the parameters just added, and then Connect creates
            // the FDO connection for the provider.
            ci.GetConnectString();
            ci.Connect(ci.Provider);
            return ci;
        }

        private void button_Test_Click(object sender, EventArgs e)
        {
            if (comboBox_Provider.SelectedIndex < 0) return;
            try
            {
                // A fresh ConnectionInfo is built on each click, so Test never changes
                // connectionInfo; errors from building or verifying land in the catch.
                if (BuildConnectionInfo().VerifyConnection())
                    MessageBox.Show(this, "The connection is OK.", Text);
                else
                    MessageBox.Show(this, "Cannot open the connection. Fill in every property.", Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot open the connection: " + ex.Message, Text);
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            if (comboBox_Provider.SelectedIndex < 0) return;
            ConnectionInfo ci = BuildConnectionInfo();
            // A null FDOConnection keeps the dialog open and leaves ConnectionInfo as it was.
            if (ci.FDOConnection == null)
            {
                MessageBox.Show(this, "Cannot create a connection for " + ci.Provider, Text);
                return;
            }

            // Kept under the connection's name, where GetPassword looks it up.
            if (passwordProperty != null && propertyBoxes[passwordProperty].Text.Length > 0)
                Helper.SavePassword(ci.Name, propertyBoxes[passwordProperty].Text);

            connectionInfo = ci;
            // Setting DialogResult closes the modal dialog and reports OK.
            DialogResult = DialogResult.OK;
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
            this.label_Provider = new System.Windows.Forms.Label();
            this.comboBox_Provider = new System.Windows.Forms.ComboBox();
            this.panel_Properties = new System.Windows.Forms.Panel();
            this.button_Test = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Provider
            // 
            this.label_Provider.AutoSize = true;
            this.label_Provider.Location = new System.Drawing.Point(12, 15);
            this.label_Provider.Name = "label_Provider";
            this.label_Provider.Text = "Provider:";
            // 
            // comboBox_Provider
            // 
            this.comboBox_Provider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Provider.Location = new System.Drawing.Point(150, 12);
            this.comboBox_Provider.Name = "comboBox_Provider";
            this.comboBox_Provider.Size = new System.Drawing.Size(290, 24);
            this.comboBox_Provider.TabIndex = 0;
            this.comboBox_Provider.SelectedIndexChanged += new System.EventHandler(this.comboBox_Provider_SelectedIndexChanged);
            // 
            // panel_Properties
            // 
            this.panel_Properties.AutoScroll = true;
            this.panel_Properties.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_Properties.Location = new System.Drawing.Point(12, 45);
            this.panel_Properties.Name = "panel_Properties";
            this.panel_Properties.Size = new System.Drawing.Size(450, 180);
            this.panel_Properties.TabIndex = 1;
            // 
            // button_Test
            // 
            this.button_Test.Location = new System.Drawing.Point(12, 235);
            this.button_Test.Name = "button_Test";
            this.button_Test.Size = new System.Drawing.Size(94, 30);
            this.button_Test.TabIndex = 2;
            this.button_Test.Text = "Test";
            this.button_Test.Click += new System.EventHandler(this.button_Test_Click);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(268, 235);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(94, 30);
            this.button_OK.TabIndex = 3;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(368, 235);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(94, 30);
            this.button_Cancel.TabIndex = 4;
            this.button_Cancel.Text = "Cancel";
            // 
            // FrmConnect
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(474, 277);
            this.Controls.Add(this.label_Provider);
            this.Controls.Add(this.comboBox_Provider);
            this.Controls.Add(this.panel_Properties);
            this.Controls.Add(this.button_Test);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConnect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connect to Data Source";
            this.Load += new System.EventHandler(this.FrmConnect_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
