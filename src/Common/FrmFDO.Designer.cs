namespace FDOAddIn.Common
{
    partial class FrmFDO
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmFDO));
            this.comboBox_SpatialFilter = new System.Windows.Forms.ComboBox();
            this.checkBox_CheckAll = new System.Windows.Forms.CheckBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.comboBox_MapView = new System.Windows.Forms.ComboBox();
            this.comboBox_MapList = new System.Windows.Forms.ComboBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.textBox_MapName = new System.Windows.Forms.TextBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.listView_Features = new System.Windows.Forms.ListView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.button_ViewCommand = new System.Windows.Forms.Button();
            this.button_Write = new System.Windows.Forms.Button();
            this.button_Load = new System.Windows.Forms.Button();
            this.toolStripButton_OpenDataSource = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_OpenMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_AddMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_SaveMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Settings = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_About = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox_SpatialFilter
            // 
            this.comboBox_SpatialFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_SpatialFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SpatialFilter.FormattingEnabled = true;
            this.comboBox_SpatialFilter.Items.AddRange(new object[] {
            "View",
            "Fence",
            "MapView",
            "All"});
            this.comboBox_SpatialFilter.Location = new System.Drawing.Point(141, 3);
            this.comboBox_SpatialFilter.Name = "comboBox_SpatialFilter";
            this.comboBox_SpatialFilter.Size = new System.Drawing.Size(116, 24);
            this.comboBox_SpatialFilter.TabIndex = 5;
            this.toolTip1.SetToolTip(this.comboBox_SpatialFilter, "Spatial query area");
            this.comboBox_SpatialFilter.SelectedIndexChanged += new System.EventHandler(this.comboBox_SpatialFilter_SelectedIndexChanged);
            // 
            // checkBox_CheckAll
            // 
            this.checkBox_CheckAll.AutoSize = true;
            this.checkBox_CheckAll.Location = new System.Drawing.Point(3, 3);
            this.checkBox_CheckAll.MinimumSize = new System.Drawing.Size(40, 0);
            this.checkBox_CheckAll.Name = "checkBox_CheckAll";
            this.checkBox_CheckAll.Size = new System.Drawing.Size(88, 21);
            this.checkBox_CheckAll.TabIndex = 7;
            this.checkBox_CheckAll.Text = "Check All";
            this.toolTip1.SetToolTip(this.checkBox_CheckAll, "Check/Uncheck all map layers");
            this.checkBox_CheckAll.UseVisualStyleBackColor = true;
            this.checkBox_CheckAll.CheckedChanged += new System.EventHandler(this.checkBox_CheckAll_CheckedChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_OpenDataSource,
            this.toolStripButton_OpenMap,
            this.toolStripButton_AddMap,
            this.toolStripButton_SaveMap,
            this.toolStripButton_Settings,
            this.toolStripButton_About});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(260, 39);
            this.toolStrip1.TabIndex = 9;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.button_Write);
            this.panel1.Controls.Add(this.button_Load);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 302);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(260, 56);
            this.panel1.TabIndex = 12;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.button_ViewCommand);
            this.panel2.Controls.Add(this.comboBox_MapView);
            this.panel2.Controls.Add(this.checkBox_CheckAll);
            this.panel2.Controls.Add(this.comboBox_SpatialFilter);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 242);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(260, 60);
            this.panel2.TabIndex = 13;
            // 
            // comboBox_MapView
            // 
            this.comboBox_MapView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_MapView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_MapView.FormattingEnabled = true;
            this.comboBox_MapView.Location = new System.Drawing.Point(141, 29);
            this.comboBox_MapView.Name = "comboBox_MapView";
            this.comboBox_MapView.Size = new System.Drawing.Size(115, 24);
            this.comboBox_MapView.TabIndex = 8;
            this.toolTip1.SetToolTip(this.comboBox_MapView, "Predefined area for query");
            // 
            // comboBox_MapList
            // 
            this.comboBox_MapList.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBox_MapList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_MapList.FormattingEnabled = true;
            this.comboBox_MapList.Location = new System.Drawing.Point(0, 0);
            this.comboBox_MapList.Name = "comboBox_MapList";
            this.comboBox_MapList.Size = new System.Drawing.Size(258, 24);
            this.comboBox_MapList.TabIndex = 4;
            this.toolTip1.SetToolTip(this.comboBox_MapList, "Map definition file");
            this.comboBox_MapList.SelectedIndexChanged += new System.EventHandler(this.comboBox_MapList_SelectedIndexChanged);
            // 
            // panel4
            // 
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.textBox_MapName);
            this.panel4.Controls.Add(this.comboBox_MapList);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(260, 48);
            this.panel4.TabIndex = 5;
            // 
            // textBox_MapName
            // 
            this.textBox_MapName.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBox_MapName.Location = new System.Drawing.Point(0, 24);
            this.textBox_MapName.Name = "textBox_MapName";
            this.textBox_MapName.Size = new System.Drawing.Size(258, 22);
            this.textBox_MapName.TabIndex = 6;
            this.textBox_MapName.Text = "No Map";
            this.toolTip1.SetToolTip(this.textBox_MapName, "Map Name");
            // 
            // panel5
            // 
            this.panel5.AutoSize = true;
            this.panel5.Controls.Add(this.listView_Features);
            this.panel5.Controls.Add(this.panel4);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 39);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(260, 203);
            this.panel5.TabIndex = 6;
            // 
            // listView_Features
            // 
            this.listView_Features.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listView_Features.CheckBoxes = true;
            this.listView_Features.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Features.FullRowSelect = true;
            this.listView_Features.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView_Features.LargeImageList = this.imageList;
            this.listView_Features.Location = new System.Drawing.Point(0, 48);
            this.listView_Features.MultiSelect = false;
            this.listView_Features.Name = "listView_Features";
            this.listView_Features.Size = new System.Drawing.Size(260, 155);
            this.listView_Features.SmallImageList = this.imageList;
            this.listView_Features.TabIndex = 4;
            this.listView_Features.UseCompatibleStateImageBehavior = false;
            this.listView_Features.View = System.Windows.Forms.View.Details;
            this.listView_Features.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView_Features_MouseClick);
            this.listView_Features.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_Features_MouseDoubleClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "type_collection-polygon.gif");
            this.imageList.Images.SetKeyName(1, "type_point-cell.gif");
            this.imageList.Images.SetKeyName(2, "type_linestring_curve.gif");
            this.imageList.Images.SetKeyName(3, "type_polygon.gif");
            this.imageList.Images.SetKeyName(4, "type_point-text.gif");
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editMenuItem,
            this.cloneMenuItem,
            this.deleteMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(123, 76);
            // 
            // editMenuItem
            // 
            this.editMenuItem.Name = "editMenuItem";
            this.editMenuItem.Size = new System.Drawing.Size(122, 24);
            this.editMenuItem.Text = "Edit";
            this.editMenuItem.Click += new System.EventHandler(this.editMenuItem_Click);
            // 
            // cloneMenuItem
            // 
            this.cloneMenuItem.Name = "cloneMenuItem";
            this.cloneMenuItem.Size = new System.Drawing.Size(122, 24);
            this.cloneMenuItem.Text = "Clone";
            this.cloneMenuItem.Click += new System.EventHandler(this.cloneMenuItem_Click);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            this.deleteMenuItem.Size = new System.Drawing.Size(122, 24);
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
            // 
            // button_ViewCommand
            // 
            this.button_ViewCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ViewCommand.Image = ((System.Drawing.Image)(resources.GetObject("button_ViewCommand.Image")));
            this.button_ViewCommand.Location = new System.Drawing.Point(100, 3);
            this.button_ViewCommand.Name = "button_ViewCommand";
            this.button_ViewCommand.Size = new System.Drawing.Size(34, 34);
            this.button_ViewCommand.TabIndex = 9;
            this.toolTip1.SetToolTip(this.button_ViewCommand, "Command for current spatial query area");
            this.button_ViewCommand.UseVisualStyleBackColor = true;
            this.button_ViewCommand.Click += new System.EventHandler(this.button_ViewCommand_Click);
            // 
            // button_Write
            // 
            this.button_Write.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.button_Write.AutoSize = true;
            this.button_Write.Image = global::FDOAddIn.Properties.Resources.write_db_inactive_32;
            this.button_Write.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_Write.Location = new System.Drawing.Point(140, 6);
            this.button_Write.Name = "button_Write";
            this.button_Write.Size = new System.Drawing.Size(115, 38);
            this.button_Write.TabIndex = 5;
            this.button_Write.Text = "Write";
            this.toolTip1.SetToolTip(this.button_Write, "Write changes to the data store");
            this.button_Write.UseVisualStyleBackColor = true;
            this.button_Write.Click += new System.EventHandler(this.button_Write_Click);
            // 
            // button_Load
            // 
            this.button_Load.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.button_Load.AutoSize = true;
            this.button_Load.Image = global::FDOAddIn.Properties.Resources.read_db_32;
            this.button_Load.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_Load.Location = new System.Drawing.Point(11, 6);
            this.button_Load.Name = "button_Load";
            this.button_Load.Size = new System.Drawing.Size(118, 38);
            this.button_Load.TabIndex = 4;
            this.button_Load.Text = "Read";
            this.toolTip1.SetToolTip(this.button_Load, "Load current map from data source");
            this.button_Load.UseVisualStyleBackColor = true;
            this.button_Load.Click += new System.EventHandler(this.button_Load_Click);
            // 
            // toolStripButton_OpenDataSource
            // 
            this.toolStripButton_OpenDataSource.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_OpenDataSource.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_OpenDataSource.Image")));
            this.toolStripButton_OpenDataSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_OpenDataSource.Name = "toolStripButton_OpenDataSource";
            this.toolStripButton_OpenDataSource.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_OpenDataSource.Text = "Connect";
            this.toolStripButton_OpenDataSource.ToolTipText = "Open Datasource";
            this.toolStripButton_OpenDataSource.Click += new System.EventHandler(this.toolStripButton_OpenDataSource_Click);
            // 
            // toolStripButton_OpenMap
            // 
            this.toolStripButton_OpenMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_OpenMap.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_OpenMap.Image")));
            this.toolStripButton_OpenMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_OpenMap.Name = "toolStripButton_OpenMap";
            this.toolStripButton_OpenMap.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_OpenMap.Text = "Open Map";
            this.toolStripButton_OpenMap.ToolTipText = "Open Map Definition";
            this.toolStripButton_OpenMap.Click += new System.EventHandler(this.toolStripButton_OpenMap_Click);
            // 
            // toolStripButton_AddMap
            // 
            this.toolStripButton_AddMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_AddMap.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_AddMap.Image")));
            this.toolStripButton_AddMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_AddMap.Name = "toolStripButton_AddMap";
            this.toolStripButton_AddMap.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_AddMap.Text = "Add New Map";
            this.toolStripButton_AddMap.ToolTipText = "Add New Map";
            this.toolStripButton_AddMap.Click += new System.EventHandler(this.toolStripButton_MapManager_Click);
            // 
            // toolStripButton_SaveMap
            // 
            this.toolStripButton_SaveMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_SaveMap.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_SaveMap.Image")));
            this.toolStripButton_SaveMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_SaveMap.Name = "toolStripButton_SaveMap";
            this.toolStripButton_SaveMap.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_SaveMap.Text = "toolStripButton1";
            this.toolStripButton_SaveMap.ToolTipText = "Save Map Definition";
            this.toolStripButton_SaveMap.Click += new System.EventHandler(this.toolStripButton_SaveMap_Click);
            // 
            // toolStripButton_Settings
            // 
            this.toolStripButton_Settings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Settings.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Settings.Image")));
            this.toolStripButton_Settings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Settings.Name = "toolStripButton_Settings";
            this.toolStripButton_Settings.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_Settings.Text = "Settings";
            this.toolStripButton_Settings.ToolTipText = "Open Settings";
            this.toolStripButton_Settings.Click += new System.EventHandler(this.toolStripButton_Settings_Click);
            // 
            // toolStripButton_About
            // 
            this.toolStripButton_About.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_About.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_About.Image")));
            this.toolStripButton_About.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_About.Name = "toolStripButton_About";
            this.toolStripButton_About.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_About.Text = "About";
            this.toolStripButton_About.Click += new System.EventHandler(this.toolStripButton_About_Click);
            // 
            // FrmFDO
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(260, 358);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.MinimumSize = new System.Drawing.Size(278, 350);
            this.Name = "FrmFDO";
            this.Text = "FDO Reader";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button_Load;
        private System.Windows.Forms.ComboBox comboBox_SpatialFilter;
        private System.Windows.Forms.CheckBox checkBox_CheckAll;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton_OpenDataSource;
        private System.Windows.Forms.ToolStripButton toolStripButton_Settings;
        private System.Windows.Forms.ToolStripButton toolStripButton_AddMap;
        private System.Windows.Forms.ToolStripButton toolStripButton_OpenMap;
        private System.Windows.Forms.ToolStripButton toolStripButton_SaveMap;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ComboBox comboBox_MapList;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.ListView listView_Features;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem editMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cloneMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton_About;
        private System.Windows.Forms.ComboBox comboBox_MapView;
        private System.Windows.Forms.Button button_ViewCommand;
        private System.Windows.Forms.TextBox textBox_MapName;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button button_Write;
    }
}
