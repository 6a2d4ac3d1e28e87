// Stand-in for MicroStation (not MicroStation itself): the COM object model that the add-in
// reaches through Utilities.ComApp, kept in memory. Only the members the add-in calls are public.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdFillMode { msdFillModeNotFilled, msdFillModeFilled, msdFillModeOutlined }
    public enum MsdAxisIndex { msdAxisIndexZ = 2 }
    public enum MsdFontType { msdFontTypeWindowsTrueType = 1 }
    public enum MsdModelType { Normal, Default }
    public enum MsdMessageCenterPriority { Info, Warning, Error, Debug }
    public enum MsdTextJustification
    {
        LeftTop, LeftCenter, LeftBottom, CenterTop, CenterCenter, CenterBottom, RightTop, RightCenter, RightBottom
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public override string ToString() => "(" + Fmt.N(X) + "," + Fmt.N(Y) + "," + Fmt.N(Z) + ")";
    }

    /// <summary>A rotation by an angle (radians) about an axis.</summary>
    public struct Matrix3d
    {
        internal MsdAxisIndex Axis;
        internal double Angle;
    }

    /// <summary>The COM application: the factory of elements and the way to the active design file.</summary>
    public class Application
    {
        internal const int ByLevel = -1;
        internal const int TrueColor = 0x01000000; // marks an internal colour that holds an RGB value
        internal readonly Workspace Workspace = new Workspace();
        internal readonly MessageCenter Messages = new MessageCenter();
        internal readonly CadInputQueue Queue = new CadInputQueue();
        internal readonly LineStyle ByLevelStyle = new LineStyle("ByLevel", -1);
        internal DesignFile File;

        internal Application(string designPath) { File = new DesignFile(this, designPath); }

        public DesignFile ActiveDesignFile => File;
        public ModelReference ActiveModelReference => File.Active;
        public Workspace ActiveWorkspace => Workspace;
        public Settings ActiveSettings => File.Settings;
        public MessageCenter MessageCenter => Messages;
        public CadInputQueue CadInputQueue => Queue;
        public CommandState CommandState => new CommandState(File);

        public int ByLevelColor() => ByLevel;
        public int ByLevelLineWeight() => ByLevel;
        public LineStyle ByLevelLineStyle() => ByLevelStyle;

        public Point3d Point3dFromXYZ(double x, double y, double z) => new Point3d { X = x, Y = y, Z = z };
        public Matrix3d Matrix3dFromAxisAndRotationAngle(MsdAxisIndex axis, double radians) => new Matrix3d { Axis = axis, Angle = radians };
        public Matrix3d Matrix3dIdentity() => new Matrix3d { Axis = MsdAxisIndex.msdAxisIndexZ };

        public ChainableElement CreateShapeElement1(Element template, Point3d[] vertices, MsdFillMode fillMode)
        {
            if (vertices == null || vertices.Length < 3) throw new ArgumentException("A shape needs at least 3 vertices");
            var e = new ChainableElement("Shape", template, File) { Fill = fillMode };
            e.Points.AddRange(vertices);
            if (!e.Points.First().Equals(e.Points.Last())) e.Points.Add(vertices[0]); // shapes are closed
            return e;
        }

        public ChainableElement CreateLineElement1(Element template, Point3d[] vertices)
        {
            if (vertices == null || vertices.Length < 2) throw new ArgumentException("A line needs at least 2 vertices");
            var e = new ChainableElement(vertices.Length == 2 ? "Line" : "LineString", template, File);
            e.Points.AddRange(vertices);
            return e;
        }

        public ChainableElement CreateArcElement3(Element template, ref Point3d startPoint, ref Point3d pointOnCurve, ref Point3d endPoint)
        {
            var e = new ChainableElement("Arc", template, File);
            e.Points.AddRange(new[] { startPoint, pointOnCurve, endPoint });
            return e;
        }

        public Element CreateCellElement1(string name, ref Element[] elements, ref Point3d origin, bool isPointCell)
        {
            if (elements == null || elements.Length == 0 || elements.Contains(null)) throw new ArgumentException("A cell needs its member elements");
            var e = new Element("Cell", null, File) { Name = name, Origin = origin };
            e.Members.AddRange(elements);
            return e;
        }

        public Element CreateCellElement2(string cellName, ref Point3d origin, ref Point3d scale, bool trueScale, ref Matrix3d rotation)
        {
            if (string.IsNullOrEmpty(cellName)) throw new ArgumentException("No cell name");
            return new Element("Cell", null, File) { Name = cellName, Origin = origin, Scale = scale, Rotation = rotation };
        }

        public TextElement CreateTextElement1(Element template, string text, ref Point3d origin, ref Matrix3d rotation)
        {
            var e = new TextElement(template, File) { Text = text ?? "", Origin = origin, Rotation = rotation };
            e.Style = File.TextStyleList[0].Copy();
            return e;
        }

        public ChainableElement CreateComplexStringElement1(ref ChainableElement[] elements) => Complex("ComplexString", elements, MsdFillMode.msdFillModeNotFilled);

        public ChainableElement CreateComplexShapeElement1(ref ChainableElement[] elements, MsdFillMode fillMode) => Complex("ComplexShape", elements, fillMode);

        ChainableElement Complex(string kind, ChainableElement[] elements, MsdFillMode fill)
        {
            if (elements == null || elements.Length == 0 || elements.Any(m => m == null || (m.Kind != "Line" && m.Kind != "LineString" && m.Kind != "Arc")))
                throw new ArgumentException("A complex element is made of lines and arcs");
            var e = new ChainableElement(kind, elements[0], File) { Fill = fill };
            e.Members.AddRange(elements);
            return e;
        }

        [DllImport("stdmdlbltin.dll")] static extern int stdmdlbltin_solid(int edP);
        [DllImport("stdmdlbltin.dll")] static extern int stdmdlbltin_holes(int edP);
        [DllImport("stdmdlbltin.dll")] static extern int stdmdlbltin_next(int edP);

        /// <summary>The element of a descriptor handle: a shape with holes the native library made, or an element's own.</summary>
        public Element MdlCreateElementFromElementDescrP(int elementDescrP)
        {
            int solid = stdmdlbltin_solid(elementDescrP);
            if (solid == 0) return Handles.Find(elementDescrP) as Element ?? throw new ArgumentException("Not an element descriptor: " + elementDescrP);
            var parts = new List<Element> { Handles.Find(solid) as Element };
            for (int h = stdmdlbltin_holes(elementDescrP); h != 0; h = stdmdlbltin_next(h)) parts.Add(Handles.Find(h) as Element);
            if (parts.Any(p => p == null || !p.IsShapeElement() && !p.IsComplexShapeElement()))
                throw new ArgumentException("A shape with holes is made of shapes");
            var e = new Element("ShapeWithHoles", parts[0], File) { Fill = parts[0].Fill };
            e.Members.AddRange(parts);
            return e;
        }
    }

    public class DesignFile
    {
        internal readonly Application App;
        internal readonly string Path;
        internal readonly ModelReferences ModelList = new ModelReferences();
        internal readonly Levels LevelList = new Levels();
        internal readonly LineStyles LineStyleList = new LineStyles();
        internal readonly List<TextStyle> TextStyleList = new List<TextStyle> { new TextStyle("Standard") };
        internal readonly Fonts FontList = new Fonts();
        internal readonly Fence FenceShape;
        internal readonly Settings Settings = new Settings();
        internal readonly View View1 = new View { Origin = new Point3d(), Extents = new Point3d { X = 1000, Y = 1000 } };
        internal ModelReference Active;
        internal long LastId;

        internal DesignFile(Application app, string path)
        {
            App = app;
            Path = path;
            FenceShape = new Fence(this);
            Active = ModelList.Add(new ModelReference(this, "Default", MsdModelType.Default, true, ""));
            for (int i = 0; i < 8; i++) LineStyleList.List.Add(new LineStyle(i.ToString(), i));
            Settings.Level = AddNewLevel("Default");
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public ModelReferences Models => ModelList;
        public Levels Levels => LevelList;
        public LineStyles LineStyles => LineStyleList;
        public IEnumerable TextStyles => TextStyleList;
        public Fonts Fonts => FontList;
        public Fence Fence => FenceShape;

        public Level AddNewLevel(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("No level name");
            if (LevelList.Find(name, null) != null) throw new ArgumentException("Level " + name + " exists");
            var level = new Level(name) { ElementLineStyle = LineStyleList.List[0] };
            LevelList.List.Add(level);
            return level;
        }

        /// <summary>Levels are kept as they change; rewriting them has nothing more to store.</summary>
        public void RewriteLevels() { }
    }

    public class ModelReferences : IEnumerable
    {
        internal readonly List<ModelReference> List = new List<ModelReference>();

        internal ModelReference Add(ModelReference m) { List.Add(m); return m; }

        public ModelReference Add(ModelReference seed, string name, string description, MsdModelType type, bool is3D)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("No model name");
            if (List.Any(m => m.ModelName == name)) throw new ArgumentException("Model " + name + " exists");
            return Add(new ModelReference((seed ?? throw new ArgumentNullException(nameof(seed))).File, name, type, is3D, description));
        }

        public void Delete(ModelReference model)
        {
            if (model.ModelType == MsdModelType.Default || model == model.File.Active) throw new InvalidOperationException("The default model cannot be deleted");
            if (!List.Remove(model)) throw new ArgumentException("Model " + model.ModelName + " is not in the file");
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class ModelReference
    {
        internal readonly DesignFile File;
        internal readonly string ModelName, Description;
        internal readonly MsdModelType ModelType;
        internal readonly bool Is3DModel;
        internal readonly List<Element> Elements = new List<Element>();
        internal readonly Attachments AttachmentList = new Attachments();
        internal readonly List<ECObjects.Schema.ECSchema> Schemas = new List<ECObjects.Schema.ECSchema>();

        internal ModelReference(DesignFile file, string name, MsdModelType type, bool is3D, string description)
        {
            File = file; ModelName = name; ModelType = type; Is3DModel = is3D; Description = description;
        }

        public string Name => ModelName;
        public MsdModelType Type => ModelType;
        public bool Is3D => Is3DModel;
        public Attachments Attachments => AttachmentList;
        public IntPtr MdlModelRefP() => new IntPtr(Handles.Get(this));

        public void AddElement(Element element)
        {
            if (element.ID != 0) throw new InvalidOperationException("The element is already in a model");
            if (!File.Models.List.Contains(this)) throw new InvalidOperationException("Model " + ModelName + " was deleted");
            element.Id = ++File.LastId;
            element.Model = this;
            Elements.Add(element);
        }

        /// <summary>0x00BBGGRR to an internal colour; the inverse of InternalColorToRGBColor.</summary>
        public int InternalColorFromRGBColor(int rgb)
        {
            if (rgb < 0 || rgb > 0xFFFFFF) throw new ArgumentOutOfRangeException(nameof(rgb), "Not an RGB colour: " + rgb);
            return Application.TrueColor | rgb;
        }

        /// <summary>An internal colour to 0x00BBGGRR: 0..255 index the colour table, others hold their RGB value.</summary>
        public int InternalColorToRGBColor(int color)
        {
            // Colours 0 to 255 come from a fixed table computed here in this stub, while
            // MicroStation reads them from the colour table of the design file.
            if (color >= 0 && color < 216) return (color / 36 * 51) | (color / 6 % 6 * 51) << 8 | (color % 6 * 51) << 16;
            if (color >= 216 && color < 256) { int v = (color - 216) * 255 / 39; return v | v << 8 | v << 16; }
            if ((color & ~0xFFFFFF) == Application.TrueColor) return color & 0xFFFFFF;
            throw new ArgumentOutOfRangeException(nameof(color), "Not a colour: " + color);
        }
    }

    public class Levels
    {
        internal readonly List<Level> List = new List<Level>();

        /// <summary>The level of that name (ignoring case), or null.</summary>
        public Level Find(string name, object levelId) => List.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Rewrite() { }
    }

    public class Level
    {
        internal readonly string Name;
        internal Level(string name) { Name = name; }

        public string Description { internal get; set; }
        public int ElementColor { get; set; }
        public int ElementLineWeight { get; set; }
        public LineStyle ElementLineStyle { get; set; }
    }

    public class LineStyles : IEnumerable
    {
        internal readonly List<LineStyle> List = new List<LineStyle>();

        public LineStyle Find(string name, object unused) => List.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class LineStyle
    {
        readonly string name;
        internal readonly int Number; // 0..7 draw as dashes of growing length; -1 is by level

        internal LineStyle(string name, int number) { this.name = name; Number = number; }

        public string Name => name;

        /// <summary>A picture of a horizontal line drawn in this style.</summary>
        public object GetPicture(int width, int height, bool drawBackground)
        {
            var bmp = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (var g = Graphics.FromImage(bmp))
            using (var pen = new Pen(Color.Black, Math.Max(1, height / 8)))
            {
                if (drawBackground) g.Clear(Color.White);
                if (Number > 0) pen.DashPattern = new float[] { Number + 1, Number % 2 + 1 };
                g.DrawLine(pen, 0, height / 2, width, height / 2);
            }
            return bmp;
        }
    }

    public class TextStyle
    {
        readonly string name;
        internal TextStyle(string name) { this.name = name; }

        public string Name => name;
        public double Height { internal get; set; } = 1;
        public double Width { internal get; set; } = 1;
        public MsdTextJustification Justification { internal get; set; } = MsdTextJustification.LeftBottom;
        public Font Font { internal get; set; }

        internal TextStyle Copy() => (TextStyle)MemberwiseClone();
    }

    public class Fonts
    {
        List<Font> installed;

        /// <summary>The installed TrueType font of that name (ignoring case), or null.</summary>
        public Font Find(MsdFontType type, string name, object unused)
        {
            // The font type argument is ignored in this stub: any font family installed in the
            // system with that name matches, while MicroStation looks the name up among its own
            // fonts of the given type.
            if (installed == null)
                installed = FontFamily.Families.Select(f => new Font(f.Name)).ToList();
            return installed.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Font
    {
        internal readonly string Name;
        internal Font(string name) { Name = name; }
    }

    public class Attachments
    {
        internal readonly List<Attachment> List = new List<Attachment>();

        public Attachment AddCoincident(string fileName, string modelName, string logicalName, string description, bool displayImmediately)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("No file to attach");
            var a = new Attachment { FileName = fileName, ModelName = modelName, LogicalName = logicalName, Description = description, Displayed = displayImmediately };
            List.Add(a);
            return a;
        }

        public Attachment FindByLogicalName(string logicalName) => List.FirstOrDefault(a => a.LogicalName == logicalName);

        public void Remove(Attachment attachment)
        {
            if (!List.Remove(attachment)) throw new ArgumentException("Not attached");
        }
    }

    public class Attachment
    {
        internal string FileName, ModelName, LogicalName, Description;
        internal bool Displayed;
        internal Attachment() { }

        public Level Level { internal get; set; }
        /// <summary>
        /// Does nothing in this stub; in MicroStation this call writes the attachment's changed
        /// settings to the design file.
        /// </summary>
        public void Rewrite() { }
    }

    /// <summary>Configuration variables: the process environment plus those the add-in defines.</summary>
    public class Workspace
    {
        readonly Dictionary<string, string> added = new Dictionary<string, string>();
        internal Workspace() { }

        static string Bare(string name) => name != null && name.StartsWith("$(") && name.EndsWith(")") ? name.Substring(2, name.Length - 3) : name;

        string Raw(string name) => added.TryGetValue(name, out var v) ? v : Environment.GetEnvironmentVariable(name);

        public bool IsConfigurationVariableDefined(string name) => Raw(Bare(name)) != null;

        public string ConfigurationVariableValue(string name, bool expand)
        {
            string value = Raw(Bare(name)) ?? throw new ArgumentException("Configuration variable " + Bare(name) + " is not defined");
            return expand ? ExpandConfigurationVariable(value) : value;
        }

        /// <summary>Replaces each $(NAME) with its expanded value; an undefined one with nothing.</summary>
        public string ExpandConfigurationVariable(string expression) => Expand(expression, 0);

        string Expand(string s, int depth) => depth > 20 ? s :
            System.Text.RegularExpressions.Regex.Replace(s ?? "", @"\$\(([^)]+)\)", m => Expand(Raw(m.Groups[1].Value) ?? "", depth + 1));

        public void AddConfigurationVariable(string name, string value, bool append)
        {
            string old = Raw(name);
            added[name] = append && !string.IsNullOrEmpty(old) ? old + ";" + value : value;
        }
    }

    public class Settings
    {
        internal Settings() { }
        public double Transparency { internal get; set; }
        public Level Level { internal get; set; }
    }

    /// <summary>Prints every message on one line to standard output and keeps it in Log.</summary>
    public class MessageCenter
    {
        internal readonly List<string> Log = new List<string>();
        internal MessageCenter() { }

        public void AddMessage(string message, string details, MsdMessageCenterPriority priority, bool openAlertBox)
        {
            // An alert box is never opened in this stub, only marked with "(alert)" on the printed
            // line, while MicroStation also shows the message in an alert box.
            string line = "[" + priority + "] " + OneLine(message) + (string.IsNullOrEmpty(details) ? "" : " | " + OneLine(details)) + (openAlertBox ? " (alert)" : "");
            lock (Log) Log.Add(line);
            Console.WriteLine(line);
        }

        static string OneLine(string s) => string.Join(" ", (s ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>Key-ins sent by the add-in; the host runs them after the current key-in.</summary>
    public class CadInputQueue
    {
        internal Action<string> Sink;
        internal CadInputQueue() { }
        public void SendKeyin(string keyin) => (Sink ?? throw new InvalidOperationException("No host to run key-in " + keyin))(keyin);
    }

    public class CommandState
    {
        readonly DesignFile file;
        internal CommandState(DesignFile file) { this.file = file; }
        /// <summary>
        /// Always view 1 in this stub, whereas MicroStation returns the view that last took input.
        /// </summary>
        public View LastView() => file.View1;
    }

    public class View
    {
        internal View() { }
        public Point3d Origin { get; internal set; }
        public Point3d Extents { get; internal set; }
        /// <summary>There is no screen: the design file text is the stand-in's display.</summary>
        public void Redraw() { }
    }

    public class Fence
    {
        readonly DesignFile file;
        internal Point3d[] Points;
        internal Fence(DesignFile file) { this.file = file; }

        public bool IsDefined => Points != null;

        public Element CreateElement()
        {
            if (Points == null) throw new InvalidOperationException("No fence defined");
            return file.App.CreateShapeElement1(null, Points, MsdFillMode.msdFillModeNotFilled);
        }
    }

    public class VertexList
    {
        readonly Point3d[] points;
        internal VertexList(Point3d[] points) { this.points = points; }
        public Point3d[] GetVertices() => (Point3d[])points.Clone();
    }

    public class Element
    {
        internal readonly string Kind;
        internal readonly List<Point3d> Points = new List<Point3d>();
        internal readonly List<Element> Members = new List<Element>();
        internal readonly List<ECObjects.Instance.ECInstance> Instances = new List<ECObjects.Instance.ECInstance>();
        internal string Name;
        internal Point3d Origin, Scale;
        internal Matrix3d Rotation;
        internal MsdFillMode Fill;
        internal bool Filled => Fill != MsdFillMode.msdFillModeNotFilled;
        internal int FillColor;
        internal long Id;
        internal ModelReference Model;

        /// <summary>A new element with the template's level and symbology, or the active level and by-level symbology.</summary>
        internal Element(string kind, Element template, DesignFile file)
        {
            Kind = kind;
            Level = template?.Level ?? file.Settings.Level;
            Color = template?.Color ?? Application.ByLevel;
            LineWeight = template?.LineWeight ?? Application.ByLevel;
            LineStyle = template?.LineStyle ?? file.App.ByLevelStyle;
            FillColor = template?.FillColor ?? 0;
        }

        public long ID => Id;
        public Level Level { internal get; set; }
        public int Color { internal get; set; }
        public int LineWeight { internal get; set; }
        public LineStyle LineStyle { internal get; set; }
        public ModelReference ModelReference => Model;

        public bool IsComplexElement() => Members.Count > 0;
        public bool IsTextElement() => this is TextElement;
        public bool IsShapeElement() => Kind == "Shape";
        public bool IsComplexShapeElement() => Kind == "ComplexShape";

        public ComplexElement AsComplexElement() => IsComplexElement() ? new ComplexElement(this) : throw new InvalidCastException(Kind + " is not a complex element");
        public ShapeElement AsShapeElement() => IsShapeElement() || IsComplexShapeElement() ? new ShapeElement(this) : throw new InvalidCastException(Kind + " is not a shape");
        public TextElement AsTextElement() => this as TextElement ?? throw new InvalidCastException(Kind + " is not a text");
        public VertexList AsVertexList() => Points.Count > 0 ? new VertexList(Points.ToArray()) : throw new InvalidCastException(Kind + " has no vertex list");

        /// <summary>Changes are kept as they are made; only an element in a model can be rewritten.</summary>
        public void Rewrite()
        {
            if (Model == null) throw new InvalidOperationException("The element is not in a model");
        }

        /// <summary>
        /// The duplicate flag is ignored in this stub, which hands back the same small integer
        /// handle for the element on every call, while MicroStation returns a pointer to a native
        /// element descriptor, a new copy when duplicate is set.
        /// </summary>
        public int MdlElementDescrP(bool duplicate) => Handles.Get(this);
        public IntPtr MdlElementRef() => Model == null ? IntPtr.Zero : new IntPtr(Handles.Get(this));
    }

    public class ChainableElement : Element
    {
        internal ChainableElement(string kind, Element template, DesignFile file) : base(kind, template, file) { }
    }

    public class TextElement : Element
    {
        internal string Text;
        internal TextStyle Style;
        internal TextElement(Element template, DesignFile file) : base("Text", template, file) { }

        /// <summary>The element's own style: setting it copies the given style.</summary>
        public TextStyle TextStyle { get => Style; set => Style = (value ?? throw new ArgumentNullException(nameof(value))).Copy(); }
    }

    public class ShapeElement
    {
        readonly Element e;
        internal ShapeElement(Element e) { this.e = e; }
        public bool IsFilled { set => e.Fill = value ? (e.Fill == MsdFillMode.msdFillModeNotFilled ? MsdFillMode.msdFillModeFilled : e.Fill) : MsdFillMode.msdFillModeNotFilled; }
        public int FillColor { set => e.FillColor = value; }
    }

    public class ComplexElement
    {
        readonly Element e;
        internal ComplexElement(Element e) { this.e = e; }
        public ElementEnumerator GetSubElements() => new ElementEnumerator(e.Members);
    }

    public class ElementEnumerator
    {
        readonly List<Element> list;
        int at = -1;
        internal ElementEnumerator(List<Element> list) { this.list = list.ToList(); }
        public bool MoveNext() => ++at < list.Count;
        public Element Current => at >= 0 && at < list.Count ? list[at] : throw new InvalidOperationException("No current element");
    }

    /// <summary>Integer handles for the native pointers the add-in passes around (descriptors, element and model refs).</summary>
    internal static class Handles
    {
        static readonly List<object> objects = new List<object> { null };
        static readonly Dictionary<object, int> ids = new Dictionary<object, int>();

        internal static int Get(object o)
        {
            lock (objects)
            {
                if (!ids.TryGetValue(o, out int id)) { id = objects.Count; objects.Add(o); ids[o] = id; }
                return id;
            }
        }

        internal static object Find(long id) { lock (objects) return id > 0 && id < objects.Count ? objects[(int)id] : null; }
    }

    internal static class Fmt
    {
        internal static string N(double d) => d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
    }
}
