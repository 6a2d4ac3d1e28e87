/*
 * Lets the user pick a map XML file, then one of its maps, then tick its layers. Candidate files
 * come from the directory named by FDO_MAP_LIST_DIR, or else FDO_MAP_DIR, and Browse can add any
 * other file. Choosing a file refills the map list, choosing a map builds a fresh Map whose layers
 * are listed ticked, and OK copies the ticks onto the layers. mapFiles and comboBox_File share
 * indexes, and AddFile is the only place either grows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using FDOAddIn.MS32;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    /// <summary>
    /// Picks a map file, one of its maps and the layers to append. On OK, NewMap holds the map
    /// with IsSelected set on the ticked layers only.
    /// </summary>
    public class FrmAddMap : System.Windows.Forms.Form
    {
        // Full paths of the entries in comboBox_File, in the same order.
        private List<string> mapFiles = new List<string>();
        /// <summary>
        /// The Map built for the chosen file and map name; it is reset to null whenever another
        /// file is chosen.
        /// </summary>
        private Map map;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_File;
        private System.Windows.Forms.ComboBox comboBox_File;
        private System.Windows.Forms.Button button_Browse;
        private System.Windows.Forms.Label label_Map;
        private System.Windows.Forms.ComboBox comboBox_Map;
        private System.Windows.Forms.CheckedListBox checkedListBox_Layers;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        public Map NewMap
        {
            get { return map; }
        }

        public FrmAddMap()
        {
            InitializeComponent();

            // FDO_MAP_LIST_DIR wins when both are defined; with neither, or with a missing
            // directory, the list starts empty and only Browse can fill it.
            string variable = DgnHelper.IsCfgVariableDefined("FDO_MAP_LIST_DIR") ? "FDO_MAP_LIST_DIR"
                : DgnHelper.IsCfgVariableDefined("FDO_MAP_DIR") ? "FDO_MAP_DIR" : null;
            string dir = variable != null ? DgnHelper.GetCfgVariable("$(" + variable + ")", true) : null;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;

            foreach (string file in Directory.GetFiles(dir, "*.xml"))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    XmlProvider provider = MapXMLParser.GetXMLProvider(doc);
                    // Checked up front so the list only offers MicroStation and Topocad files, the
                    // two formats comboBox_File_SelectedIndexChanged accepts.
                    if (provider == XmlProvider.MicroStation || provider == XmlProvider.Topocad)
                        AddFile(file);
                }
                catch (Exception)
                {
                    // Files that are not map XML are left out of the list.
                }
            }
        }

        private void AddFile(string path)
        {
            mapFiles.Add(path);
            this.comboBox_File.Items.Add(Path.GetFileName(path));
        }

        private void button_Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (fileDialog.ShowDialog() != DialogResult.OK) return;

            // Compared ignoring case, so a path already listed is reselected rather than added
            // twice; setting SelectedIndex then loads it through
            // comboBox_File_SelectedIndexChanged when it differs from the current index.
            int idx = mapFiles.FindIndex(f => f.Equals(fileDialog.FileName, StringComparison.CurrentCultureIgnoreCase));
            if (idx < 0)
            {
                AddFile(fileDialog.FileName);
                idx = mapFiles.Count - 1;
            }
            this.comboBox_File.SelectedIndex = idx;
        }

        private void comboBox_File_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.comboBox_Map.Items.Clear();
            this.checkedListBox_Layers.Items.Clear();
            // Cleared first, so an unreadable file, a rejected format or a file with no maps
            // leaves OK nothing to return.
            map = null;
            if (this.comboBox_File.SelectedIndex < 0) return;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(mapFiles[this.comboBox_File.SelectedIndex]);
                XmlProvider provider = MapXMLParser.GetXMLProvider(doc);
                if (provider != XmlProvider.MicroStation && provider != XmlProvider.Topocad)
                {
                    MessageBox.Show(this, "Unknown map file format", Text);
                    return;
                }

                foreach (string name in MapXMLParser.GetMapList(doc))
                    this.comboBox_Map.Items.Add(name);
                // A MicroStation file always gives its first map, so only Topocad files offer a choice.
                this.comboBox_Map.Enabled = provider == XmlProvider.Topocad;
                // Selecting the first map raises comboBox_Map_SelectedIndexChanged, which builds
                // the Map; with no maps, map stays null.
                if (this.comboBox_Map.Items.Count > 0)
                    this.comboBox_Map.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot read the map file: " + ex.Message, Text);
            }
        }

        private void comboBox_Map_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.checkedListBox_Layers.Items.Clear();
            // The map is rebuilt from the file by name on every change, so ticks from an earlier
            // choice are discarded; Text holds the selected name because the list is DropDownList.
            map = new Map(mapFiles[this.comboBox_File.SelectedIndex], this.comboBox_Map.Text);
            for (int i = 0; i < map.NumberOfMapLayers(); i++)
                this.checkedListBox_Layers.Items.Add(map.GetItem(i).LevelName, true);
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // With no map chosen the dialog stays open, since DialogResult is not set.
            if (map == null) return;
            for (int i = 0; i < map.NumberOfMapLayers(); i++)
                map.GetItem(i).IsSelected = this.checkedListBox_Layers.GetItemChecked(i);
            // Setting DialogResult closes the modal dialog and hands NewMap back to the caller.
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

        private void InitializeComponent()
        {
            this.label_File = new System.Windows.Forms.Label();
            this.comboBox_File = new System.Windows.Forms.ComboBox();
            this.button_Browse = new System.Windows.Forms.Button();
            this.label_Map = new System.Windows.Forms.Label();
            this.comboBox_Map = new System.Windows.Forms.ComboBox();
            this.checkedListBox_Layers = new System.Windows.Forms.CheckedListBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_File
            // 
            this.label_File.AutoSize = true;
            this.label_File.Location = new System.Drawing.Point(12, 15);
            this.label_File.Name = "label_File";
            this.label_File.Text = "Map file:";
            // 
            // comboBox_File
            // 
            this.comboBox_File.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_File.Location = new System.Drawing.Point(80, 12);
            this.comboBox_File.Name = "comboBox_File";
            this.comboBox_File.Size = new System.Drawing.Size(230, 24);
            this.comboBox_File.TabIndex = 0;
            this.comboBox_File.SelectedIndexChanged += new System.EventHandler(this.comboBox_File_SelectedIndexChanged);
            // 
            // button_Browse
            // 
            this.button_Browse.Location = new System.Drawing.Point(316, 10);
            this.button_Browse.Name = "button_Browse";
            this.button_Browse.Size = new System.Drawing.Size(44, 27);
            this.button_Browse.TabIndex = 1;
            this.button_Browse.Text = "...";
            this.button_Browse.Click += new System.EventHandler(this.button_Browse_Click);
            // 
            // label_Map
            // 
            this.label_Map.AutoSize = true;
            this.label_Map.Location = new System.Drawing.Point(12, 47);
            this.label_Map.Name = "label_Map";
            this.label_Map.Text = "Map:";
            // 
            // comboBox_Map
            // 
            this.comboBox_Map.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Map.Location = new System.Drawing.Point(80, 44);
            this.comboBox_Map.Name = "comboBox_Map";
            this.comboBox_Map.Size = new System.Drawing.Size(280, 24);
            this.comboBox_Map.TabIndex = 2;
            this.comboBox_Map.SelectedIndexChanged += new System.EventHandler(this.comboBox_Map_SelectedIndexChanged);
            // 
            // checkedListBox_Layers
            // 
            this.checkedListBox_Layers.CheckOnClick = true;
            this.checkedListBox_Layers.Location = new System.Drawing.Point(15, 78);
            this.checkedListBox_Layers.Name = "checkedListBox_Layers";
            this.checkedListBox_Layers.Size = new System.Drawing.Size(345, 220);
            this.checkedListBox_Layers.TabIndex = 3;
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(166, 310);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(94, 30);
            this.button_OK.TabIndex = 4;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(266, 310);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(94, 30);
            this.button_Cancel.TabIndex = 5;
            this.button_Cancel.Text = "Cancel";
            // 
            // FrmAddMap
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(372, 352);
            this.Controls.Add(this.label_File);
            this.Controls.Add(this.comboBox_File);
            this.Controls.Add(this.button_Browse);
            this.Controls.Add(this.label_Map);
            this.Controls.Add(this.comboBox_Map);
            this.Controls.Add(this.checkedListBox_Layers);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAddMap";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add Map";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
