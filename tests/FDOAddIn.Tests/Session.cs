// Test helpers: one host session for all tests (the stand-in's host, the add-in loaded as the host
// loads it, a UI thread with a message loop), a registry kept in a temporary folder, and writers of
// small SQLite files (geometry as FGF) and map XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Bentley.MicroStation.Hosting;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FDOAddIn.Tests
{
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Session> { }

    /// <summary>The process-wide session: created once, before the first test.</summary>
    public sealed class Session : IDisposable
    {
        public static string Dir, Maps;
        public static Host Host;
        static Control ui;

        public Session()
        {
            Dir = Path.Combine(Path.GetTempPath(), "fdo-tests-" + Guid.NewGuid().ToString("N"));
            Maps = Path.Combine(Dir, "maps") + "/";
            Directory.CreateDirectory(Maps);
            IsolateRegistry(Path.Combine(Dir, "registry"));
            File.WriteAllText(Maps + "FdoMapViews.xml",
                "<fdo_map_views><fdo_map_view name='East' center_x='5000' center_y='5000' buffer='200'/></fdo_map_views>");
            // Configuration variables are the environment, read when the add-in runs.
            Environment.SetEnvironmentVariable("FDO_MAP_DIR", Maps);
            Environment.SetEnvironmentVariable("FDO_DEFAULT_MAPVIEW", Maps + "FdoMapViews.xml");

            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            Do(() =>
            {
                Host = Host.Start(null);
                Host.Load(typeof(Common.Keyins).Assembly);
            });
        }

        /// <summary>Mono keeps the registry in files: HKLM under MONO_REGISTRY_PATH, HKCU under a path
        /// it takes from the home folder at start-up; both are pointed at the test folder before the
        /// first registry access, so the machine's own keys are never read or written.</summary>
        static void IsolateRegistry(string root)
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "machine"));
            var store = typeof(object).Assembly.GetType("Microsoft.Win32.KeyHandler")?.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException("Cannot keep the registry away from the user's own: not Mono's file registry");
            store.SetValue(null, Path.Combine(root, "user"));
        }

        /// <summary>Runs the action on the UI thread and waits; its exception reaches the caller.</summary>
        public static void Do(Action action)
        {
            ExceptionDispatchInfo error = null;
            ui.Invoke((MethodInvoker)(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            }));
            error?.Throw();
        }

        /// <summary>A key-in on the UI thread, as the host runs it.</summary>
        public static void Keyin(string line) => Do(() => Host.Keyin(line));

        /// <summary>Message-center lines added while the action ran.</summary>
        public static List<string> MessagesOf(Action action)
        {
            int before = Host.Messages.Count;
            action();
            return Host.Messages.Skip(before).ToList();
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Dir, Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            try { Do(() => { Host.Unload(); foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); }); } catch { }
            try { Directory.Delete(Dir, true); } catch { }
        }
    }

    /// <summary>Forms on the UI thread.</summary>
    public static class Ui
    {
        /// <summary>A private field of a form (its designer controls and tool-strip items).</summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        public static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault();

        /// <summary>Runs the action (which opens a modal T) and answers the dialog once it shows.</summary>
        public static void Answer<T>(Action open, Action<T> answer) where T : Form
        {
            Exception failure = null;
            bool answered = false;
            Session.Do(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (form == null) return;
                    timer.Stop();
                    answered = true;
                    try { answer(form); }
                    catch (Exception ex) { failure = ex; form.Close(); }
                };
                timer.Start();
                try { open(); } finally { timer.Dispose(); }
            });
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.True(answered, typeof(T).Name + " was not shown");
        }

        public static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true).Single()).PerformClick();

        public static void Set(Form form, string control, string text) => form.Controls.Find(control, true).Single().Text = text;
    }

    /// <summary>The licence value as the add-in keeps it (HKLM, in the test registry).</summary>
    public static class Licence
    {
        const string Key = @"SOFTWARE\Welrelix Consulting\FDO\Basic";

        public static string Value
        {
            get { return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Key, "KeepAlways", null) as string; }
            set
            {
                if (value != null) Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Key, "KeepAlways", value);
                else Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Key, true)?.DeleteValue("KeepAlways", false);
            }
        }

        /// <summary>The stored value of a trial that ended daysAgo days before today: only a date
        /// before today, so no value it gives passes the trial check.</summary>
        public static string Date(int daysAgo) => daysAgo >= 1 ? DateTime.Today.AddDays(-daysAgo).ToString("ffffMM78yyffddmm")
            : throw new ArgumentOutOfRangeException(nameof(daysAgo), "a trial that ended at least one day ago");
    }

    /// <summary>FGF geometry (little-endian ints and doubles, as FDO writes it) and SQLite files.</summary>
    public static class Data
    {
        /// <summary>The bytes of the parts: ints as int32, doubles as float64.</summary>
        public static byte[] Fgf(params object[] parts)
        {
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            foreach (object p in parts)
            {
                if (p is int i) w.Write(i);
                else if (p is double d) w.Write(d);
                else w.Write((byte[])p);
            }
            return m.ToArray();
        }

        public static byte[] Point(double x, double y) => Fgf(1, 0, x, y);
        public static byte[] Line(params double[] xy) => Fgf(new object[] { 2, 0, xy.Length / 2 }.Concat(xy.Cast<object>()).ToArray());
        public static byte[] Polygon(params double[][] rings) =>
            Fgf(new object[] { 3, 0, rings.Length }.Concat(rings.SelectMany(r => new object[] { r.Length / 2 }.Concat(r.Cast<object>()))).ToArray());
        public static byte[] Multi(int type, params byte[][] members) => Fgf(new object[] { type, members.Length }.Concat(members).ToArray());
        public static double[] Box(double x0, double y0, double x1, double y1) => new[] { x0, y0, x1, y0, x1, y1, x0, y1, x0, y0 };

        /// <summary>A SQLite file made by the statements; each statement is a string, and the values
        /// that follow it up to the next string are its parameters @p0, @p1 ...</summary>
        public static string Sqlite(params object[] script)
        {
            string path = Session.NewDir() + "data.sqlite";
            using (var c = new SqliteConnection("Data Source=" + path))
            {
                c.Open();
                for (int i = 0; i < script.Length;)
                {
                    var cmd = new SqliteCommand((string)script[i++], c);
                    for (int n = 0; i < script.Length && !(script[i] is string); n++) cmd.Parameters.AddWithValue("@p" + n, script[i++]);
                    cmd.ExecuteNonQuery();
                }
            }
            return path;
        }

        static string world;

        /// <summary>The test data: points, roads (near, mid, far, and two the queries drop), parcels
        /// (one with a hole), things (every geometry kind) and plain (no geometry).</summary>
        public static string World => world ?? (world = Sqlite(
            "CREATE TABLE geometry_columns(f_table_name TEXT, f_geometry_column TEXT, geometry_type INTEGER, coord_dimension INTEGER, srid INTEGER)",
            "INSERT INTO geometry_columns VALUES('points','geom',1,2,0),('roads','geom',2,2,0),('parcels','geom',4,2,0),('things','geom',7,2,0)",
            "CREATE TABLE points(id INTEGER PRIMARY KEY, name TEXT, angle REAL, geom BLOB)",
            "INSERT INTO points VALUES(1,'P1',90,@p0),(2,'P2',0,@p1)", Point(100, 100), Point(5000, 5000),
            "CREATE TABLE roads(id INTEGER PRIMARY KEY, name TEXT, kind INTEGER, geom BLOB)",
            "INSERT INTO roads VALUES(1,'Near',1,@p0),(2,'Mid',1,@p1),(3,'Far',1,@p2),(4,'Other',2,@p3),(5,'Skip',1,@p4)",
            Line(100, 100, 300, 300), Line(2000, 2000, 2100, 2100), Line(5000, 5000, 5100, 5100), Line(150, 150, 250, 250), Line(400, 400, 450, 450),
            "CREATE TABLE parcels(id INTEGER PRIMARY KEY, owner TEXT, geom BLOB)",
            "INSERT INTO parcels VALUES(1,'Ann',@p0),(2,'Bob',@p1)", Polygon(Box(100, 100, 200, 200), Box(120, 120, 140, 140)), Polygon(Box(4900, 4900, 5050, 5050)),
            "CREATE TABLE things(id INTEGER PRIMARY KEY, kind TEXT, geom BLOB)",
            "INSERT INTO things VALUES(1,'point',@p0),(2,'line',@p1),(3,'polygon',@p2),(4,'multipoint',@p3),(5,'multiline',@p4),(6,'multipolygon',@p5),"
                + "(7,'curve',@p6),(8,'curvepolygon',@p7),(9,'multicurve',@p8),(10,'multicurvepolygon',@p9),(11,'multigeometry',@p10)",
            Point(600, 600), Line(600, 600, 700, 700), Polygon(Box(600, 600, 700, 700)), Multi(4, Point(600, 600), Point(610, 610)),
            Multi(5, Line(600, 600, 650, 650), Line(700, 700, 750, 750)), Multi(6, Polygon(Box(600, 600, 650, 650)), Polygon(Box(700, 700, 750, 750))),
            Curve, CurvePolygon, Multi(12, Curve), Multi(13, CurvePolygon), Multi(7, Point(600, 600), Line(600, 600, 700, 700)),
            "CREATE TABLE plain(id INTEGER PRIMARY KEY, label TEXT)", "INSERT INTO plain VALUES(1,'x')"));

        /// <summary>An arc (600,600)-(650,650)-(700,600) then a line to (750,600); a ring of an arc and a line.</summary>
        static readonly byte[] Curve = Fgf(10, 0, 600.0, 600.0, 2, 130, 650.0, 650.0, 700.0, 600.0, 131, 1, 750.0, 600.0);
        static readonly byte[] CurvePolygon = Fgf(11, 0, 1, 600.0, 700.0, 2, 130, 650.0, 750.0, 700.0, 700.0, 131, 1, 600.0, 700.0);

        /// <summary>The world map in FDO_MAP_DIR: Pts, Roads and Parcels on World.</summary>
        public static string WorldMap => File.Exists(Session.Maps + "world.xml") ? Session.Maps + "world.xml"
            : MsMap(Session.Maps, "world.xml", World, Layer("Pts", "Point", "points") + Layer("Roads", "Line", "roads") + Layer("Parcels", "Polygon", "parcels"));

        /// <summary>"level:kind:id" for each element of the design file, id the feature's own id attribute.</summary>
        public static List<string> Rows()
        {
            var rows = new List<string>();
            string[] lines = Session.Host.DesignText().Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var m = Regex.Match(lines[i], "^  #\\d+ (\\w+) .*?level=\"([^\"]*)\"");
                if (!m.Success) continue;
                var ec = Regex.Match(i + 1 < lines.Length ? lines[i + 1] : "", "^    ec \\w+ id=\"[^\"]*\" id=(\\d+)");
                rows.Add(m.Groups[2].Value + ":" + m.Groups[1].Value + ":" + (ec.Success ? ec.Groups[1].Value : "-"));
            }
            return rows;
        }

        /// <summary>FDO READ of the map's selected layers into a new design file, after the given
        /// host key-ins; the rows read.</summary>
        public static List<string> Read(Common.Map map, Common.MSSpatialConstraint constraint = Common.MSSpatialConstraint.All, string mapView = null, params string[] keyins)
        {
            Session.Do(() =>
            {
                Session.Host.NewDesign();
                foreach (string k in keyins) Session.Host.Keyin(k);
                Common.Globals.ActiveMap = map;
                Common.FDOHelper.MapLayers = null;
                Common.FDOHelper.CurrentSpatialConstraint = constraint;
                Common.FDOHelper.CurrentMapView = mapView;
                Session.Host.Keyin("FDO READ");
            });
            return Rows();
        }

        /// <summary>A MicroStation map XML (creator MicroStation) with one SQLite connection "db";
        /// head goes first in the fdo_map (global_query, pick_lists).</summary>
        public static string MsMap(string dir, string file, string dataFile, string layers, string head = "", string provider = "OSGeo.SQLite.3.8")
        {
            File.WriteAllText(dir + file, "<fdo_maps><header><creator name='MicroStation'/></header><fdo_map name='" + Path.GetFileNameWithoutExtension(file) + "'>"
                + head + "<connections><connection provider='" + provider + "' name='db'><File>" + dataFile + "</File></connection></connections>"
                + "<map_layers>" + layers + "</map_layers></fdo_map></fdo_maps>");
            return dir + file;
        }

        /// <summary>A map_layer element of the connection "db".</summary>
        public static string Layer(string name, string type, string featureClass, string inner = "", string attributes = "") =>
            "<map_layer name='" + name + "' type='" + type + "'" + attributes + "><connection>db</connection><feature_class>" + featureClass + "</feature_class>" + inner + "</map_layer>";
    }
}
