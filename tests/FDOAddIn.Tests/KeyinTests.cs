// The key-ins of the add-in's own key-in table, and the map files and pick lists behind the panel's buttons.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FDOAddIn.Common;
using FDOAddIn.MS32;
using OSGeo.FDO.Connections;
using Xunit;
using static FDOAddIn.Tests.Data;

namespace FDOAddIn.Tests
{
    [Collection("host")]
    public class KeyinTests
    {
        /// <summary>
        /// Runs one key-in and joins every message it raised with newlines, so a test expecting a
        /// single message can compare it to a plain string.
        /// </summary>
        static string Messages(string keyin) => string.Join("\n", Session.MessagesOf(() => Session.Keyin(keyin)));

        [Fact]
        public void ReadKeyinReadsTheSelectedLayersThenTheLastChosen()
        {
            var map = new Map(WorldMap, null);
            // With the second and third layers unticked only Pts is read. Its two points come back
            // as Line elements, one row per element in the form level, element type and id.
            map.GetItem(1).IsSelected = false;
            map.GetItem(2).IsSelected = false;
            Assert.Equal(new[] { "Pts:Line:1", "Pts:Line:2" }, Read(map));

            Session.Do(() =>
            {
                Session.Host.NewDesign();
                // FDO READ reads the layers held in FDOHelper.MapLayers, not the ticked ones:
                // Parcels is unticked on this map, yet its two rows are what the key-in draws into
                // the new design.
                FDOHelper.MapLayers = new ArrayList { map.GetItem(2) };
                Session.Host.Keyin("FDO READ");
            });
            Assert.Equal(new[] { "Parcels:ShapeWithHoles:1", "Parcels:Shape:2" }, Rows());

            // schema~table: the table names the unnamed layer's level and its attribute class
            Assert.Equal(new[] { "points:Line:1", "points:Line:2" }, Read(new Map(MsMap(Session.NewDir(), "schema.xml", World, Layer("", "Point", "Default~points")), null)));
            // The attribute class is named after the table part that follows the tilde, and the
            // level after the part before it.
            Assert.Contains("    ec points id=", Session.Host.DesignText());
            // Builds the class definitions again, against a design that already holds the points
            // class.
            Session.Do(() => new ECAttributeHandler().CreateClassDefinitions());

            // Clearing the active map must turn the key-in into an error message rather than a
            // read.
            Globals.ActiveMap = null;
            Assert.Equal("[Error] This command requires an activ map", Messages("FDO READ"));
        }

        [Fact]
        public void CapabilitiesListWhatTheProviderSupportsForEachArgument()
        {
            Globals.ActiveMap = new Map(WorldMap, null);
            // The map's connection is not made yet: the connect dialog comes up, filled from the map.
            var geo = Session.MessagesOf(() => Ui.Answer<FrmConnect>(() => Session.Host.Keyin("FDO CAPABILITIES GEO"), f => Ui.Click(f, "button_OK")));
            Assert.Contains("[Info] GeometryType_CurvePolygon", geo);
            // The argument is matched whatever its case: a lowercase connect still lists the
            // connection capabilities.
            Assert.Contains("[Info] SpatialContextExtentType_Dynamic", Messages("FDO CAPABILITIES connect"));
            Assert.Contains("[Info] CommandType_SQLCommand", Messages("FDO CAPABILITIES COMMANDS"));
            Assert.Contains("[Info] ClassType_FeatureClass", Messages("FDO CAPABILITIES SCHEMA"));
            string spatial = Messages("FDO CAPABILITIES SPATIAL");
            // SPATIAL reports the spatial context extent as a polygon. It prints only its own
            // section, which is why the geometry types heading is absent.
            Assert.Contains("[Info] Extent: POLYGON ((100 100, 5100 100, 5100 5100, 100 5100, 100 100))", spatial);
            Assert.DoesNotContain("GEOMETRY TYPES", spatial);
            // With no argument the key-in reports an error instead of choosing a section.
            Assert.StartsWith("[Error] The command needs a parameter", Messages("FDO CAPABILITIES"));
            // Every capabilities key-in leaves the map's connection closed again after listing.
            Assert.Equal(ConnectionState.ConnectionState_Closed, Globals.ActiveMap.GetConnectionInfo("db").FDOConnection.ConnectionState);
            Globals.ActiveMap = null;
            Assert.Equal("[Error] This command requires an activ map", Messages("FDO CAPABILITIES GEO"));
        }

        [Fact]
        public void AboutShowsTheNameAndVersion()
        {
            // The key-in shows the about form without waiting on it, so the test finds it among
            // the open forms afterwards.
            Session.Keyin("FDO ABOUT");
            Session.Do(() =>
            {
                var about = Ui.Open<FrmAbout>();
                Assert.True(about.Visible);
                Assert.Equal("FDOAddIn", Ui.Field<Label>(about, "label_Name").Text);
                // The version label is built from the assembly that holds Keyins, so it follows
                // that assembly's version number.
                Assert.Equal("Version " + typeof(Keyins).Assembly.GetName().Version, Ui.Field<Label>(about, "label_Version").Text);
                Ui.Click(about, "button_Close");
                // After Close the form is no longer open.
                Assert.Null(Ui.Open<FrmAbout>());
            });
        }

        [Fact]
        public void WriteIsReportedAsNotImplemented()
        {
            Assert.Equal("[Error] Command not implemented for V8i, try the CONNECT version.", Messages("FDO WRITE"));
        }

        [Fact]
        public void ConnectOpensTheActiveMapsConnections()
        {
            var map = new Map(WorldMap, null);
            Globals.ActiveMap = map;
            Session.Keyin("FDO CONNECT");
            // FDO CONNECT opens the active map's connection, which the test reads back under the
            // name db.
            Assert.Equal(ConnectionState.ConnectionState_Open, map.GetConnectionInfo("db").FDOConnection.ConnectionState);
            // A second connection whose file is gone: not all connections open.
            var gone = new ConnectionInfo("gone") { Provider = "OSGeo.SQLite.3.8" };
            // The connect string names a file that is never created in the session folder.
            gone.SetConnectString("File=" + Session.Dir + "/gone.sqlite");
            map.AddConnection(gone);
            // OpenAllConnections returns false as soon as any connection fails, even though db
            // itself opens.
            Session.Do(() => Assert.False(map.OpenAllConnections()));
            // Closes db again so later tests in the collection start with a closed connection.
            map.CloseAllConnections();
            Globals.ActiveMap = null;
            Assert.Equal("[Error] This command requires an activ map", Messages("FDO CONNECT"));
        }

        [Fact]
        public void SavedInEachFormatAMapReopensTheSame()
        {
            var map = new Map(WorldMap, null);
            map.GetItem(1).Query = "kind = 1";
            map.GetItem(1).Weight = 2;
            map.GetItem(1).Color = DgnHelper.GetRawColorFromString("#FF0000");
            // With Parcels unticked, the element template written below keeps only Pts and Roads.
            map.GetItem(2).IsSelected = false; // unticked: a "selected layers only" save leaves it out
            map.GetItem(1).Priority = 5;
            map.GetItem(1).Attributes.Add(new ElementAttribute("kind", null, AttributeType.Int));
            map.GetItem(2).FillType = FillType.Opaque;
            Globals.ActiveMap = map;
            string dir = Session.NewDir();
            // One map written in three forms: the MicroStation map XML, the Topocad map XML and an
            // element template.
            new MS_MapXMLParser().SaveAsXML(map, dir + "ms.xml", true);
            new Topocad_MapXMLParser().SaveAsXML(map, dir + "topocad.xml", true);
            new MapXMLParser().SaveAsElementTemplate(map, dir + "template.xml", false);

            // Gives one text per layer, holding level, feature class, type, query, weight, colour
            // and the data file of its connection. Two maps match only if every one of these
            // fields survived the save and reopen.
            Func<Map, string> describe = m => m.MapName + ": " + string.Join("; ", Enumerable.Range(0, m.NumberOfMapLayers()).Select(m.GetItem)
                .Select(l => string.Join(",", l.LevelName, l.FeatureName, l.LayerType, l.Query, l.Weight, l.Color, m.GetConnectionInfo(l.ConnectionName).GetParameter("File"))));
            Assert.Equal(describe(map), describe(new Map(dir + "ms.xml", null)));
            Assert.Equal(describe(map), describe(new Map(dir + "topocad.xml", null)));
            // Priority, attribute type and fill type are checked on the MicroStation form only.
            var ms = new Map(dir + "ms.xml", null);
            Assert.Equal((5, AttributeType.Int, FillType.Opaque), (ms.GetItem(1).Priority, ms.GetItem(1).Attributes[0].Type, ms.GetItem(2).FillType));

            // Template leaves are the NodeData nodes whose allowChildren is false, one per saved
            // layer.
            var templates = XDocument.Load(dir + "template.xml").Descendants("NodeData").Where(n => (string)n.Attribute("allowChildren") == "false");
            Assert.Equal(new[] { "Pts", "Roads" }, templates.Select(n => (string)n.Element("Levels").Element("Level").Element("Value")));
            // ElementAt(1) is Roads, so its weight and colour are the ones set above: weight 2 and
            // the colour made from #FF0000.
            Assert.Equal("2", (string)templates.ElementAt(1).Element("Weights").Element("Weight").Element("Value"));
            Assert.Equal(@"0,2,0:[255,0,0]:\\\", (string)templates.ElementAt(1).Element("Colors").Element("Color").Element("Value"));
        }

        [Fact]
        public void PickListIsFilledFromItsQuery()
        {
            // Two pick lists over connection db. The first is a valid query on roads; the second
            // names a table the database lacks.
            var map = new Map(MsMap(Session.NewDir(), "picks.xml", World, Layer("Roads", "Line", "roads"),
                "<pick_lists><pick_list name='names' query='SELECT name FROM roads WHERE kind = 1 ORDER BY id' connection='db'/>"
                + "<pick_list name='broken' query='SELECT nothing FROM nowhere' connection='db'/></pick_lists>"), null);
            Globals.ActiveMap = map;
            Session.Do(map.GetPickList("names").InitByQuery);
            // The kind 1 roads are ids 1, 2, 3 and 5, yet the items run 1 to 4. Item ids count the
            // rows in query order rather than copying the table's id.
            Assert.Equal(new[] { "1 Near", "2 Mid", "3 Far", "4 Skip" }, map.GetPickList("names").Select(i => i.Id + " " + i.Value));

            // A failing query leaves the list empty and raises two errors: one from the SQL layer
            // naming the missing table, and one from the pick list quoting its query.
            var messages = Session.MessagesOf(() => Session.Do(map.GetPickList("broken").InitByQuery));
            Assert.Empty(map.GetPickList("broken"));
            Assert.Contains(messages, m => m.StartsWith("[Error] SQLQuery: ") && m.Contains("nowhere"));
            Assert.Contains("[Error] AttributePickList: Could not run query <SELECT nothing FROM nowhere>", messages);
            // Closes the connection that InitByQuery opened, so the next test starts closed.
            map.CloseAllConnections();
        }
    }
}
