// Replacement of the OSGeo FDO API for this project (not FDO itself): its one provider,
// OSGeo.SQLite.3.8, which reads a SQLite file through Mono.Data.Sqlite. Feature classes are the
// tables listed in geometry_columns (f_table_name, f_geometry_column, geometry_type = GeometricType
// mask, coord_dimension, srid), whose geometry columns hold FGF; other tables are plain classes;
// spatial_ref_sys (srid, srtext) is optional.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using OSGeo.FDO.Commands;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.Commands.Locking;
using OSGeo.FDO.Commands.Schema;
using OSGeo.FDO.Commands.SpatialContext;
using OSGeo.FDO.Commands.SQL;
using OSGeo.FDO.Common;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Connections.Capabilities;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Schema;
using FdoException = OSGeo.FDO.Common.Exception;
using static OSGeo.FDO.Commands.CommandType;
using static OSGeo.FDO.Schema.DataType;
using static OSGeo.FDO.Providers.SQLite.Sql;

namespace OSGeo.FDO.Providers.SQLite;

/// <summary>Helpers of the provider.</summary>
internal static class Sql
{
    internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    internal static string Line(string message) => message.Replace("\r", "").Replace('\n', ' ');

    internal static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>A column value as text (dates as yyyy-MM-dd[ HH:mm:ss], numbers with '.').</summary>
    internal static string Text(object v)
    {
        if (v is DateTime d) return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv);
        if (v is byte[] b) return BitConverter.ToString(b).Replace("-", "");
        return Convert.ToString(v, Inv);
    }
}

/// <summary>
/// Unlike FDO's SQLite provider, which also inserts, updates, deletes and applies schemas, this
/// connection offers only the four read commands listed in Commands.
/// </summary>
internal sealed class SqliteConnectionImp : IConnection, IConnectionInfo, IConnectionPropertyDictionary
{
    internal const string ProviderName = "OSGeo.SQLite.3.8";
    private const string FileProperty = "File", SchemaName = "Default";
    internal static readonly CommandType[] Commands =
    {
        CommandType_Select, CommandType_DescribeSchema,
        CommandType_GetSpatialContexts, CommandType_SQLCommand
    };
    internal static readonly DataType[] DataTypes =
    {
        DataType_Boolean, DataType_Byte, DataType_DateTime, DataType_Decimal,
        DataType_Double, DataType_Int16, DataType_Int32, DataType_Int64,
        DataType_String, DataType_BLOB, DataType_CLOB
    };

    private string connectionString = string.Empty, file;
    private SqliteConnection db;
    private ClassCollection classes;

    public ConnectionState ConnectionState => db != null ? ConnectionState.ConnectionState_Open : ConnectionState.ConnectionState_Closed;

    /// <summary>
    /// Only the File property is accepted: a pair without '=' or with any other key throws, whereas
    /// FDO's SQLite provider knows further connection properties.
    /// </summary>
    public string ConnectionString
    {
        get { return connectionString; }
        set
        {
            if (db != null && value == connectionString) return;
            if (db != null) throw new FdoException("The connection string cannot change while the connection is open");
            string path = null;
            foreach (string pair in (value ?? string.Empty).Split(';'))
            {
                if (pair.Trim().Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = (eq < 0 ? pair : pair.Substring(0, eq)).Trim();
                if (eq < 0 || !Same(key, FileProperty))
                    throw new FdoException("Connection string: unknown property '" + key + "'; " + ProviderName + " has the property '" + FileProperty + "'");
                path = pair.Substring(eq + 1).Trim();
            }
            file = path;
            connectionString = value ?? string.Empty;
        }
    }

    public ConnectionState Open()
    {
        if (db != null) return ConnectionState;
        if (string.IsNullOrEmpty(file)) throw new FdoException("Connection property '" + FileProperty + "' is not set");
        if (!System.IO.File.Exists(file)) throw new FdoException("SQLite file '" + file + "' does not exist");
        // The file must already exist and is always opened read-only, whereas FDO's SQLite
        // provider opens files for writing.
        var builder = new SqliteConnectionStringBuilder { DataSource = file, FailIfMissing = true, ReadOnly = true };
        var c = new SqliteConnection(builder.ToString());
        try
        {
            c.Open();
            using (var cmd = new SqliteCommand("SELECT count(*) FROM sqlite_master", c)) cmd.ExecuteScalar();
        }
        catch (System.Exception e)
        {
            c.Dispose();
            throw new FdoException("Cannot open SQLite file '" + file + "': " + Line(e.Message), e);
        }
        db = c;
        classes = null;
        return ConnectionState;
    }

    public void Close()
    {
        if (db != null) db.Dispose();
        db = null;
        classes = null;
    }

    public IConnectionInfo ConnectionInfo => this;
    public IConnectionPropertyDictionary ConnectionProperties => this;
    public string[] PropertyNames { get { return new[] { FileProperty }; } }

    public string GetLocalizedName(string name)
    {
        if (!Same(FileProperty, name)) throw new FdoException("Unknown connection property '" + name + "'");
        return FileProperty;
    }

    public ICommand CreateCommand(CommandType commandType)
    {
        switch (commandType)
        {
            case CommandType_Select: return new SelectImp(this);
            case CommandType_DescribeSchema: return new DescribeSchemaImp(this);
            case CommandType_SQLCommand: return new SqlCommandImp(this);
            case CommandType_GetSpatialContexts: return new SpatialContextsImp(this);
            default: throw new FdoException("Command " + commandType + " is not supported by " + ProviderName);
        }
    }

    public ICommandCapabilities CommandCapabilities => SqliteCapabilities.Instance;
    public IConnectionCapabilities ConnectionCapabilities => SqliteCapabilities.Instance;
    public IGeometryCapabilities GeometryCapabilities => SqliteCapabilities.Instance;
    public ISchemaCapabilities SchemaCapabilities => SqliteCapabilities.Instance;

    /// <summary>Runs a statement; the values are passed as parameters @p0, @p1 ...</summary>
    internal SqliteDataReader Query(string sql, params object[] values)
    {
        if (db == null) throw new FdoException("The connection is not open");
        var cmd = new SqliteCommand(sql, db);
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
        try { return cmd.ExecuteReader(); }
        catch (SqliteException e) { throw new FdoException("SQLite: " + Line(e.Message) + " in: " + sql, e); }
    }

    internal bool TableExists(string name)
    {
        using (var r = Query("SELECT count(*) FROM sqlite_master WHERE type IN ('table', 'view') AND name = @p0 COLLATE NOCASE", name))
            return r.Read() && r.GetInt64(0) > 0;
    }

    internal sealed class GeometryColumn
    {
        internal string Table, Column;
        internal int Types;
        internal bool HasElevation;
        internal long Srid;
    }

    internal List<GeometryColumn> GeometryColumns()
    {
        var list = new List<GeometryColumn>();
        if (!TableExists("geometry_columns")) return list;
        using (var r = Query("SELECT f_table_name, f_geometry_column, geometry_type, coord_dimension, srid FROM geometry_columns"))
            while (r.Read())
            {
                object dim = r.GetValue(3);
                double n;
                list.Add(new GeometryColumn
                {
                    Table = Convert.ToString(r.GetValue(0), Inv),
                    Column = Convert.ToString(r.GetValue(1), Inv),
                    Types = r.IsDBNull(2) ? 0 : Convert.ToInt32(r.GetValue(2), Inv),
                    // A number of ordinates (3 or 4), or a tag such as XYZ.
                    HasElevation = dim is string s
                        ? (double.TryParse(s, NumberStyles.Float, Inv, out n) ? n >= 3 : s.ToUpperInvariant().Contains("Z"))
                        : !(dim is DBNull) && Convert.ToDouble(dim, Inv) >= 3,
                    Srid = r.IsDBNull(4) ? 0 : Convert.ToInt64(r.GetValue(4), Inv),
                });
            }
        return list;
    }

    /// <summary>The classes of the file, read once per open connection (DescribeSchema reads them again).</summary>
    internal ClassCollection Classes => classes ?? (classes = LoadClasses());

    internal void Forget() { classes = null; }

    private ClassCollection LoadClasses()
    {
        var geometries = GeometryColumns();
        var tables = new List<string>();
        using (var r = Query("SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'"))
            while (r.Read()) tables.Add(r.GetString(0));
        tables.RemoveAll(t => Same(t, "geometry_columns") || Same(t, "spatial_ref_sys"));
        foreach (var g in geometries)
            if (!tables.Exists(t => Same(t, g.Table)))
                throw new FdoException("geometry_columns lists '" + g.Table + "', which is not a table of '" + file + "'");

        var result = new List<ClassDefinition>();
        foreach (string table in tables)
        {
            var properties = new List<PropertyDefinition>();
            var identity = new List<KeyValuePair<long, DataPropertyDefinition>>();
            GeometricPropertyDefinition main = null;
            using (var r = Query("SELECT name, type, pk FROM pragma_table_info(@p0)", table))
                while (r.Read())
                {
                    string column = r.GetString(0);
                    var g = geometries.Find(x => Same(x.Table, table) && Same(x.Column, column));
                    if (g != null)
                    {
                        var gp = new GeometricPropertyDefinition(column, g.Types, g.HasElevation);
                        properties.Add(gp);
                        main = main ?? gp;
                        continue;
                    }
                    var dp = new DataPropertyDefinition(column, TypeOf(Convert.ToString(r.GetValue(1), Inv)));
                    properties.Add(dp);
                    long pk = r.GetInt64(2);
                    if (pk > 0) identity.Add(new KeyValuePair<long, DataPropertyDefinition>(pk, dp));
                }
            foreach (var g in geometries)
                if (Same(g.Table, table) && !properties.Exists(p => Same(p.Name, g.Column)))
                    throw new FdoException("Geometry column '" + g.Column + "' of table '" + table + "' does not exist");
            var ids = identity.OrderBy(p => p.Key).Select(p => p.Value).ToList();
            result.Add(main != null ? new FeatureClass(table, properties, ids, main) : new ClassDefinition(table, properties, ids));
        }
        return new ClassCollection(result, SchemaName);
    }

    /// <summary>The data type of a column from its declared SQL type.</summary>
    private static DataType TypeOf(string declared)
    {
        string t = declared.ToUpperInvariant();
        if (t.Contains("BOOL") || t == "BIT") return DataType_Boolean;
        if (t.Contains("TINYINT")) return DataType_Byte;
        if (t.Contains("SMALLINT")) return DataType_Int16;
        if (t.Contains("BIGINT") || t == "INTEGER") return DataType_Int64;
        if (t.Contains("INT")) return DataType_Int32;
        if (t.Contains("CLOB")) return DataType_CLOB;
        if (t.Contains("CHAR") || t.Contains("TEXT")) return DataType_String;
        if (t.Contains("DATE") || t.Contains("TIME")) return DataType_DateTime;
        if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB")) return DataType_Double;
        if (t.Contains("DEC") || t.Contains("NUM")) return DataType_Decimal;
        if (t.Contains("BLOB") || t.Length == 0) return DataType_BLOB;
        return DataType_String;
    }
}

internal sealed class SqliteCapabilities : ICommandCapabilities, IConnectionCapabilities, IGeometryCapabilities, ISchemaCapabilities
{
    internal static readonly SqliteCapabilities Instance = new SqliteCapabilities();

    /// <summary>
    /// These answers describe this stub's reduced provider, not FDO's SQLite provider, which also
    /// reports its write commands.
    /// </summary>
    public int[] Commands => SqliteConnectionImp.Commands.Select(c => (int)c).ToArray();
    // Select takes a class and a filter only.
    public bool SupportsSelectDistinct() => false;
    public bool SupportsSelectExpressions() => false;
    public bool SupportsSelectFunctions() => false;
    public bool SupportsSelectOrdering() => false;
    public bool SupportsSelectGrouping() => false;

    public LockType[] LockTypes => new LockType[0];
    // Extents are computed from the data.
    public SpatialContextExtentType[] SpatialContextTypes { get { return new[] { SpatialContextExtentType.SpatialContextExtentType_Dynamic }; } }
    public ThreadCapability ThreadCapability => ThreadCapability.ThreadCapability_PerConnectionThreaded;
    public bool SupportsConfiguration() => false;

    // The FGF reader decodes every geometry type and segment type, in XY, XYZ, XYM and XYZM.
    public GeometryType[] GeometryTypes => (GeometryType[])Enum.GetValues(typeof(GeometryType));
    public GeometryComponentType[] GeometryComponentTypes => (GeometryComponentType[])Enum.GetValues(typeof(GeometryComponentType));
    public int Dimensionalities => Common.Dimensionality.Dimensionality_Z | Common.Dimensionality.Dimensionality_M;

    public DataType[] DataTypes => (DataType[])SqliteConnectionImp.DataTypes.Clone();
    public ClassType[] ClassTypes { get { return new[] { ClassType.ClassType_Class, ClassType.ClassType_FeatureClass }; } }
    // '~' separates the schema from the class in a class name.
    public string ReservedCharactersForName => "~";
    // Decimals are SQLite REAL values (doubles).
    public int MaximumDecimalPrecision => 15;
    // The provider writes nothing, so it generates no values.
    public DataType[] SupportedAutoGeneratedTypes => new DataType[0];
    public DataType[] SupportedIdentityPropertyTypes => SqliteConnectionImp.DataTypes.Where(t => t != DataType_BLOB && t != DataType_CLOB).ToArray();
    public bool SupportsAutoIdGeneration => false;
}

/// <summary>
/// Select here takes only a class name and a filter, with no property list or ordering as FDO's
/// ISelect has, and FetchSize is stored but ignored.
/// </summary>
internal sealed class SelectImp(SqliteConnectionImp connection) : ISelect
{
    private string className;
    private FilterImp filter;

    public int FetchSize { get; set; }
    public void SetFeatureClassName(string name) { className = name; }
    public void SetFilter(string text) { filter = string.IsNullOrWhiteSpace(text) ? null : FilterImp.Parse(text); }

    public IFeatureReader Execute()
    {
        var cls = connection.Classes.Find(className) ?? throw new FdoException("Class '" + className + "' does not exist");
        var spatial = new List<KeyValuePair<int, IEnvelope>>();
        foreach (var c in filter?.Spatial ?? new List<FilterImp.SpatialCondition>())
            spatial.Add(new KeyValuePair<int, IEnvelope>(cls.GeometryIndex(c.Property), c.Box));
        string sql = "SELECT " + string.Join(", ", cls.Properties.Cast<PropertyDefinition>().Select(p => Quote(p.Name))) + " FROM " + Quote(cls.Name);
        // The non-spatial rest of the filter goes into SQLite's WHERE exactly as written, so it
        // must already be valid SQLite SQL, whereas FDO parses a filter in its own expression
        // grammar and translates it.
        if (filter != null && filter.Where.Length > 0) sql += " WHERE (" + filter.Where + "\n)";
        return new FeatureReaderImp(cls, connection.Query(sql), spatial);
    }
}

/// <summary>Rows of a class; column i is property i of the class.</summary>
internal sealed class FeatureReaderImp(ClassDefinition cls, SqliteDataReader reader, List<KeyValuePair<int, IEnvelope>> spatial) : Runtime.Disposable, IFeatureReader
{
    private bool onRow;

    public ClassDefinition GetClassDefinition() => cls;

    /// <summary>The next row whose geometry meets every spatial condition of the filter.</summary>
    public bool ReadNext()
    {
        onRow = false;
        while (reader != null && reader.Read())
        {
            onRow = true;
            // A spatial condition passes when the envelope of the stored geometry intersects the
            // box of the filter geometry, and a null geometry fails it; FDO's INTERSECTS compares
            // the geometries themselves, so rows whose boxes merely overlap are returned here as
            // well.
            if (spatial.TrueForAll(s => !reader.IsDBNull(s.Key) && Meets(GetGeometry(s.Key), s.Value))) return true;
        }
        return onRow = false;
    }

    private static bool Meets(byte[] fgf, IEnvelope box)
    {
        var e = (EnvelopeImp)Fgf.Read(fgf).Envelope;
        return !e.IsEmpty && Spatial.SpatialUtility.EnvelopesIntersect(e, box);
    }

    public bool IsNull(int index) { Check(index); return reader.IsDBNull(index); }
    public string GetString(int index) => Get(index, Text);
    public byte GetByte(int index) => Get(index, v => Convert.ToByte(v, Inv));
    public short GetInt16(int index) => Get(index, v => Convert.ToInt16(v, Inv));
    public int GetInt32(int index) => Get(index, v => Convert.ToInt32(v, Inv));
    public long GetInt64(int index) => Get(index, v => Convert.ToInt64(v, Inv));
    public double GetDouble(int index) => Get(index, v => Convert.ToDouble(v, Inv));
    public DateTime GetDateTime(int index) => Get(index, v => v is string s ? DateTime.Parse(s, Inv) : Convert.ToDateTime(v, Inv));

    public byte[] GetGeometry(string propertyName) => GetGeometry(cls.GeometryIndex(propertyName));

    private byte[] GetGeometry(int index) => Get(index, v => v as byte[] ?? throw new FdoException("Property '" + cls.Properties[index].Name + "' holds no FGF geometry"));

    private void Check(int index)
    {
        if (!onRow) throw new FdoException("The reader is not on a row");
        if (index < 0 || index >= cls.Properties.Count) throw new FdoException("No property at index " + index + " in class '" + cls.Name + "'");
    }

    private T Get<T>(int index, Func<object, T> convert)
    {
        Check(index);
        string name = cls.Properties[index].Name;
        if (reader.IsDBNull(index)) throw new FdoException("Property '" + name + "' is null");
        try { return convert(reader.GetValue(index)); }
        catch (FdoException) { throw; }
        catch (System.Exception e) { throw new FdoException("Property '" + name + "': " + e.Message, e); }
    }

    public void Close()
    {
        reader?.Dispose();
        reader = null;
        onRow = false;
    }

    public override void Dispose() { Close(); }
}

internal sealed class DescribeSchemaImp(SqliteConnectionImp connection) : IDescribeSchema
{
    public FeatureSchemaCollection Execute()
    {
        connection.Forget();
        var classes = connection.Classes;
        return new FeatureSchemaCollection(new List<FeatureSchema> { new FeatureSchema(classes.SchemaName, classes) });
    }
}

internal sealed class SqlCommandImp(SqliteConnectionImp connection) : ISQLCommand
{    public string SQLStatement { get; set; }

    public ISQLDataReader ExecuteReader()
    {
        if (string.IsNullOrWhiteSpace(SQLStatement)) throw new FdoException("The SQL statement is empty");
        return new SqlDataReaderImp(connection.Query(SQLStatement));
    }
}

internal sealed class SqlDataReaderImp(SqliteDataReader reader) : ISQLDataReader
{
    private bool onRow;

    public bool ReadNext() => onRow = reader != null && reader.Read();
    public int GetColumnCount() => reader.FieldCount;
    public string GetColumnName(int index) => reader.GetName(index);
    public bool IsNull(string columnName) => reader.IsDBNull(Ordinal(columnName));

    public string GetString(string columnName)
    {
        int i = Ordinal(columnName);
        if (reader.IsDBNull(i)) throw new FdoException("Column '" + columnName + "' is null");
        return Text(reader.GetValue(i));
    }

    private int Ordinal(string columnName)
    {
        if (!onRow) throw new FdoException("The reader is not on a row");
        for (int i = 0; i < reader.FieldCount; i++)
            if (Same(reader.GetName(i), columnName)) return i;
        throw new FdoException("No column '" + columnName + "' in the result");
    }

    public void Close()
    {
        reader?.Dispose();
        reader = null;
        onRow = false;
    }

    public void Dispose() { Close(); }
}

/// <summary>One spatial context per srid of geometry_columns, with the extent of its data.</summary>
internal sealed class SpatialContextsImp(SqliteConnectionImp connection) : IGetSpatialContexts
{
    public ISpatialContextReader Execute()
    {
        var columns = connection.GeometryColumns();
        bool hasSrs = connection.TableExists("spatial_ref_sys");
        var contexts = new List<string[]>();
        var extents = new List<byte[]>();
        foreach (long srid in columns.Select(c => c.Srid).Distinct().OrderBy(s => s))
        {
            var users = columns.Where(c => c.Srid == srid).ToList();
            string wkt = string.Empty;
            if (hasSrs)
                using (var r = connection.Query("SELECT srtext FROM spatial_ref_sys WHERE srid = @p0", srid))
                    if (r.Read() && !r.IsDBNull(0)) wkt = Convert.ToString(r.GetValue(0), Inv);
            var extent = new EnvelopeImp();
            foreach (var u in users)
            {
                string column = Quote(u.Column);
                using (var r = connection.Query("SELECT " + column + " FROM " + Quote(u.Table) + " WHERE " + column + " IS NOT NULL"))
                    while (r.Read()) extent.Add(Fgf.Read(r.GetValue(0) as byte[]).Envelope);
            }
            string name = srid.ToString(Inv);
            var m = Regex.Match(wkt, "^\\s*[A-Za-z_]+\\s*\\[\\s*\"([^\"]*)\"");
            contexts.Add(new[] { name, "SRID " + name + ": " + string.Join(", ", users.Select(u => u.Table + "." + u.Column)), m.Success ? m.Groups[1].Value : string.Empty, wkt });
            extents.Add(extent.IsEmpty ? null : Fgf.Box(extent));
        }
        return new SpatialContextReaderImp(contexts, extents);
    }
}

/// <summary>Each context is its name, description, coordinate system and the WKT of that, with its extent.</summary>
internal sealed class SpatialContextReaderImp(List<string[]> contexts, List<byte[]> extents) : ISpatialContextReader
{
    private int current = -1;

    public bool ReadNext() => ++current < contexts.Count;
    public string GetName() => Field(0);
    public string GetDescription() => Field(1);
    public string GetCoordinateSystem() => Field(2);
    public string GetCoordinateSystemWkt() => Field(3);
    public byte[] GetExtent() { Field(0); return extents[current]; }
    public void Close() { current = contexts.Count; }
    public void Dispose() { Close(); }

    private string Field(int i)
    {
        if (current < 0 || current >= contexts.Count) throw new FdoException("The reader is not on a spatial context");
        return contexts[current][i];
    }
}

/// <summary>
/// An FDO filter split in two: each spatial condition <c>geom INTERSECTS GeomFromText('wkt')</c>
/// (with the AND that joins it) is cut out and kept as the bounding box of its geometry; the rest
/// stays as written and becomes SQLite's WHERE.
/// </summary>
internal sealed class FilterImp
{
    internal sealed class SpatialCondition { internal string Property; internal EnvelopeImp Box; }

    internal string Where;
    internal readonly List<SpatialCondition> Spatial = new List<SpatialCondition>();

    private static readonly string[] SpatialOperators =
    {
        "CONTAINS", "CROSSES", "DISJOINT", "EQUALS", "INSIDE", "INTERSECTS", "OVERLAPS", "TOUCHES",
        "WITHIN", "COVEREDBY", "ENVELOPEINTERSECTS", "BEYOND", "WITHINDISTANCE"
    };

    private struct Token { internal char Kind; internal string Text; internal int Start, End; }   // Kind: w word, q "identifier", s 'string', ( ), o other

    internal static FilterImp Parse(string filter)
    {
        Func<string, FdoException> bad = msg => new FdoException("Invalid filter: " + msg + " in: " + filter);
        var f = new FilterImp();
        string text = filter;
        while (true)
        {
            var t = Lex(text, bad);
            int k = t.FindIndex(x => x.Kind == 'w' && SpatialOperators.Contains(x.Text.ToUpperInvariant()));
            if (k < 0)
            {
                if (t.Exists(x => IsWord(x, "GEOMFROMTEXT"))) throw bad("GeomFromText without a spatial operator");
                CheckTerms(t, 0, t.Count, bad);
                f.Where = text.Trim();
                return f;
            }
            string op = t[k].Text.ToUpperInvariant();
            // Only INTERSECTS and ENVELOPEINTERSECTS against GeomFromText of a literal are
            // accepted; FDO's filter grammar also has CONTAINS, WITHIN, TOUCHES and the distance
            // operators, which throw here.
            if (op != "INTERSECTS" && op != "ENVELOPEINTERSECTS")
                throw bad("spatial operator " + op + " is not supported (INTERSECTS and ENVELOPEINTERSECTS are)");
            if (k == 0 || !IsIdentifier(t[k - 1]) || k + 4 >= t.Count || !IsWord(t[k + 1], "GEOMFROMTEXT")
                || t[k + 2].Kind != '(' || t[k + 3].Kind != 's' || t[k + 4].Kind != ')')
                throw bad("expected <geometry property> " + op + " GeomFromText('<wkt>')");
            int s = k - 1, e = k + 4;
            while (s > 0 && e + 1 < t.Count && t[s - 1].Kind == '(' && t[e + 1].Kind == ')') { s--; e++; }
            int depth = t.Take(s).Count(x => x.Kind == '(') - t.Take(s).Count(x => x.Kind == ')');
            // A spatial condition must stand at the top level, joined by AND to the rest; under OR
            // or NOT, or inside unmatched parentheses, it throws, although FDO's grammar allows
            // such filters.
            if (depth == 0 && s > 0 && IsWord(t[s - 1], "AND")) s--;
            else if (depth == 0 && e + 1 < t.Count && IsWord(t[e + 1], "AND")) e++;
            else if (depth != 0 || s > 0 || e + 1 < t.Count) throw bad("a spatial condition must be joined to the rest by AND, outside parentheses");
            f.Spatial.Add(new SpatialCondition { Property = Name(t[k - 1]), Box = WktBox(Name(t[k + 3]), bad) });
            text = text.Substring(0, t[s].Start) + " " + text.Substring(t[e].End);
        }
    }

    private static List<Token> Lex(string s, Func<string, FdoException> bad)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i], kind;
            int start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '\'' || c == '"')
            {
                kind = c == '\'' ? 's' : 'q';
                for (i++; ; i++)
                {
                    if (i >= s.Length) throw bad("unterminated quote at position " + start);
                    if (s[i] != c) continue;
                    if (i + 1 < s.Length && s[i + 1] == c) { i++; continue; }
                    i++;
                    break;
                }
            }
            else if (char.IsLetter(c) || c == '_')
            {
                kind = 'w';
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
            }
            else { kind = c == '(' || c == ')' ? c : 'o'; i++; }
            list.Add(new Token { Kind = kind, Text = s.Substring(start, i - start), Start = start, End = i });
        }
        return list;
    }

    private static bool IsWord(Token t, string word) => t.Kind == 'w' && Same(t.Text, word);

    private static bool IsIdentifier(Token t) => t.Kind == 'q' || t.Kind == 'w' && !IsWord(t, "AND") && !IsWord(t, "OR") && !IsWord(t, "NOT");

    /// <summary>The text of a quoted identifier or string without its quotes.</summary>
    private static string Name(Token t)
    {
        if (t.Kind != 'q' && t.Kind != 's') return t.Text;
        string q = t.Text.Substring(0, 1);
        return t.Text.Substring(1, t.Text.Length - 2).Replace(q + q, q);
    }

    /// <summary>Rejects a condition that is a bare name, such as a geometry column left without its operator.</summary>
    private static void CheckTerms(List<Token> t, int from, int to, Func<string, FdoException> bad)
    {
        int depth = 0, start = from;
        bool between = false;
        for (int i = from; i <= to; i++)
        {
            bool split = i == to || depth == 0 && (IsWord(t[i], "OR") || IsWord(t[i], "AND") && !between);
            if (!split)
            {
                if (t[i].Kind == '(') depth++;
                else if (t[i].Kind == ')') depth--;
                else if (depth == 0 && IsWord(t[i], "BETWEEN")) between = true;
                else if (depth == 0 && IsWord(t[i], "AND")) between = false;
                continue;
            }
            int a = start;
            while (a < i && IsWord(t[a], "NOT")) a++;
            if (i - a == 1 && IsIdentifier(t[a])) throw bad("condition '" + t[a].Text + "' has no operator");
            if (i - a >= 2 && t[a].Kind == '(' && t[i - 1].Kind == ')' && Closing(t, a) == i - 1) CheckTerms(t, a + 1, i - 1, bad);
            start = i + 1;
        }
    }

    private static int Closing(List<Token> t, int open)
    {
        for (int i = open, depth = 0; i < t.Count; i++)
        {
            if (t[i].Kind == '(') depth++;
            else if (t[i].Kind == ')' && --depth == 0) return i;
        }
        return -1;
    }

    /// <summary>The bounding box of a WKT point, line string or polygon (or multi of those), with an optional XY/XYZ/XYM/XYZM tag.</summary>
    private static EnvelopeImp WktBox(string wkt, Func<string, FdoException> bad)
    {
        // Only points, line strings, polygons and their multi forms are read; curve types and
        // geometry collections, which FDO's text form also has, make the filter throw.
        var m = Regex.Match(wkt, @"^\s*(POINT|LINESTRING|POLYGON|MULTIPOINT|MULTILINESTRING|MULTIPOLYGON)\s*(XYZM|XYZ|XYM|XY)?\s*(\(.*\))\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!m.Success) throw bad("cannot read the geometry '" + wkt + "'");
        string type = m.Groups[1].Value.ToUpperInvariant();
        int ordinates = m.Groups[2].Value.Length == 0 ? 2 : m.Groups[2].Value.Length;
        int nesting = type.EndsWith("POLYGON") ? 2 : 1;
        if (type.StartsWith("MULTI")) nesting++;
        var box = new EnvelopeImp();
        int depth = 0;
        var chunk = new StringBuilder();
        foreach (char c in m.Groups[3].Value)
        {
            if (c != '(' && c != ')' && c != ',') { chunk.Append(c); continue; }
            string numbers = chunk.ToString().Trim();
            chunk.Clear();
            if (numbers.Length > 0)
            {
                // MULTIPOINT may write its points with or without their own parentheses.
                if (depth != nesting && !(type == "MULTIPOINT" && depth == 1)) throw bad("misplaced coordinates in '" + wkt + "'");
                var values = numbers.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                double x = 0, y = 0, v;
                for (int i = 0; i < values.Length; i++)
                {
                    if (values.Length != ordinates || !double.TryParse(values[i], NumberStyles.Float, Inv, out v))
                        throw bad("bad position '" + numbers + "' in '" + wkt + "'");
                    if (i == 0) x = v; else if (i == 1) y = v;
                }
                box.Add(x, y);
            }
            depth += c == '(' ? 1 : c == ')' ? -1 : 0;
            if (depth < 0) throw bad("unbalanced parentheses in '" + wkt + "'");
        }
        if (depth != 0 || chunk.ToString().Trim().Length > 0 || box.IsEmpty) throw bad("cannot read the geometry '" + wkt + "'");
        return box;
    }
}
