using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Bentley.Interop.MicroStationDGN;
using FDOAddIn.MS32;
using OSGeo.FDO.Common.Xml;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Schema;
using OSGeo.FDO.Spatial;
using OSGeo.FDO.Connections.Capabilities;
using System.Collections.Generic;

namespace FDOAddIn.Common
    {
    public partial class FrmFDO : Bentley.MicroStation.WinForms.Adapter
        {
        static Bentley.Interop.MicroStationDGN.Application app = Bentley.MicroStation.InteropServices.Utilities.ComApp;

        private class ComboboxItem
            {
            public string Text { get; set; }
            public string Value { get; set; }

            public override string ToString() { return Text; }
            }

        // Implements IComparer 
        private class ListViewIndexComparer : System.Collections.IComparer
            {
            public int Compare(Object x, Object y)
                {
                // Orders items by their current position. Indexes are non-negative list positions,
                // so the subtraction cannot overflow.
                return ((ListViewItem)x).Index - ((ListViewItem)y).Index;
                }
            }

        public FrmFDO()
            {
            InitializeComponent();

            // No items exist yet, so the CheckedChanged loop runs over an empty list. The box only
            // starts out ticked.
            checkBox_CheckAll.Checked = true;

            // Selecting View raises SelectedIndexChanged, which disables comboBox_MapView because
            // only MapView enables it.
            comboBox_SpatialFilter.SelectedIndex = (int)MSSpatialConstraint.View;

            listView_Features.View = System.Windows.Forms.View.Details;
            // A width of -1 sizes the single column to its content.
            listView_Features.Columns.Add("Feature", -1);

            // Prepare for drag
            listView_Features.AllowDrop = true;
            listView_Features.ItemDrag += new ItemDragEventHandler(listView_Features_ItemDrag);
            // Events for drag over
            listView_Features.DragEnter += listView_Features_DragEnter;
            listView_Features.DragOver += listView_Features_DragOver;
            listView_Features.DragLeave += listView_Features_DragLeave;
            // Drop
            listView_Features.DragDrop += new DragEventHandler(listView_Features_DragDrop);

            // Writing needs both flags. Otherwise the button stays disabled with the inactive
            // image.
            if (Globals.IsWriter && Globals.UseWriter)
                {
                button_Write.Image = Properties.Resources.write_db_32;
                button_Write.Enabled = true;
                }
            else
                {
                button_Write.Image = Properties.Resources.write_db_inactive_32;
                button_Write.Enabled = false;
                }

            comboBox_MapList.Items.Clear();
            string mapListDirectory = DgnHelper.GetCfgVariable("$(FDO_MAP_LIST_DIR)", true);

            // Add maps from list
            DirectoryInfo di = new DirectoryInfo(mapListDirectory);
            foreach (FileInfo fi in di.GetFiles("*.xml"))
                {
                // We get only MicroStation layer defintion files
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // The path is built by plain concatenation, so FDO_MAP_LIST_DIR must end with a
                // separator. A *.xml file there that does not load as XML is left out.
                try { doc.Load(mapListDirectory + fi.Name); }
                catch (System.Xml.XmlException) { continue; }
                if (MapXMLParser.GetXMLProvider(doc) != XmlProvider.MicroStation)
                    continue;

                ComboboxItem item = new ComboboxItem();
                item.Text = fi.Name;
                // An empty Value means the file lives in FDO_MAP_LIST_DIR.
                item.Value = string.Empty;  // Current map
                comboBox_MapList.Items.Add(item);
                }

            // Keep nothing loaded (empty map)
            Map map = new Map(Globals.UNTITLED_FILE);
            Globals.ActiveMap = map;
            textBox_MapName.Text = map.MapName;

                // Get FDO_OUTPUT_DGN from config and switch the model to it
                if (DgnHelper.IsCfgVariableDefined("FDO_OUTPUT_MODEL"))
                    {
                	string outputModel = DgnHelper.GetCfgVariable("$(FDO_OUTPUT_MODEL)", true);
                    if (outputModel != null && outputModel.Length > 0)
                        {
                        Globals.OutputModelName = outputModel;
                        DgnHelper.CreateModel(Globals.OutputModelName, false);
                        }
                    }

                // Get default map from config
                if (DgnHelper.IsCfgVariableDefined("FDO_DEFAULT_MAP"))
                    {
                    string defaultMap = DgnHelper.GetCfgVariable("$(FDO_DEFAULT_MAP)", true);
                    //>=v1.3.1.1 FDO_DEFAULT_MAP hold only file name without full path
                    if (!defaultMap.Contains("/") && !defaultMap.Contains("\\"))
                        {
                        defaultMap = mapListDirectory + DgnHelper.GetCfgVariable("FDO_DEFAULT_MAP", false);// not expanded
                        }
                    // This runs after the map list is filled, because OpenMapFromDisk reads
                    // Items[0].
                    OpenMapFromDisk(defaultMap);
                    }

            // Load map view names
            LoadMapViewList();
            }

        protected override void OnFormClosed(FormClosedEventArgs e)
            {
            // Clears the flag so the panel can be opened again.
            Globals.IsFdoFormOpen = false;
            base.OnFormClosed(e);
            }

        private void toolStripButton_OpenDataSource_Click(object sender, EventArgs e)
            {
            ConnectionInfo connectInfo = null;
            try
                {
                FrmConnect frmConnect = new FrmConnect();
                frmConnect.AttachAsTopLevelForm(FDOAddIn.Instance(), true);

                // v1.3.1215
                //  either active or default connection
                if (Globals.ActiveMap != null && Globals.ActiveMap.HasConnection(Globals.ActiveMap.MapName))
                    {
                    connectInfo = Globals.ActiveMap.GetConnectionInfo();
                    }
                // v1.3.1265
                // Read default connection from config, must have "Provider:Connect String"
                else if (DgnHelper.IsCfgVariableDefined("FDO_DEFAULT_CONNECT"))
                    {
                    // The first colon splits the value: "A:B:C" gives provider "A" and connect
                    // string "B:C", so a drive letter in the connect string stays.
                    string[] setting = DgnHelper.GetCfgVariable("FDO_DEFAULT_CONNECT", false).Split(new[] { ':' }, 2);
                    connectInfo = new ConnectionInfo(Globals.INSTANT_CONNECTION_NAME);
                    connectInfo.Provider = setting[0];
                    if (setting.Length > 1)
                        {
                        connectInfo.SetConnectString(setting[1]);
                        }
                    }

                frmConnect.ConnectionInfo = connectInfo;
                if (frmConnect.ShowDialog() == DialogResult.OK)
                    {
                    connectInfo = frmConnect.ConnectionInfo;
                    if (connectInfo != null)
                        {
                        // Try first
                        connectInfo.OpenConnection();

                        Map map = new Map(connectInfo);
                        ClassCollection newSchema = connectInfo.GetSchemaClasses();
                        if (newSchema != null)
                            {
                            map.LoadMapLayersFromClasses(newSchema);
                            map.MapName = Globals.INSTANT_MAP_NAME;
                            Globals.ActiveMap = map;
                            textBox_MapName.Text = map.MapName;

                            // Append new item to map list
                            ComboboxItem item = comboBox_MapList.Items.Count > 0 ? (ComboboxItem)comboBox_MapList.Items[0] : null;
                            ComboboxItem item2 = new ComboboxItem();
                            // The text "Untitled" makes comboBox_MapList_SelectedIndexChanged
                            // return early, so the instant map built here is not replaced by a
                            // file load. The non-empty Value marks the entry to be replaced later.
                            item2.Text = Globals.UNTITLED_FILE;
                            item2.Value = "Make sure this one is replaced";
                            if (item != null && item.Value.Length > 0)  // replace the old connection
                                comboBox_MapList.Items[0] = item2;
                            else
                                comboBox_MapList.Items.Insert(0, item2);
                            // This raises SelectedIndexChanged, which stops at the "Untitled"
                            // check and leaves the instant map active.
                            comboBox_MapList.SelectedIndex = 0;

                            LoadFeatureList(Globals.ActiveMap, true);
                            Globals.ActiveMap.CheckForDimensionConflict(false);
                            }
                        else
                            DgnHelper.ShowMessage(MessagePriority.Error, "Cannot get feature classes from data source", "", MessageAlert.None);
                        }
                    }
                }
            catch (Exception ex)
                {
                DgnHelper.ShowMessage(MessagePriority.Error, "Connect_Click: " + ex.Message, String.Empty, MessageAlert.Dialog);
                }
            }

        private void toolStripButton_OpenMap_Click(object sender, EventArgs e)
            {
            OpenFileDialog fileDialog = new OpenFileDialog();
            string dir = null;
            if (DgnHelper.IsCfgVariableDefined("FDO_MAP_DIR"))
                {
                dir = DgnHelper.GetCfgVariable("$(FDO_MAP_DIR)", true);
                }
            fileDialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = false;
            fileDialog.RestoreDirectory = false;
            if (dir != null) fileDialog.InitialDirectory = dir;

            if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                OpenMapFromDisk(fileDialog.FileName);
                }
            }

        private void OpenMapFromDisk(string fileName)
            {
            // Already in the list ? if no, add to the top of the list
            int i = IsFileInMaplist(fileName);
            if (i < 0)
                {
                ComboboxItem item = comboBox_MapList.Items.Count > 0 ? (ComboboxItem)comboBox_MapList.Items[0] : null;
                ComboboxItem item2 = new ComboboxItem();
                item2.Text = Path.GetFileName(fileName);
                // The trailing separator lets the path be rebuilt later as Value + Text, e.g.
                // "/maps/" + "a.xml".
                item2.Value = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar;
                if (item != null && item.Value.Length > 0)  // replace the old connection
                    comboBox_MapList.Items[0] = item2;
                else
                    comboBox_MapList.Items.Insert(0, item2);

                i = 0;
                }
            // Loading happens in comboBox_MapList_SelectedIndexChanged, raised by this assignment,
            // not in this method; an entry already selected is deselected first so that it loads.
            if (comboBox_MapList.SelectedIndex == i) comboBox_MapList.SelectedIndex = -1;
            comboBox_MapList.SelectedIndex = i;
            }

        private void toolStripButton_SaveMap_Click(object sender, EventArgs e)
            {
            SaveMapToDisk();
            }

        private void SaveMapToDisk()
            {
            SaveFileDialog fileDialog = new SaveFileDialog();
            string dir = null;
            bool saveAll = false;
            ComboboxItem item = (ComboboxItem)comboBox_MapList.SelectedItem;
            // With nothing selected, the dialog proposes "Untitled.xml" in FDO_MAP_DIR.
            if (item == null)
                {
                item = new ComboboxItem();
                item.Text = "Untitled.xml";
                item.Value = string.Empty;
                }
            // A map opened from disk is saved by default back into its own folder.
            if (item.Value.Length > 0) // The folder for the current map
                {
                dir = item.Value;
                }
            else if (DgnHelper.IsCfgVariableDefined("FDO_MAP_DIR"))
                {
                dir = DgnHelper.GetCfgVariable("$(FDO_MAP_DIR)", true);
                }

            // Not all layers checked ? need user confirmation
            if (!IsAllLayersChecked())
                {
                DialogResult dlgRes = MessageBox.Show("Not all MapLayers are selected. "
                    + "Do you want to save selected layers only?", "Information", MessageBoxButtons.YesNoCancel);

                if (dlgRes == DialogResult.Cancel)
                    return;
                else if (dlgRes == DialogResult.Yes)
                    saveAll = false;
                else if (dlgRes == DialogResult.No)
                    saveAll = true;
                }

            fileDialog.Filter = "MicroStation FDO XML (*.xml)|*.xml|Topocad FDO XML (*.xml)|*.xml|MicroStation Element Template (*.xml)|*.xml";
            fileDialog.FilterIndex = 1;
            fileDialog.DefaultExt = "xml";
            fileDialog.FileName = item.Text;
            if (dir != null) fileDialog.InitialDirectory = dir;

            if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                // Ident map layer index order
                SortLayersByList(false);

                Globals.ActiveMap.SortMapLayers();
                Globals.ActiveMap.MapName = textBox_MapName.Text;
                Globals.ActiveMap.CleanConnections();

                // FilterIndex is 1-based and follows the three filter pairs in the Filter string
                // above.
                switch (fileDialog.FilterIndex)
                    {
                    case 1:
                            new MS_MapXMLParser().SaveAsXML(Globals.ActiveMap, fileDialog.FileName, saveAll);
                            break;
                    case 2:
                            new Topocad_MapXMLParser().SaveAsXML(Globals.ActiveMap, fileDialog.FileName, saveAll);
                            break;
                    case 3:
                            new MapXMLParser().SaveAsElementTemplate(Globals.ActiveMap, fileDialog.FileName, saveAll);
                            break;
                    }
                }
            }

        private void toolStripButton_Settings_Click(object sender, EventArgs e)
            {
            FrmSettings settings = new FrmSettings();
            settings.ShowDialog();
            }

        private void toolStripButton_MapManager_Click(object sender, EventArgs e)
            {
            FrmAddMap frmMapManager = new FrmAddMap();
            if (frmMapManager.ShowDialog() == DialogResult.OK)
                {
                Globals.ActiveMap.AppendMap(frmMapManager.NewMap, false);
                LoadFeatureList(Globals.ActiveMap, true);
                }
            }

        private void toolStripButton_About_Click(object sender, EventArgs e)
        {
            Keyins.CmdAbout(null);
        }

        private void comboBox_MapList_SelectedIndexChanged(object sender, EventArgs e)
            {
            // Check index
            if (comboBox_MapList.Items.Count > 0 && comboBox_MapList.SelectedIndex >= 0)
                {
                ComboboxItem item = (ComboboxItem)comboBox_MapList.SelectedItem;
                // Untitled = empty map
                if (item.Text.Equals(Globals.UNTITLED_FILE)) return;

                string mapListDirectory = DgnHelper.GetCfgVariable("$(FDO_MAP_LIST_DIR)", true);
                // Same resolution rule as IsFileInMaplist: the stored folder if there is one, else
                // the map list directory.
                string selectedMapFile = item.Value.Length > 0 ? item.Value + item.Text
					: mapListDirectory + item.Text;

                LoadMapFromFile(selectedMapFile);
                }
            }

        private void checkBox_CheckAll_CheckedChanged(object sender, EventArgs e)
            {
            bool bChecked = ((CheckBox)sender).Checked;
            for (int idx = 0; idx < listView_Features.Items.Count; idx++)
                {
                listView_Features.Items[idx].Checked = bChecked;
                }
            }

        private void comboBox_SpatialFilter_SelectedIndexChanged(object sender, EventArgs e)
            {
            // The combo's positions are the MSSpatialConstraint values, here as in
            // button_ViewCommand_Click and button_Load_Click, so reordering the items changes all three.
            if (comboBox_SpatialFilter.SelectedIndex == (int)MSSpatialConstraint.MapView)
                {
                comboBox_MapView.Enabled = true;
                }
            else
                {
                comboBox_MapView.Enabled = false;
                }
            }

        private void button_ViewCommand_Click(object sender, EventArgs e)
            {
            switch ((MSSpatialConstraint)comboBox_SpatialFilter.SelectedIndex)
                {
                case MSSpatialConstraint.View:
                    DgnHelper.RunKeyinCommand("dialog namedviews");
                    break;
                case MSSpatialConstraint.Fence:
                    DgnHelper.RunKeyinCommand("place fence block");
                    break;
                case MSSpatialConstraint.MapView:
                    // Show dlg from here to handle the *named Map Views* count/list change
                    FrmMapView frmMapView = new FrmMapView();
                    frmMapView.ShowDialog();

                    LoadMapViewList();
                    break;
                case MSSpatialConstraint.All:
                    break;
                }
            }

        public void LoadMapFromFile(string xmlMapFile)
            {
            // A null or empty name is ignored without a message.
            if (xmlMapFile == null || xmlMapFile.Length == 0) return;

            // Check file existing
            if (!File.Exists(xmlMapFile))
                {
                DgnHelper.ShowMessage(MessagePriority.Error, "The file " + xmlMapFile + " does not exist"
                    , "", MessageAlert.None);
                return;
                }

            Map map = new Map(xmlMapFile, null);
            if (map != null)
                {
                Globals.ActiveMap = map;
                LoadFeatureList(Globals.ActiveMap, true);

                textBox_MapName.Text = Globals.ActiveMap.MapName;
                Globals.ActiveMap.CheckForDimensionConflict(false);
                }
            }

        private void listView_Features_ItemDrag(object sender, ItemDragEventArgs e)
            {
            // Set the drag node and initiate the DragDrop
            listView_Features.DoDragDrop(e.Item, DragDropEffects.Move);
            }

        private void listView_Features_DragEnter(object sender, DragEventArgs e)
            {
            e.Effect = e.AllowedEffect;
            }

        private void listView_Features_DragOver(object sender, DragEventArgs e)
            {
            // Retrieve the client coordinates of the mouse position.
             Point targetPoint = listView_Features.PointToClient(new Point(e.X, e.Y));

            // Retrieve the index of the item closest to the mouse pointer.
            int targetIndex = listView_Features.InsertionMark.NearestIndex(targetPoint);

            // Confirm that the mouse pointer is not over the dragged item.
            if (targetIndex > -1)
                {
                // Determine whether the mouse pointer is above or below
                // the midpoint of the closest item (rows are stacked in the Details view) and set
                // the InsertionMark.AppearsAfterItem property accordingly.
                Rectangle itemBounds = listView_Features.GetItemRect(targetIndex);
                if (targetPoint.Y > itemBounds.Top + (itemBounds.Height / 2))
                    {
                    listView_Features.InsertionMark.AppearsAfterItem = true;
                    }
                else
                    {
                    listView_Features.InsertionMark.AppearsAfterItem = false;
                    }
                }

            // Set the location of the insertion mark. If the mouse is
            // over the dragged item, the targetIndex value is -1 and
            // the insertion mark disappears.
            listView_Features.InsertionMark.Index = targetIndex;
            }

        private void listView_Features_DragLeave(object sender, EventArgs e)
            {
            // If the mouse moves outside the drop area, the insertion
            // mark disappears.
            listView_Features.InsertionMark.Index = -1;
            }

        private void listView_Features_DragDrop(object sender, DragEventArgs e)
            {
            int targetIndex = listView_Features.InsertionMark.Index;

            // If the insertion mark is not visible, exit the method.
            if (targetIndex == -1)
                {
                return;
                }

            // If the insertion mark is below the item with
            // the closest bounds, paste dragged item after the closest item.
            if (listView_Features.InsertionMark.AppearsAfterItem == true) targetIndex++;

            // Retrieve the dragged item.
            ListViewItem draggedItem = (ListViewItem)e.Data.GetData(typeof(ListViewItem));

            // Insert a copy of the dragged item at the target index.
            // A copy must be inserted before the original item is removed
            // to preserve item index values.
            listView_Features.Items.Insert(targetIndex, (ListViewItem)draggedItem.Clone());
            // Remove the original copy of the dragged item.
            listView_Features.Items.Remove(draggedItem);

            // The map's layers follow the new order at once, so each row's index is its layer's.
            SortLayersByList(Globals.AutoIncrementColor);
            Globals.ActiveMap.SortMapLayers();
            }

        private void button_Load_Click(object sender, EventArgs e)
            {
            // The combo index is cast straight to MSSpatialConstraint, so the item order View,
            // Fence, MapView, All must match that enum's values.
            FDOHelper.CurrentSpatialConstraint = (MSSpatialConstraint)comboBox_SpatialFilter.SelectedIndex;
            if (comboBox_MapView.Items.Count > 0)
                FDOHelper.CurrentMapView = comboBox_MapView.SelectedItem.ToString();
            FDOHelper.MapLayers = new System.Collections.ArrayList();
            // Only checked rows are read. Tag holds the MapLayer set in LoadFeatureList.
            foreach (ListViewItem item in listView_Features.CheckedItems)
                {
                MapLayer fdoLayer = (MapLayer)item.Tag;
                FDOHelper.MapLayers.Add(fdoLayer);
                }

            FDOHelper.LoadCurrentMap();
            }

        private void button_Write_Click(object sender, EventArgs e)
            {
            // Check alias name conflicts first
            if (Globals.ActiveMap.CheckForDimensionConflict(true))
                {
                return;
                }

            Keyins.CmdWrite(string.Empty);
            }

        private void listView_Features_MouseClick(object sender, MouseEventArgs e)
            {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                Rectangle bounds = listView_Features.FocusedItem.Bounds;
                // Ignores right-clicks outside the focused item, e.g. on empty space below the
                // last row.
                if (!bounds.Contains(e.Location))
                    return;

                MapLayer layer = (MapLayer)listView_Features.FocusedItem.Tag;
                // The context menu is offered only for FDO layers.
                if (layer.IsFDOLayer)
                    contextMenuStrip.Show(Cursor.Position);
                }
            }

        private void listView_Features_MouseDoubleClick(object sender, MouseEventArgs e)
            {
            // Create Level
            DgnHelper.CreateLevel((MapLayer)listView_Features.FocusedItem.Tag, false);

            // Set visibility
            listView_Features.FocusedItem.Checked = !listView_Features.FocusedItem.Checked;
            }

        private void editMenuItem_Click(object sender, EventArgs e)
            {
            ListViewItem selectedItem = listView_Features.SelectedItems[0];

            FrmEditMapLayer frmMapLayer = new FrmEditMapLayer();

            frmMapLayer.AttachAsTopLevelForm(FDOAddIn.Instance(), false);
            frmMapLayer.MapLayer = Globals.ActiveMap.GetItem(selectedItem.Index);
            if (frmMapLayer.ShowDialog() == DialogResult.OK)
                {
                // idx will be the same, since FrmMapLayer were started from here
                Globals.ActiveMap.SetItem(selectedItem.Index, frmMapLayer.MapLayer);
                selectedItem.Text = frmMapLayer.MapLayer.LevelName;
                // rename must autofit for the first column
                listView_Features.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
                }
            }

        private void cloneMenuItem_Click(object sender, EventArgs e)
            {
            ListViewItem selectedItem = listView_Features.SelectedItems[0];

            // Create new item
            MapLayer newLayer = ((MapLayer)selectedItem.Tag).Clone();
            string newLayeName;
            int i = 0;
            // Takes the first free name. For example, cloning "Roads" when "Copy 1 of Roads"
            // exists gives "Copy 2 of Roads".
            do
                {
                newLayeName = String.Format("Copy {0} of {1}", ++i,
                    newLayer.LevelName);

                } while (Globals.ActiveMap.FindItem(newLayeName) != null);
            newLayer.LevelName = newLayeName;

        // Insert new one to Map
            Globals.ActiveMap.InsertItem(selectedItem.Index + 1, newLayer);

            LoadFeatureList(Globals.ActiveMap, true);
            }

        private void deleteMenuItem_Click(object sender, EventArgs e)
            {
            // Prevent last one be deleted
            if (listView_Features.Items.Count > 1)
                {
                ListViewItem selectedItem = listView_Features.SelectedItems[0];
                Globals.ActiveMap.DeleteItem(selectedItem.Index);
                LoadFeatureList(Globals.ActiveMap, true);
                }
            }

        private void LoadFeatureList(Map map, bool checkAll)
            {
            try
                {
                listView_Features.Items.Clear();

                int lyrType;
                int itemIdx = 0;
                foreach (MapLayer mapLayer in map)
                    {
                     // LayerType is used directly as the image index, so its values must follow
                     // the imageList order: 0 collection-polygon, 1 point-cell, 2 linestring, 3
                     // polygon. Text points override this with 4, the point-text image.
                     lyrType = (int)mapLayer.LayerType;

                    if (mapLayer.PointType == MapPointType.Text)
                        lyrType = 4; // Use image for text

                    // for sorting the items after dragging
                    mapLayer.MapListIndex = itemIdx;

                    listView_Features.Items.Add(mapLayer.LevelName);
                    listView_Features.Items[itemIdx].Checked = checkAll;
                    listView_Features.Items[itemIdx].ImageIndex = lyrType;
                    listView_Features.Items[itemIdx].Tag = mapLayer;
                    itemIdx++;
                    }

                // Adjust column size after items added
                listView_Features.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);

                // Deselected the checkBox does not mean deselect all of the MapLayers !!
                checkBox_CheckAll.Checked = checkAll;
                }
            catch (Exception ex)
                {
                DgnHelper.ShowMessage(MessagePriority.Error, "LoadFeatureList: " + ex.Message, "", MessageAlert.None);
                }
            }

        private void LoadMapViewList()
            {
            if (MapViewHandler.MapViews != null)
                {
                comboBox_MapView.Items.Clear();
                foreach (MapView v in MapViewHandler.MapViews)
                    {
                    comboBox_MapView.Items.Add(v.Name);
                    }
                if (comboBox_MapView.Items.Count > 0)
                    comboBox_MapView.SelectedIndex = 0;
                }
            }

        /// <summary>
        /// Writes list position and check state back into each MapLayer so the map can follow the
        /// on-screen order.
        /// </summary>
        private void SortLayersByList(bool updateLevels = false)
            {
            // store list order and check state in the map layers
            foreach (ListViewItem item in listView_Features.Items)
                {
                MapLayer mapLayer = (MapLayer)item.Tag;
                mapLayer.MapListIndex = item.Index;
                mapLayer.IsSelected = item.Checked;
                item.Tag = mapLayer;
                }
            }
        #region Helper
        private bool IsAllLayersChecked()
            {
            foreach (ListViewItem item in listView_Features.Items)
                {
                if (!item.Checked)
                    return false;
                }
            return true;
            }

        /// <summary>
        /// Returns the index of the first entry whose resolved path equals filePath, ignoring case,
        /// or -1 if none does.
        /// </summary>
        private int IsFileInMaplist(string filePath)
            {
            int z = 0;
            string mapListDirectory = DgnHelper.GetCfgVariable("$(FDO_MAP_LIST_DIR)", true);
            foreach (ComboboxItem item in comboBox_MapList.Items)
                {
                string path = item.Value.Length > 0 ? item.Value + item.Text : mapListDirectory + item.Text;
                if (path.Equals(filePath, StringComparison.CurrentCultureIgnoreCase))
                    return z;

                z++;
                }
            return -1;
            }
        #endregion


        }
    }
