// Stand-in for MicroStation (not MicroStation itself): the host program. It loads an add-in, runs
// key-ins through the add-in's key-in table (and its own fence and window key-ins) and writes the
// design file as plain text after each key-in.
//   mono ustation.exe <add-in dll> [design file] [-k "<key-in>" ...]   then key-ins on standard input
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Bentley.ECObjects.Instance;
using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation.InteropServices;

namespace Bentley.MicroStation.Hosting
{
    /// <summary>The session: one per process, since the add-in keeps Utilities.ComApp in static fields.</summary>
    public sealed class Host
    {
        static Host current;
        readonly Interop.MicroStationDGN.Application app;
        readonly List<KeyValuePair<string, MethodInfo>> handlers = new List<KeyValuePair<string, MethodInfo>>();
        readonly Queue<string> sent = new Queue<string>();
        readonly List<Point3d> points = new List<Point3d>();
        string command; // a host command waiting for its data points
        bool busy;

        /// <summary>Where the design file text is written after each key-in; null writes nothing.</summary>
        public string DesignPath { get; set; }
        public AddIn AddIn { get; private set; }

        Host(string designPath)
        {
            DesignPath = designPath;
            app = new Interop.MicroStationDGN.Application(designPath ?? "design.txt");
            app.Queue.Sink = Send;
            Utilities.ComApp = app;
        }

        /// <summary>Sets Utilities.ComApp on the first call; later calls return the same host with the new path.</summary>
        public static Host Start(string designPath = "design.txt")
        {
            if (current == null) current = new Host(designPath);
            else current.DesignPath = designPath;
            return current;
        }

        /// <summary>Every message-center line so far, as printed.</summary>
        public IList<string> Messages { get { lock (app.Messages.Log) return app.Messages.Log.ToList(); } }

        /// <summary>Starts an empty design file (a Default model and level, line styles 0..7).</summary>
        public void NewDesign()
        {
            app.File = new DesignFile(app, DesignPath ?? "design.txt");
            command = null;
        }

        /// <summary>Creates the assembly's AddIn through its (IntPtr) constructor, runs it and reads its key-in table.
        /// Loading the same add-in again raises its ReloadEvent instead.</summary>
        public AddIn Load(Assembly assembly, params string[] args)
        {
            Type type = assembly.GetTypes().FirstOrDefault(t => typeof(AddIn).IsAssignableFrom(t) && !t.IsAbstract)
                ?? throw new ArgumentException(assembly.GetName().Name + " holds no AddIn class");
            var attribute = type.GetCustomAttribute<AddInAttribute>() ?? throw new ArgumentException(type + " has no [AddIn] attribute");
            if (AddIn != null && AddIn.GetType() == type) { AddIn.Reload(); return AddIn; }
            Unload();
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(IntPtr) }, null)
                ?? throw new ArgumentException(type + " has no (IntPtr) constructor");
            AddIn addIn = (AddIn)Unwrap(() => ctor.Invoke(new object[] { new IntPtr(Handles.Get(assembly)) }));
            int status = addIn.Start(args);
            if (status != 0) throw new InvalidOperationException(type + ".Run returned " + status);
            AddIn = addIn;
            ReadKeyinTable(assembly, attribute.KeyinTree);
            return addIn;
        }

        void ReadKeyinTable(Assembly assembly, string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r == name || r.EndsWith("." + name))
                ?? throw new ArgumentException("Key-in table " + name + " is not a resource of " + assembly.GetName().Name);
            XDocument doc;
            using (var stream = assembly.GetManifestResourceStream(resource)) doc = XDocument.Load(stream);
            foreach (var h in doc.Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
            {
                string keyin = (string)h.Attribute("Keyin"), function = (string)h.Attribute("Function") ?? "";
                int dot = function.LastIndexOf('.');
                Type type = dot > 0 ? assembly.GetType(function.Substring(0, dot)) : null;
                MethodInfo method = type?.GetMethod(function.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null)
                    ?? throw new ArgumentException("Key-in " + keyin + ": no public static void " + function + "(string)");
                handlers.Add(new KeyValuePair<string, MethodInfo>(Regex.Replace(keyin.Trim(), @"\s+", " "), method));
            }
        }

        /// <summary>Tells the add-in it unloads and closes its forms.</summary>
        public void Unload()
        {
            AddIn?.Unload();
            AddIn = null;
            handlers.Clear();
        }

        /// <summary>Runs one key-in line, then the key-ins the add-in sent meanwhile, then writes the design file.
        /// An exception from the key-in reaches the caller.</summary>
        public void Keyin(string line)
        {
            busy = true;
            try
            {
                Dispatch(line);
                while (sent.Count > 0) Dispatch(sent.Dequeue());
            }
            finally
            {
                busy = false;
                sent.Clear();
                Save();
            }
        }

        void Send(string keyin)
        {
            if (busy) sent.Enqueue(keyin); else Keyin(keyin);
        }

        void Dispatch(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0) return;
            if (line.StartsWith("XY=", StringComparison.OrdinalIgnoreCase)) { DataPoints(line); return; }
            string rest = null;
            MethodInfo handler = null;
            foreach (var h in handlers.OrderByDescending(h => h.Key.Length))
                if ((rest = Match(line, h.Key)) != null) { handler = h.Value; break; }
            if (handler != null) { Unwrap(() => handler.Invoke(null, new object[] { rest })); return; }
            foreach (string own in new[] { "place fence block", "window area" })
            {
                if ((rest = Match(line, own)) == null) continue;
                command = own;
                points.Clear();
                if (rest.Length > 0) DataPoints(rest);
                else Message(own + ": enter two data points as XY=x,y");
                return;
            }
            // A dialog key-in only prints a warning in this stub, whereas MicroStation opens the
            // named dialog box.
            if ((rest = Match(line, "dialog")) != null) Message("The MicroStation stand-in has no dialog " + rest, MsdMessageCenterPriority.Warning);
            else Message("Unknown key-in: " + line, MsdMessageCenterPriority.Warning);
        }

        /// <summary>The rest of the line (trimmed) when it starts with the key-in's words, ignoring case; else null.</summary>
        static string Match(string line, string keyin)
        {
            var m = Regex.Match(line, "^" + string.Join(@"\s+", keyin.Split(' ').Select(Regex.Escape)) + @"(?=\s|$)", RegexOptions.IgnoreCase);
            return m.Success ? line.Substring(m.Length).Trim() : null;
        }

        void DataPoints(string text)
        {
            string number = @"\s*([-+]?[0-9.]+(?:[eE][-+]?[0-9]+)?)\s*";
            var found = Regex.Matches(text, "XY=" + number + "," + number + "(?:," + number + ")?", RegexOptions.IgnoreCase);
            if (found.Count == 0 || Regex.Replace(text, "XY=" + number + "," + number + "(?:," + number + ")?", "", RegexOptions.IgnoreCase).Trim().Length > 0)
                throw new FormatException("Data points are typed as XY=x,y: " + text);
            foreach (System.Text.RegularExpressions.Match m in found)
            {
                if (command == null) { Message("No command is waiting for a data point", MsdMessageCenterPriority.Warning); return; }
                Func<int, double> at = i => m.Groups[i].Success ? double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture) : 0;
                points.Add(new Point3d { X = at(1), Y = at(2), Z = at(3) });
                if (points.Count < 2) continue;
                double x0 = Math.Min(points[0].X, points[1].X), y0 = Math.Min(points[0].Y, points[1].Y);
                double x1 = Math.Max(points[0].X, points[1].X), y1 = Math.Max(points[0].Y, points[1].Y);
                if (command == "window area")
                {
                    app.File.View1.Origin = new Point3d { X = x0, Y = y0 };
                    app.File.View1.Extents = new Point3d { X = x1 - x0, Y = y1 - y0 };
                }
                else
                    app.File.FenceShape.Points = new[] { P(x0, y0), P(x0, y1), P(x1, y1), P(x1, y0), P(x0, y0) };
                Message(command + ": " + points[0] + " " + points[1]);
                command = null;
                points.Clear();
            }
        }

        static Point3d P(double x, double y) => new Point3d { X = x, Y = y };

        void Message(string text, MsdMessageCenterPriority priority = MsdMessageCenterPriority.Info) => app.Messages.AddMessage(text, null, priority, false);

        static object Unwrap(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>Writes DesignText() to DesignPath (when set).</summary>
        public void Save()
        {
            // The design is written as readable text in this stub, unlike MicroStation, which
            // stores design files in its binary DGN format.
            if (DesignPath != null) System.IO.File.WriteAllText(DesignPath, DesignText());
        }

        /// <summary>The design file as plain text: settings, levels, styles, fence, view 1, then each model with its elements.</summary>
        public string DesignText()
        {
            var f = app.File;
            var sb = new StringBuilder();
            sb.AppendLine("design " + f.Name);
            sb.AppendLine("settings level=" + LevelName(f.Settings.Level) + " transparency=" + Fmt.N(f.Settings.Transparency));
            foreach (Level l in f.LevelList.List)
                sb.AppendLine("level " + Q(l.Name) + " color=" + Color(l.ElementColor) + " weight=" + Weight(l.ElementLineWeight)
                    + " linestyle=" + Style(l.ElementLineStyle) + (l.Description != null ? " description=" + Q(l.Description) : ""));
            sb.AppendLine("linestyles " + string.Join(" ", f.LineStyleList.List.Select(s => s.Name)));
            foreach (TextStyle t in f.TextStyleList) sb.AppendLine("textstyle " + TextStyleText(t));
            sb.AppendLine("fence " + (f.FenceShape.Points == null ? "none" : string.Join(" ", f.FenceShape.Points)));
            sb.AppendLine("view 1 origin=" + f.View1.Origin + " extents=" + f.View1.Extents);
            foreach (ModelReference m in f.ModelList.List)
            {
                sb.AppendLine("model " + Q(m.ModelName) + " type=" + m.ModelType + (m.Is3DModel ? " 3D" : " 2D") + (string.IsNullOrEmpty(m.Description) ? "" : " description=" + Q(m.Description)));
                foreach (Attachment a in m.AttachmentList.List)
                    sb.AppendLine("  attachment " + Q(a.FileName) + " model=" + Q(a.ModelName) + " logical=" + Q(a.LogicalName)
                        + " description=" + Q(a.Description) + " level=" + LevelName(a.Level) + (a.Displayed ? " displayed" : ""));
                foreach (var s in m.Schemas) sb.AppendLine("  schema " + s.FullName + " " + string.Join(" ", s.Classes.Select(c => ((ECObjects.Schema.ECClass)c).Describe())));
                foreach (Element e in m.Elements) WriteElement(sb, e, "  ");
            }
            return sb.ToString();
        }

        static void WriteElement(StringBuilder sb, Element e, string indent)
        {
            sb.Append(indent + (e.ID != 0 ? "#" + e.ID + " " : "") + e.Kind);
            if (e.Name != null) sb.Append(" name=" + Q(e.Name));
            if (e is TextElement t) sb.Append(" text=" + Q(t.Text) + " textstyle=" + TextStyleText(t.Style));
            sb.Append(" level=" + LevelName(e.Level) + " color=" + Color(e.Color) + " weight=" + Weight(e.LineWeight) + " linestyle=" + Style(e.LineStyle));
            if (e.Filled) sb.Append(" fill=" + (e.Fill == MsdFillMode.msdFillModeFilled ? "filled" : "outlined") + " fillcolor=" + Color(e.FillColor));
            if (e.Kind == "Cell" || e is TextElement) sb.Append(" origin=" + e.Origin + " angle=" + Fmt.N(e.Rotation.Angle * 180 / Math.PI));
            if (!e.Scale.Equals(default(Point3d))) sb.Append(" scale=" + e.Scale);
            if (e.Points.Count > 0) sb.Append(" points=" + string.Join(" ", e.Points));
            sb.AppendLine();
            foreach (ECInstance i in e.Instances)
                sb.AppendLine(indent + "  ec " + i.Class.Name + " id=" + Q(i.Id) + (i.Written == null ? " (not written)" :
                    string.Concat(i.Written.Select(v => " " + v.Key + "=" + (v.Value is string s ? Q(s) : Convert.ToString(v.Value, CultureInfo.InvariantCulture))))));
            foreach (Element member in e.Members) WriteElement(sb, member, indent + "  ");
        }

        static string TextStyleText(TextStyle t) => Q(t.Name) + " height=" + Fmt.N(t.Height) + " width=" + Fmt.N(t.Width)
            + " justification=" + t.Justification
            + (t.Font != null ? " font=" + Q(t.Font.Name) : "");
        static string LevelName(Level l) => l == null ? "none" : Q(l.Name);
        static string Weight(int w) => w == Interop.MicroStationDGN.Application.ByLevel ? "bylevel" : w.ToString(CultureInfo.InvariantCulture);
        static string Style(LineStyle s) => s == null ? "none" : s.Number < 0 ? "bylevel" : s.Name;

        /// <summary>bylevel, a colour-table index, or #RRGGBB for an RGB colour.</summary>
        static string Color(int c) =>
            c == Interop.MicroStationDGN.Application.ByLevel ? "bylevel" :
            (c & ~0xFFFFFF) == Interop.MicroStationDGN.Application.TrueColor ? string.Format("#{0:X2}{1:X2}{2:X2}", c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF) :
            c.ToString(CultureInfo.InvariantCulture);

        static string Q(string s) => s == null ? "none" : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string dll = null, design = "design.txt";
            var keyins = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-k" && i + 1 < args.Length) keyins.Add(args[++i]);
                else if (dll == null) dll = args[i];
                else design = args[i];
            }
            if (dll == null)
            {
                Console.Error.WriteLine("usage: mono ustation.exe <add-in dll> [design file] [-k \"<key-in>\" ...]  (more key-ins on standard input)");
                return 2;
            }
            var host = Host.Start(design);
            try { host.Load(Assembly.LoadFrom(dll)); }
            catch (Exception e) { Console.WriteLine("Cannot load add-in " + dll + ": " + e); return 1; }
            host.Save();

            Control ui = null;
            try { ui = new Control(); ui.CreateControl(); }
            catch (Exception e) { Console.WriteLine("No display (" + e.Message + "): key-ins run without a message loop"); ui = null; }
            var context = new ApplicationContext();
            Action<string> run = line =>
            {
                Console.WriteLine("> " + line);
                try { host.Keyin(line); }
                catch (Exception e) { Console.WriteLine("Key-in failed: " + line + ": " + e.GetType().Name + ": " + e.Message); }
            };
            Action input = () =>
            {
                foreach (string k in keyins) Do(ui, () => run(k));
                for (string line; (line = Console.In.ReadLine()) != null;) Do(ui, () => run(line));
                Do(ui, () =>
                {
                    host.Unload();
                    if (ui == null) return;
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray()) f.Close();
                    context.ExitThread();
                });
            };
            if (ui == null) { input(); return 0; }
            new Thread(() => input()) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run(context);
            return 0;
        }

        /// <summary>Runs the action on the UI thread (and waits for it), or here when there is none.</summary>
        static void Do(Control ui, Action action)
        {
            if (ui == null) action(); else ui.Invoke(action);
        }
    }
}
