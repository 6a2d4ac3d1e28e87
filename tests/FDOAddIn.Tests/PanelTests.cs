// The panel, driven as a user drives it: FDO DIALOG, then its buttons and dialogs.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FDOAddIn.Common;
using FDOAddIn.MS32;
using Xunit;
using static FDOAddIn.Tests.Data;

namespace FDOAddIn.Tests
{
    /// <summary>
    /// Shares the host collection with the other test classes, so xUnit runs them one after
    /// another. All of them change statics such as Globals.ActiveMap and the host's design.
    /// </summary>
    [Collection("host")]
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// The panel that Open found among the open forms, read by F and Items until Dispose closes
        /// it.
        /// </summary>
        FrmFDO panel;

        /// <summary>
        /// Reads a named control of the panel, so buttons and lists are reached by their field
        /// names.
        /// </summary>
        T F<T>(string name) => Ui.Field<T>(panel, name);

        /// <summary>
        /// Row texts of the feature list in display order, which are the layers' level names.
        /// </summary>
        string[] Items => F<ListView>("listView_Features").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>FDO DIALOG, then the map file chosen in the panel's map list.</summary>
        void Open(string mapFile = null)
        {
            Session.Keyin("FDO DIALOG");
            // The key-in only shows the panel; the instance is then taken from the open forms.
            panel = Ui.Open<FrmFDO>();
            // Choosing the entry in the map list is what loads that map into the panel; a name
            // that FindStringExact cannot find gives index -1, which leaves no entry selected.
            if (mapFile != null)
                Session.Do(() => { var maps = F<ComboBox>("comboBox_MapList"); maps.SelectedIndex = maps.FindStringExact(mapFile); });
        }

        /// <summary>Read with the spatial filter All, into a new design file.</summary>
        void ReadButton() => Session.Do(() =>
        {
            // A fresh design, so Rows sees only the elements this read draws.
            Session.Host.NewDesign();
            F<ComboBox>("comboBox_SpatialFilter").SelectedIndex = 3;
            F<Button>("button_Load").PerformClick();
        });

        /// <summary>
        /// xUnit makes a new instance per test and calls Dispose after each one. Every open form,
        /// dialogs included, is closed so the next Open finds a new panel. The forms are copied to
        /// an array first, because closing them changes Application.OpenForms while it is being
        /// walked.
        /// </summary>
        public void Dispose() => Session.Do(() => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); });

        [Fact]
        public void DialogKeyinOpensThePanelOnceWithTheMapList()
        {
            _ = WorldMap; // the world map in the panel's map list
            Open();
            // A second FDO DIALOG must bring the same panel forward, not open another.
            Session.Keyin("FDO DIALOG");
            Session.Do(() =>
            {
                Assert.Single(Application.OpenForms.OfType<FrmFDO>());
                Assert.True(panel.Visible);
                Assert.Equal("FDO Reader", panel.Text);
                Assert.Contains("world.xml", F<ComboBox>("comboBox_MapList").Items.Cast<object>().Select(o => o.ToString()));
                // With nothing chosen from the map list the active map is the untitled empty one.
                Assert.Equal("Untitled", Globals.ActiveMap.MapName);
            });
        }

        /// <summary>Open Map: the panel's button, then the path typed into the file dialog and Open.</summary>
        void OpenMap(string file) => Ui.Answer<Form>(() => F<ToolStripButton>("toolStripButton_OpenMap").PerformClick(), f =>
        {
            // The file dialog's one editable combo box is its file name field, so typing the path
            // there picks the file.
            f.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            // The dialog's accept button is Open.
            f.AcceptButton.PerformClick();
        });

        [Fact]
        public void OpensAMicroStationMapAndATopocadMap()
        {
            _ = WorldMap; // the world map in the panel's map list
            Open("world.xml");
            Assert.Equal(new[] { "Pts", "Roads", "Parcels" }, Items);
            Assert.Equal("world", F<TextBox>("textBox_MapName").Text);

            // Maps outside the map list, each opened while the list's first entry is selected.
            OpenMap(MsMap(Session.NewDir(), "other.xml", World, Layer("Others", "Line", "roads", "<query>kind = 2</query>")));
            Assert.Equal(new[] { "Others" }, Items);
            ReadButton();
            // The layer's query kind = 2 leaves only road 4 of the five.
            Assert.Equal(new[] { "Others:Line:4" }, Rows());

            string topocad = Session.NewDir() + "topocad.xml";
            // A Topocad map with one layer whose sql, lineweight and data source carry the
            // connection details in place of a separate connection list.
            File.WriteAllText(topocad, "<fdo_maps><fdo_map name='T1'><fdo_layers><fdo_layer name='Main roads' sql='kind = 1' lineweight='10'>"
                + "<fdo_datasource name='roads' types='2|5'><fdo_connection name='tc' provider='OSGeo.SQLite.3.8'><File>" + World + "</File></fdo_connection>"
                + "</fdo_datasource></fdo_layer></fdo_layers></fdo_map></fdo_maps>");
            OpenMap(topocad);
            Assert.Equal(new[] { "Main roads" }, Items);
            MapLayer layer = Globals.ActiveMap.GetItem(0);
            // The map name, feature class and query come straight from the attributes; lineweight
            // 10 is read as Weight 2 and the types list as a Line layer.
            Assert.Equal(("T1", "roads", MapLayerType.Line, "kind = 1", 2), (Globals.ActiveMap.MapName, layer.FeatureName, layer.LayerType, layer.Query, layer.Weight));
            // The layer's connection is built from the File child of fdo_connection.
            Assert.Equal(World, Globals.ActiveMap.GetConnectionInfo(layer.ConnectionName).GetParameter("File"));

            // Layers and connections without child nodes are passed over, in either format.
            File.WriteAllText(topocad, File.ReadAllText(topocad).Replace("<fdo_layers>", "<fdo_layers><fdo_layer name='Empty'/>"
                + "<fdo_layer name='Unset'><fdo_datasource name='roads' types='2'><fdo_connection name='none'/></fdo_datasource></fdo_layer>"));
            OpenMap(topocad);
            // Empty has no child nodes and is dropped. Unset keeps its place ahead of Main roads
            // even though its connection is bare.
            Assert.Equal(new[] { "Unset", "Main roads" }, Items);
            // Main roads still reaches the world file after the added layers.
            Assert.Equal(World, Globals.ActiveMap.GetConnectionInfo(Globals.ActiveMap.GetItem(1).ConnectionName).GetParameter("File"));
            // The childless map_layer Bare is passed over and only Others remains.
            OpenMap(MsMap(Session.NewDir(), "bare.xml", World, "<map_layer name='Bare' type='Line'/>" + Layer("Others", "Line", "roads")));
            Assert.Equal(new[] { "Others" }, Items);
        }

        [Fact]
        public void ConnectMakesAnInstantMapOfTheFeatureClasses()
        {
            // A new user's state: no map in the map list folder.
            Session.Do(() => DgnHelper.AddConfigurationVariable("FDO_MAP_LIST_DIR", Session.NewDir()));
            // The finally puts the variable back on the session map folder, so a failing assertion
            // inside does not leave later tests without their maps.
            try
            {
                Open();
                // Open Data Source shows the connect dialog. Naming the world file and pressing OK
                // builds a map straight from that data source.
                Ui.Answer<FrmConnect>(() => F<ToolStripButton>("toolStripButton_OpenDataSource").PerformClick(), f =>
                {
                    Ui.Set(f, "textBox_File", World);
                    Ui.Click(f, "button_OK");
                });
            }
            finally { Session.Do(() => DgnHelper.AddConfigurationVariable("FDO_MAP_LIST_DIR", Session.Maps)); }
            Assert.Equal("Instant Map", Globals.ActiveMap.MapName);
            // One layer per feature class, in the order the data source lists them.
            Assert.Equal(new[] { "points", "roads", "parcels", "things" }, Items);
            // The parcels class is typed Polygon because of its geometry, not its name.
            Assert.Equal(MapLayerType.Polygon, Globals.ActiveMap.FindClass("parcels").LayerType);
            // The data source is kept under the fixed instant connection name.
            Assert.Equal(World, Globals.ActiveMap.GetConnectionInfo(Globals.INSTANT_CONNECTION_NAME).GetParameter("File"));
            ReadButton();
            // The layer takes the class name as its level, so parcel 1 is drawn on level parcels.
            Assert.Contains("parcels:ShapeWithHoles:1", Rows());
        }

        [Fact]
        public void ReadButtonDrawsTheCheckedLayersWithLevelsAndAttributes()
        {
            _ = WorldMap; // the world map in the panel's map list
            Open("world.xml");
            // Unticks the first row, Pts, so the read skips that layer.
            Session.Do(() => F<ListView>("listView_Features").Items[0].Checked = false);
            ReadButton();
            // The rows follow the layer order: the five roads, then the two parcels.
            Assert.Equal(new[] { "Roads:Line:1", "Roads:Line:2", "Roads:Line:3", "Roads:Line:4", "Roads:Line:5",
                "Parcels:ShapeWithHoles:1", "Parcels:Shape:2" }, Rows());
            string design = Session.Host.DesignText();
            // A level is made for each layer read, with its colour, and none for the skipped Pts.
            Assert.Contains("level \"Parcels\" color=", design);
            Assert.DoesNotContain("level \"Pts\"", design);
            // The attribute class lists each column with its type, and each element carries its
            // row's values.
            Assert.Contains(" parcels(id:long, owner:string)", design);
            Assert.Contains(" id=1 owner=\"Ann\"", design);
        }

        [Fact]
        public void AddMapAppendsTheTickedLayersWithTheirOwnConnection()
        {
            _ = WorldMap;
            // A copy of the world database under another name, so the added map points at a
            // different file.
            string other = Session.NewDir() + "other.sqlite";
            File.Copy(World, other);
            // The extra map is written into the map list folder so the Add Map dialog offers it.
            MsMap(Session.Maps, "extra.xml", other, Layer("Extra roads", "Line", "roads") + Layer("Extra points", "Point", "points"));
            Open("world.xml");
            Ui.Answer<FrmAddMap>(() => F<ToolStripButton>("toolStripButton_AddMap").PerformClick(), f =>
            {
                var files = Ui.Field<ComboBox>(f, "comboBox_File");
                files.SelectedIndex = files.FindStringExact("extra.xml");
                // Unticks the first layer, Extra roads, so only Extra points is appended.
                Ui.Field<CheckedListBox>(f, "checkedListBox_Layers").SetItemChecked(0, false);
                Ui.Click(f, "button_OK");
            });
            // Added layers go after the existing ones.
            Assert.Equal(new[] { "Pts", "Roads", "Parcels", "Extra points" }, Items);
            string connection = Globals.ActiveMap.FindItem("Extra points").ConnectionName;
            // db already names the world file, so the added connection is stored under a name of
            // its own and db keeps World.
            Assert.NotEqual("db", connection);
            Assert.Equal(other, Globals.ActiveMap.GetConnectionInfo(connection).GetParameter("File"));
            Assert.Equal(World, Globals.ActiveMap.GetConnectionInfo("db").GetParameter("File"));
        }

        [Fact]
        public void EditCloneAndDeleteALayer()
        {
            _ = WorldMap; // the world map in the panel's map list
            Open("world.xml");
            var list = F<ListView>("listView_Features");
            // Selects Roads, the row the edit and clone menu items act on.
            Session.Do(() => list.Items[1].Selected = true);
            Ui.Answer<FrmEditMapLayer>(() => F<ToolStripMenuItem>("editMenuItem").PerformClick(), f =>
            {
                Ui.Set(f, "textBox_LevelName", "Streets");
                Ui.Set(f, "textBox_Query", "kind = 2");
                Ui.Field<NumericUpDown>(f, "numericUpDown_Weight").Value = 3;
                Ui.Click(f, "button_OK");
            });
            // The new level name shows at once as the row text.
            Assert.Equal(new[] { "Pts", "Streets", "Parcels" }, Items);
            Assert.Contains("Streets:Line:4", Read(Globals.ActiveMap));
            // The new query replaces kind = 1, so road 1 no longer appears.
            Assert.DoesNotContain("Streets:Line:1", Rows());
            Assert.Contains("level \"Streets\" color=", Session.Host.DesignText());
            // The weight set in the dialog lands on the level's own line in the design.
            Assert.Contains(" weight=3 ", Session.Host.DesignText().Split('\n').Single(l => l.StartsWith("level \"Streets\"")));

            Session.Do(() => F<ToolStripMenuItem>("cloneMenuItem").PerformClick());
            // The clone goes right after its source, named Copy 1 of followed by the source's
            // level, and keeps its query.
            Assert.Equal(new[] { "Pts", "Streets", "Copy 1 of Streets", "Parcels" }, Items);
            Assert.Equal("kind = 2", Globals.ActiveMap.FindItem("Copy 1 of Streets").Query);

            Session.Do(() => { list.Items[0].Selected = true; F<ToolStripMenuItem>("deleteMenuItem").PerformClick(); });
            Assert.Equal(new[] { "Streets", "Copy 1 of Streets", "Parcels" }, Items);
            // Delete removes the layer from the map as well as from the list.
            Assert.Equal(3, Globals.ActiveMap.NumberOfMapLayers());

            // Parcels dragged onto the first row, as the list's drag events bring it; Delete on its row.
            Session.Do(() =>
            {
                // A point two pixels inside the first row, turned into screen coordinates as
                // DragEventArgs carries them.
                var at = list.PointToScreen(new System.Drawing.Point(list.GetItemRect(0).Left + 2, list.GetItemRect(0).Top + 2));
                // The dragged data is the ListViewItem of Parcels, the third row.
                var drag = new DragEventArgs(new DataObject(list.Items[2]), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move);
                // The two protected handlers are called by reflection, in the order a real drag
                // raises them.
                foreach (string step in new[] { "OnDragOver", "OnDragDrop" })
                    typeof(Control).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { drag });
            });
            Assert.Equal(new[] { "Parcels", "Streets", "Copy 1 of Streets" }, Items);
            Session.Do(() => { list.Items[0].Selected = true; F<ToolStripMenuItem>("deleteMenuItem").PerformClick(); });
            Assert.Equal(new[] { "Streets", "Copy 1 of Streets" }, Items);
            // Deleting the moved row removes Parcels from the map too.
            Assert.Null(Globals.ActiveMap.FindItem("Parcels"));
        }

        [Fact]
        public void SettingsChangeTheNextRead()
        {
            _ = WorldMap; // the world map in the panel's map list
            Open("world.xml");
            // Opens the settings dialog, sets one check box and confirms. Each call opens the
            // dialog anew, and earlier choices stay in effect.
            Action<string, bool> setting = (box, ticked) => Ui.Answer<FrmSettings>(() => F<ToolStripButton>("toolStripButton_Settings").PerformClick(), f =>
            {
                Ui.Field<CheckBox>(f, box).Checked = ticked;
                Ui.Click(f, "button_OK");
            });
            // Both settings live in Globals, so the finally clears them for the tests that follow.
            try
            {
                setting("checkBox_RawRead", true);
                ReadButton();
                // Raw read puts all nine elements on the Default level without attributes: two
                // points, five roads and two parcels. The id field is then a dash.
                Assert.Equal(new[] { "Default:Line:-", "Default:Line:-", "Default:Line:-", "Default:Line:-", "Default:Line:-", "Default:Line:-", "Default:Line:-",
                    "Default:ShapeWithHoles:-", "Default:Shape:-" }, Rows());
                Assert.DoesNotContain("level \"Parcels\"", Session.Host.DesignText());

                setting("checkBox_RawRead", false);
                // Raw read is off again before the second setting is turned on, so only
                // create-layers-only is in effect.
                setting("checkBox_CreateLayersOnly", true);
                ReadButton();
                // Create-layers-only draws nothing but still makes the layers' levels.
                Assert.Empty(Rows());
                Assert.Contains("level \"Parcels\"", Session.Host.DesignText());
            }
            finally { Globals.CreateLayersOnly = Globals.RawRead = false; }
        }

        [Fact]
        public void MapViewsAreAddedSavedAndOffered()
        {
            Open();
            var views = F<ComboBox>("comboBox_MapView");
            // Picking the map view filter enables the map view list.
            Session.Do(() => F<ComboBox>("comboBox_SpatialFilter").SelectedIndex = 2);
            Assert.True(views.Enabled);
            Ui.Answer<FrmMapView>(() => F<Button>("button_ViewCommand").PerformClick(), f =>
            {
                Ui.Set(f, "textBox_Name", "West");
                Ui.Set(f, "textBox_East", "100");
                Ui.Set(f, "textBox_North", "150");
                Ui.Set(f, "textBox_Buffer", "50");
                // Add puts the view into the list and Save writes every view to the map views
                // file.
                Ui.Click(f, "button_Add");
                Ui.Click(f, "button_Save");
                Ui.Click(f, "button_Close");
            });
            // The new view sits next to East, the view already in the file.
            Assert.Equal(new[] { "East", "West" }, views.Items.Cast<object>().Select(o => o.ToString()));
            // The view is written with the value typed as East, 100, in center_y and the value
            // typed as North, 150, in center_x.
            Assert.Contains("name=\"West\" center_y=\"100\" center_x=\"150\" buffer=\"50\"", File.ReadAllText(Session.Maps + "FdoMapViews.xml"));

            // Saved to the file FDO_DEFAULT_MAPVIEW names, which the views are loaded from.
            string other = Session.NewDir() + "views.xml";
            File.WriteAllText(other, "<fdo_map_views/>");
            // Save writes to whatever file FDO_DEFAULT_MAPVIEW names at the time. The finally
            // points it back so later tests keep using the shared file.
            Session.Do(() => DgnHelper.AddConfigurationVariable("FDO_DEFAULT_MAPVIEW", other));
            try { Session.Do(MapViewHandler.SaveMapViews); }
            finally { Session.Do(() => DgnHelper.AddConfigurationVariable("FDO_DEFAULT_MAPVIEW", Session.Maps + "FdoMapViews.xml")); }
            // The views still held in memory, West among them, are written into the newly named
            // file.
            Assert.Contains("name=\"West\"", File.ReadAllText(other));
        }
    }
}
