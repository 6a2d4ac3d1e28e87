// Replacement of the OSGeo FDO API for this project (not FDO itself): the shared enums, the FDO
// exception, the value expressions and the namespaces the add-in imports without using a type.
using System;
using System.Globalization;

namespace OSGeo.FDO.Common
{
    /// <summary>The error every FDO call of this library reports.</summary>
    public class Exception : System.Exception
    {
        internal Exception(string message, System.Exception inner = null) : base(message, inner) { }
    }

    /// <summary>FGF geometry type codes (the first int32 of an FGF stream).</summary>
    public enum GeometryType
    {
        GeometryType_Point = 1, GeometryType_LineString = 2, GeometryType_Polygon = 3,
        GeometryType_MultiPoint = 4, GeometryType_MultiLineString = 5, GeometryType_MultiPolygon = 6,
        GeometryType_MultiGeometry = 7, GeometryType_CurveString = 10, GeometryType_CurvePolygon = 11,
        GeometryType_MultiCurveString = 12, GeometryType_MultiCurvePolygon = 13
    }

    /// <summary>FGF curve segment codes.</summary>
    public enum GeometryComponentType
    {
        GeometryComponentType_CircularArcSegment = 130, GeometryComponentType_LineStringSegment = 131
    }

    /// <summary>FGF dimensionality: XY 0, with the flags Z 1 and M 2.</summary>
    public static class Dimensionality
    {
        public const int Dimensionality_XY = 0, Dimensionality_Z = 1, Dimensionality_M = 2;
    }
}

namespace OSGeo.FDO.Common.Xml
{
    /// <summary>The add-in imports this namespace but uses no type of it.</summary>
    public static class XmlPlaceholder { }
}

namespace OSGeo.FDO.Runtime
{
    /// <summary>Base of the library's objects that hold resources (readers, the geometry factory).</summary>
    public abstract class Disposable : IDisposable
    {
        public virtual void Dispose() { }
    }
}

namespace OSGeo.FDO.Spatial
{
    /// <summary>Spatial tests of this library.</summary>
    public static class SpatialUtility
    {
        /// <summary>True when two envelopes share at least one point in XY.</summary>
        internal static bool EnvelopesIntersect(Geometry.IEnvelope a, Geometry.IEnvelope b)
        {
            return a.MinX <= b.MaxX && b.MinX <= a.MaxX && a.MinY <= b.MaxY && b.MinY <= a.MaxY;
        }
    }
}

namespace OSGeo.FDO.Expression
{
    /// <summary>A literal value; ToString gives it in FDO expression syntax.</summary>
    public abstract class ValueExpression { }

    public class StringValue : ValueExpression
    {
        private readonly string value;
        public StringValue(string value) { this.value = value; }
        public override string ToString() => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
    }

    public class BooleanValue : ValueExpression
    {
        private readonly bool value;
        public BooleanValue(bool value) { this.value = value; }
        public override string ToString() => value ? "TRUE" : "FALSE";
    }

    public class Int32Value : ValueExpression
    {
        private readonly int value;
        public Int32Value(int value) { this.value = value; }
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public class DoubleValue : ValueExpression
    {
        private readonly double value;
        public DoubleValue(double value) { this.value = value; }
        public override string ToString() => value.ToString("R", CultureInfo.InvariantCulture);
    }

    public class DateTimeValue : ValueExpression
    {
        private readonly DateTime value;
        public DateTimeValue(DateTime value) { this.value = value; }
        public override string ToString()
        {
            return "TIMESTAMP '" + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
