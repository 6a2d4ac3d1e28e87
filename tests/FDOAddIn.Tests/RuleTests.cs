// The rules, branches and error paths under the key-ins and the panel.
using System;
using System.Linq;
using FDOAddIn.Common;
using Microsoft.Win32;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Connections.Capabilities;
using Xunit;
using static FDOAddIn.Tests.Data;

namespace FDOAddIn.Tests
{
    [Collection("host")]
    public class RuleTests
    {
        /// <summary>
        /// Reads the map under one spatial constraint, after running the given key-ins (a window or
        /// a fence), and joins the third field of each row, the element id.
        /// </summary>
        static string Ids(Map map, MSSpatialConstraint constraint, string mapView = null, params string[] keyins) =>
            string.Join(",", Read(map, constraint, mapView, keyins).Select(r => r.Split(':')[2]));

        [Fact]
        public void FilterJoinsBothQueriesAndTheChosenSpatialConstraint()
        {
            // A layer query and a global query that must both hold.
            var map = new Map(MsMap(Session.NewDir(), "filter.xml", World, Layer("Roads", "Line", "roads", "<query>name != 'Skip'</query>"),
                "<global_query>kind = 1</global_query>"), null);
            // Roads with kind 1 are 1, 2, 3 and 5. The layer query drops 5, named Skip, leaving
            // 1,2,3.
            Assert.Equal("1,2,3", Ids(map, MSSpatialConstraint.All));
            Assert.Equal("1", Ids(map, MSSpatialConstraint.View));
            // Windowing the view to 4000,4000 to 6000,6000 leaves only road 3 inside it.
            Assert.Equal("3", Ids(map, MSSpatialConstraint.View, null, "window area", "XY=4000,4000", "XY=6000,6000"));
            // A block fence from 1900,1900 to 2200,2200 catches road 2 alone.
            Assert.Equal("2", Ids(map, MSSpatialConstraint.Fence, null, "place fence block", "XY=1900,1900", "XY=2200,2200"));
            // The saved map view East covers road 3.
            Assert.Equal("3", Ids(map, MSSpatialConstraint.MapView, "East"));
        }

        [Fact]
        public void EachGeometryKindBecomesItsElement()
        {
            // The mixed table read as it comes, then the points table three ways: plain, as text
            // from a column, and as a cell with a rotation column.
            var map = new Map(MsMap(Session.NewDir(), "kinds.xml", World, Layer("Things", "Mixed", "things")
                + Layer("AsPoint", "Point", "points")
                + Layer("AsText", "Point", "points", "<entity_style><text_style><text_column>name</text_column><text_size>2</text_size></text_style></entity_style>")
                + Layer("AsSymbol", "Point", "points", "<entity_style><point_style><symbol>CELL1</symbol><rotation_column>angle</rotation_column></point_style></entity_style>")), null);
            // Plain points become Line elements, a text style turns them into Text and a symbol
            // into Cells of that name.
            Assert.Equal(new[]
            {
                "Things:Line:1", "Things:Line:2", "Things:Shape:3", "Things:Cell:4", "Things:Cell:5", "Things:Cell:6",
                "Things:ComplexString:7", "Things:ComplexShape:8", "Things:Cell:9", "Things:Cell:10", "Things:Cell:11",
                "AsPoint:Line:1", "AsPoint:Line:2", "AsText:Text:1", "AsText:Text:2", "AsSymbol:Cell:1", "AsSymbol:Cell:2",
            }, Read(map));
            string design = Session.Host.DesignText();
            // An arc is drawn through its three points, with bylevel colour, weight and line
            // style.
            Assert.Contains("Arc level=\"Things\" color=bylevel weight=bylevel linestyle=bylevel points=(600,600,0) (650,650,0) (700,600,0)", design);
            Assert.Contains("Text text=\"P1\" textstyle=\"Standard\" height=2 ", design);
            // The rotation column angle gives the cell its 90 degrees.
            Assert.Contains("Cell name=\"CELL1\" level=\"AsSymbol\" color=bylevel weight=bylevel linestyle=bylevel origin=(100,100,0) angle=90 ", design);

            // A fixed rotation is read with '.' in any culture; a Boolean column after a text one
            // gets no stale value and a TINYINT its own; in raw read a point without its text is reported and the layer goes on.
            string flags = Sqlite("CREATE TABLE geometry_columns(f_table_name TEXT, f_geometry_column TEXT, geometry_type INTEGER, coord_dimension INTEGER, srid INTEGER)",
                "INSERT INTO geometry_columns VALUES('flags','geom',1,2,0)", "CREATE TABLE flags(id INTEGER PRIMARY KEY, name TEXT, ok BOOLEAN, rank TINYINT, geom BLOB)",
                "INSERT INTO flags VALUES(1,'F1',1,3,@p0),(2,'F2',0,4,@p1)", Point(100, 100), Point(200, 200));
            // The rotation holds a number rather than a column name, so 45.5 is used as a fixed
            // angle for every point.
            map = new Map(MsMap(Session.NewDir(), "turned.xml", flags, Layer("Turned", "Point", "flags",
                "<entity_style><point_style><symbol>CELL1</symbol><rotation_column>45.5</rotation_column></point_style></entity_style>")), null);
            // Kept so the finally can restore the thread culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // The key-ins run on the UI thread under the caller's culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // Under de-DE, where the decimal separator is a comma, the angle must still come
                // out as 45.5.
                Assert.Equal(new[] { "Turned:Cell:1", "Turned:Cell:2" }, Read(map));
                Assert.Contains("origin=(100,100,0) angle=45.5 ", Session.Host.DesignText());
                // Row 1's instance line ends after rank=3. ok shows no value rather than the F1
                // left from name, and rank keeps its own value. Carriage returns are dropped so
                // the line end compares on any newline form.
                Assert.Contains("ec flags id=\"1-1\" id=1 name=\"F1\" rank=3\n", Session.Host.DesignText().Replace("\r", ""));
                Globals.RawRead = true;
                var messages = Session.MessagesOf(() => Assert.Empty(Read(new Map(MsMap(Session.NewDir(), "raw.xml", World, Layer("AsText", "Point", "points",
                    "<entity_style><text_style><text_column>name</text_column></text_style></entity_style>")), null))));
                // The read yields no elements and element 2 is named in the error, while the
                // layer's read carries on.
                Assert.Contains("[Error] Cannot create element with ID: 2", messages);
            }
            finally
            {
                // Restored in the finally so a failed assertion leaves neither raw read nor the
                // German culture for other tests.
                Globals.RawRead = false;
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            // A Single column is mapped to the Double attribute type.
            Assert.Equal(AttributeType.Double, ElementAttribute.GetTypeFromFDOType(OSGeo.FDO.Schema.DataType.DataType_Single));
        }

        [Fact]
        public void AttachedModelGoesOnItsOwnLevel()
        {
            Session.Do(() =>
            {
                Session.Host.NewDesign();
                // AttachModel returns true once the reference is attached.
                Assert.True(FDOAddIn.MS32.DgnHelper.AttachModel("other.dgn", "Roads", true));
            });
            string design = Session.Host.DesignText();
            // The attachment gets its own level, the model name with an underscore in front.
            Assert.Contains("level \"_Roads\"", design);
            Assert.Contains("attachment \"other.dgn\" model=\"Roads\" logical=\"Roads\" description=\"FDO model reference\" level=\"_Roads\"", design);
        }

        [Fact]
        public void LayerGeometryPreferenceKeepsOnlyItsKinds()
        {
            // Three layers over the same mixed table, each with a different preferred geometry
            // type.
            var map = new Map(MsMap(Session.NewDir(), "prefer.xml", World, Layer("P", "Mixed", "things", "", " prefered_type='Point'")
                + Layer("L", "Mixed", "things", "", " prefered_type='Line'") + Layer("A", "Mixed", "things", "", " prefered_type='Polygon'")), null);
            var rows = Read(map);
            Func<string, string> ids = level => string.Join(",", rows.Where(r => r.StartsWith(level + ":")).Select(r => r.Split(':')[2]));
            // From the mixed read above, 1 and 4 are the points, 2, 5, 7 and 9 the lines and 3, 6,
            // 8 and 10 the areas. Feature 11 fits none of the three preferences and is in no list.
            Assert.Equal("1,4", ids("P"));
            Assert.Equal("2,5,7,9", ids("L"));
            Assert.Equal("3,6,8,10", ids("A"));
        }

        [Fact]
        public void FirstReadStartsTheTrialThatLicenseShowReports()
        {
            // A null value stands for no licence stored, which SHOW reports as not licensed.
            Licence.Value = null;
            Assert.Contains("NOT LICENSED", string.Join("\n", Session.MessagesOf(() => Session.Keyin("FDO LICENSE SHOW"))));
            // The first read still succeeds and stores a licence value.
            Assert.NotEmpty(Read(new Map(WorldMap, null)));
            Assert.False(string.IsNullOrEmpty(Licence.Value));
            var shown = Session.MessagesOf(() => Session.Keyin("FDO LICENSE SHOW"));
            // Once that value is stored, SHOW reports the demo version instead.
            Assert.Equal(new[] { "[Info] MicroStation FDO Reader - DEMO VERSION (alert)" }, shown);
        }

        [Fact]
        public void ExpiredTrialRefusesRead()
        {
            try
            {
                // With this stored value the read draws nothing and only an info message explains
                // why.
                Licence.Value = Licence.Date(1);
                var messages = Session.MessagesOf(() => Assert.Empty(Read(new Map(WorldMap, null))));
                Assert.Contains(messages, m => m.StartsWith("[Info] Cannot validate license key."));
                Assert.Contains("DEMO EXPIRED", string.Join("\n", Session.MessagesOf(() => Session.Keyin("FDO LICENSE SHOW"))));
            }
            finally { Licence.Value = null; }
        }

        [Fact]
        public void MalformedOrPastKeyIsRefused()
        {
            // Kept to prove refused keys leave the stored value untouched, and to restore it.
            string before = Licence.Value;
            try
            {
                string messages = string.Join("\n", Session.MessagesOf(() =>
                {
                    // Each key goes through UPDATE in turn; the empty one leaves the key-in
                    // without an argument.
                    foreach (string key in new[] { "", "abc", Licence.Date(40), "zzzzzzzzzzzzzzzz" })
                        Session.Keyin("FDO LICENSE UPDATE " + key);
                }));
                // The first three lines answer the first three keys in order.
                Assert.Equal(new[] { "[Error] Missing parameter", "[Error] Illegal parameter", "[Error] Illegal license" },
                    messages.Split('\n').Take(3));
                Assert.StartsWith("[Error] UpdateValue: Illegal license", messages.Split('\n')[3]);
                // A refused key must not bring the notice about restarting.
                Assert.DoesNotContain("restarted", messages);
                Assert.Equal(before, Licence.Value);
            }
            finally { Licence.Value = before; }
        }

        [Fact]
        public void PasswordIsKeptEncryptedInTheRegistryAndReachesTheMapsConnection()
        {
            // The password is stored per data source name under the current user's registry key.
            Helper.SavePassword("tests.source", "s3cret!");
            string stored = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Welrelix Consulting\FDO\Data Sources", "tests.source", null);
            Assert.False(string.IsNullOrEmpty(stored));
            // The stored text is neither empty nor the plain password, yet GetPassword gives the
            // password back.
            Assert.DoesNotContain("s3cret", stored);
            Assert.Equal("s3cret!", Helper.GetPassword("tests.source"));
            // An unknown source gives an empty string, not null.
            Assert.Equal("", Helper.GetPassword("tests.unknown"));

            string topocad = Session.NewDir() + "secret.xml";
            System.IO.File.WriteAllText(topocad, "<fdo_maps><fdo_map name='S'><fdo_layers><fdo_layer name='R'><fdo_datasource name='roads' types='2'>"
                + "<fdo_connection name='tests.source' provider='OSGeo.SQLite.3.8'><File>" + World + "</File></fdo_connection></fdo_datasource></fdo_layer></fdo_layers></fdo_map></fdo_maps>");
            // Loading the map fills the connection's Password from the store, matched by the
            // connection name tests.source.
            Assert.Equal("s3cret!", new Map(topocad, null).GetConnectionInfo("tests.source").GetParameter("Password"));

            // A provider that asks for a password: the stored one is in the string built.
            var manager = ConnectionHandler.FDOManager;
            try
            {
                // The fake stands in for the provider registry, so the provider name need not be
                // installed.
                ConnectionHandler.FDOManager = new Secured();
                var secured = new ConnectionInfo("tests.source") { Provider = "Acme.Secured.1.0" };
                secured.AddParameter("Service", "db");
                // Service comes from the parameters. Password is added from the store because the
                // provider lists it among its properties.
                Assert.Equal("Service=db;Password=s3cret!;", secured.GetConnectString());
            }
            finally { ConnectionHandler.FDOManager = manager; }
        }

        /// <summary>A provider whose one connection property is a password.</summary>
        class Secured : OSGeo.FDO.IConnectionManager, IConnection, IConnectionInfo, IConnectionPropertyDictionary
        {
            /// <summary>
            /// Every provider name gets this same object, which serves as connection, connection
            /// info and property dictionary at once.
            /// </summary>
            public IConnection CreateConnection(string provider) => this;
            public ConnectionState ConnectionState => ConnectionState.ConnectionState_Closed;
            public string ConnectionString { get; set; }
            /// <summary>
            /// Opening throws, so only work that never opens the connection can use this provider.
            /// </summary>
            public ConnectionState Open() => throw new NotSupportedException();
            public void Close() { }
            public IConnectionInfo ConnectionInfo => this;
            public OSGeo.FDO.Commands.ICommand CreateCommand(OSGeo.FDO.Commands.CommandType type) => throw new NotSupportedException();
            public ICommandCapabilities CommandCapabilities => null;
            public IConnectionCapabilities ConnectionCapabilities => null;
            public IGeometryCapabilities GeometryCapabilities => null;
            public ISchemaCapabilities SchemaCapabilities => null;
            public IConnectionPropertyDictionary ConnectionProperties => this;
            /// <summary>
            /// The one property the provider asks for.
            /// </summary>
            public string[] PropertyNames => new[] { "Password" };
            public string GetLocalizedName(string name) => name;
        }

        [Fact]
        public void ConnectStringsParseAndConnectionNamesStayUnique()
        {
            var first = new ConnectionInfo("db") { Provider = "OSGeo.SQLite.3.8" };
            // Spaces around names and values are trimmed; empty segments and parameters with empty
            // values are dropped.
            first.SetConnectString(" File = a.sqlite ;;Empty=;");
            Assert.Equal("File=a.sqlite;", first.GetConnectString());
            // Only the first equals sign splits, so the value keeps a later one. A segment without
            // any equals sign is dropped.
            first.SetConnectString("File=/d/a=b.sqlite;NoValue;");
            Assert.Equal("File=/d/a=b.sqlite;", first.GetConnectString());
            // Names compare without regard to case, so FILE replaces File instead of adding a
            // second parameter.
            first.AddParameter("FILE", "b.sqlite");
            Assert.Equal("b.sqlite", first.GetParameter("file"));
            Assert.Single(first.ConnectionParams);

            var map = new Map("m");
            // AddConnection returns the name under which the connection is kept.
            Assert.Equal("db", map.AddConnection(first));
            var same = new ConnectionInfo("copy") { Provider = "OSGeo.SQLite.3.8" };
            same.SetConnectString("file=B.sqlite");
            // Same provider and a file differing only in case: the existing db is reused and copy
            // is never added.
            Assert.Equal("db", map.AddConnection(same));
            var other = new ConnectionInfo("db") { Provider = "OSGeo.SQLite.3.8" };
            other.SetConnectString("File=c.sqlite");
            // Same name but a different file: the new connection is renamed with a name beginning
            // SQLite.
            string name = map.AddConnection(other);
            Assert.StartsWith("SQLite.", name);
            // Only two connections are kept, in the order they were added.
            Assert.Equal(new[] { "db", name }, map.Connections.Keys);
            Assert.Equal("c.sqlite", map.GetConnectionInfo(name).GetParameter("File"));
        }

        [Fact]
        public void MissingProviderOrDataFileIsReportedNotFatal()
        {
            string dir = Session.NewDir();
            Map map = null;
            // An unknown provider is reported, but the map still loads its layers.
            var messages = Session.MessagesOf(() => map = new Map(MsMap(dir, "noprovider.xml", World, Layer("Roads", "Line", "roads"), "", "Acme.Nothing.1.0"), null));
            Assert.Contains("[Error] GetConnectionInfo: Cannot find a provider matching Acme.Nothing.1.0", messages);
            Assert.Equal("Roads", map.GetItem(0).LevelName);

            // A missing data file ends that read with no elements and an error naming the file.
            messages = Session.MessagesOf(() => Assert.Empty(Read(new Map(MsMap(dir, "nofile.xml", dir + "missing.sqlite", Layer("Roads", "Line", "roads")), null))));
            Assert.Contains(messages, m => m.StartsWith("[Error] OpenConnection: ") && m.Contains("missing.sqlite"));
            // The failures leave nothing behind: the world map reads normally afterwards.
            Assert.NotEmpty(Read(new Map(WorldMap, null)));
        }

        [Fact]
        public void BadFilterOrMissingGeometryColumnSkipsOnlyItsLayer()
        {
            // A table without geometry, a filter with a syntax error and a sound layer, in that
            // order.
            var map = new Map(MsMap(Session.NewDir(), "bad.xml", World, Layer("NoGeometry", "Point", "plain")
                + Layer("BadQuery", "Line", "roads", "<query>name = = 'x'</query>") + Layer("Pts", "Point", "points")), null);
            // Only the sound layer's rows come back; each failing layer is skipped alone.
            var messages = Session.MessagesOf(() => Assert.Equal(new[] { "Pts:Line:1", "Pts:Line:2" }, Read(map)));
            Assert.Contains("[Error] Read: Table <plain> has no geometry column. Table skipped.", messages);
            // The filter error quotes the bad query and names the layer's level.
            Assert.Contains(messages, m => m.StartsWith("[Error] Read element # 0: ") && m.Contains("name = = 'x'") && m.Contains("Level name=BadQuery"));
        }
    }
}
