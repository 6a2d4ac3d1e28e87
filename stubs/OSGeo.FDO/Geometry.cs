// Replacement of the OSGeo FDO API for this project (not FDO itself): the geometry interfaces the
// add-in casts to, and a decoder of FGF (FDO's little-endian binary geometry format) into them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static OSGeo.FDO.Common.GeometryType;
using static OSGeo.FDO.Common.GeometryComponentType;
using OSGeo.FDO.Common;
using FdoException = OSGeo.FDO.Common.Exception;

namespace OSGeo.FDO.Geometry;

/// <summary>The same dimensionality values as OSGeo.FDO.Common.Dimensionality.</summary>
public static class Dimensionality
{
    public const int Dimensionality_XY = Common.Dimensionality.Dimensionality_XY;
    public const int Dimensionality_Z = Common.Dimensionality.Dimensionality_Z;
    public const int Dimensionality_M = Common.Dimensionality.Dimensionality_M;
}

/// <summary>
/// Unlike FDO's IDirectPosition, this interface has no M. A measure read from FGF survives only in
/// DirectPositionImpl's internal M and in the geometry's Text, so callers working through the
/// interface cannot read it even when Dimensionality has the M flag 2 set.
/// </summary>
public interface IDirectPosition { double X { get; } double Y { get; } double Z { get; } int Dimensionality { get; } }

public interface IEnvelope
{
    double MinX { get; } double MinY { get; } double MinZ { get; }
    double MaxX { get; } double MaxY { get; } double MaxZ { get; }
}

public interface IGeometry
{
    GeometryType DerivedType { get; }
    IEnvelope Envelope { get; }
    int Dimensionality { get; }
    /// <summary>The geometry as FDO well-known text.</summary>
    string Text { get; }
}

public interface IPoint : IGeometry { IDirectPosition Position { get; } }
public interface ILineString : IGeometry { DirectPositionCollection Positions { get; } }
public interface ILinearRing { int Count { get; } IDirectPosition this[int index] { get; } }
public interface IRing { CurveSegmentCollection CurveSegments { get; } }
public interface ICurveString : IGeometry { CurveSegmentCollection CurveSegments { get; } }
public interface ICurveSegmentAbstract { }
public interface ILineStringSegment { int Count { get; } IDirectPosition this[int index] { get; } int Dimensionality { get; } }

public interface IPolygon : IGeometry
{
    ILinearRing ExteriorRing { get; }
    int InteriorRingCount { get; }
    ILinearRing GetInteriorRing(int index);
}

public interface ICurvePolygon : IGeometry
{
    IRing ExteriorRing { get; }
    int InteriorRingCount { get; }
    /// <summary>FDO's indexed property InteriorRing, as C# sees it.</summary>
    IRing get_InteriorRing(int index);
}

public interface IMultiPoint : IGeometry { int Count { get; } IPoint this[int index] { get; } }
public interface IMultiLineString : IGeometry { int Count { get; } ILineString this[int index] { get; } }
public interface IMultiPolygon : IGeometry { int Count { get; } IPolygon this[int index] { get; } }
public interface IMultiCurveString : IGeometry { int Count { get; } ICurveString this[int index] { get; } }
public interface IMultiCurvePolygon : IGeometry { int Count { get; } ICurvePolygon this[int index] { get; } }
public interface IMultiGeometry : IGeometry { int Count { get; } IGeometry this[int index] { get; } }

/// <summary>
/// In this stub X, Y, Z and Dimensionality are read-only and M is internal, unlike FDO's
/// DirectPositionImpl, which lets each of them be set and exposes M publicly.
/// </summary>
public class DirectPositionImpl : IDirectPosition
{
    public DirectPositionImpl(double x, double y) : this(x, y, 0, 0, 0) { }
    internal DirectPositionImpl(double x, double y, double z, double m, int dimensionality) { X = x; Y = y; Z = z; M = m; Dimensionality = dimensionality; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    internal double M { get; }
    public int Dimensionality { get; }
    internal string Wkt => Fgf.Num(X) + " " + Fgf.Num(Y) + ((Dimensionality & 1) != 0 ? " " + Fgf.Num(Z) : "") + ((Dimensionality & 2) != 0 ? " " + Fgf.Num(M) : "");
}

public class DirectPositionCollection
{
    private readonly DirectPositionImpl[] items;
    internal DirectPositionCollection(DirectPositionImpl[] items) { this.items = items; }
    public int Count => items.Length;
    public IDirectPosition this[int index] => items[index];
}

public class CurveSegmentCollection
{
    private readonly ICurveSegmentAbstractImp[] items;
    internal CurveSegmentCollection(ICurveSegmentAbstractImp[] items) { this.items = items; }
    public int Count => items.Length;
    public ICurveSegmentAbstract this[int index] => items[index];
}

/// <summary>Base class of every ring: the linear rings of polygons and the curve rings of curve polygons.</summary>
public abstract class IRingAbstractImp
{
    internal IRingAbstractImp() { }
    internal abstract void Extend(EnvelopeImp e);
    internal abstract string Wkt { get; }
}

/// <summary>Base class of every curve segment; a segment starts where the one before it ends.</summary>
public abstract class ICurveSegmentAbstractImp : ICurveSegmentAbstract
{
    internal ICurveSegmentAbstractImp(int dimensionality) { Dimensionality = dimensionality; }
    public abstract GeometryComponentType DerivedType { get; }
    public int Dimensionality { get; }
    internal abstract DirectPositionImpl End { get; }
    internal abstract void Extend(EnvelopeImp e);
    internal abstract string Wkt { get; }
}

/// <summary>A circular arc through a start, a mid and an end position.</summary>
public class ICircularArcSegmentImp : ICurveSegmentAbstractImp
{
    private readonly DirectPositionImpl start, mid, end;
    internal ICircularArcSegmentImp(DirectPositionImpl start, DirectPositionImpl mid, DirectPositionImpl end, int dim) : base(dim) { this.start = start; this.mid = mid; this.end = end; }
    public override GeometryComponentType DerivedType => GeometryComponentType_CircularArcSegment;
    public IDirectPosition StartPosition => start;
    public IDirectPosition MidPoint => mid;
    public IDirectPosition EndPosition => end;
    internal override DirectPositionImpl End => end;
    internal override string Wkt => "CIRCULARARCSEGMENT (" + mid.Wkt + ", " + end.Wkt + ")";

    /// <summary>The three positions, plus each point where the arc reaches the left, right, top or bottom of its circle.</summary>
    internal override void Extend(EnvelopeImp e)
    {
        e.Add(start); e.Add(mid); e.Add(end);
        double x1 = start.X, y1 = start.Y, x2 = mid.X, y2 = mid.Y, x3 = end.X, y3 = end.Y;
        double d = 2 * (x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2));
        if (Math.Abs(d) < 1e-12) return;   // collinear: a straight segment
        double s1 = x1 * x1 + y1 * y1, s2 = x2 * x2 + y2 * y2, s3 = x3 * x3 + y3 * y3;
        double cx = (s1 * (y2 - y3) + s2 * (y3 - y1) + s3 * (y1 - y2)) / d, cy = (s1 * (x3 - x2) + s2 * (x1 - x3) + s3 * (x2 - x1)) / d;
        double r = Math.Sqrt((x1 - cx) * (x1 - cx) + (y1 - cy) * (y1 - cy));
        double a1 = Math.Atan2(y1 - cy, x1 - cx), a3 = Math.Atan2(y3 - cy, x3 - cx);
        bool ccw = d > 0;   // d is twice the signed area of start, mid, end
        double sweep = Turn(ccw ? a3 - a1 : a1 - a3);
        if (sweep == 0) sweep = 2 * Math.PI;   // start equals end: a full circle
        double[] dx = { r, 0, -r, 0 }, dy = { 0, r, 0, -r };
        for (int k = 0; k < 4; k++)
            if (Turn(ccw ? k * Math.PI / 2 - a1 : a1 - k * Math.PI / 2) <= sweep) e.Add(cx + dx[k], cy + dy[k]);
    }

    private static double Turn(double a) => (a % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
}

internal sealed class LineSegmentImp(DirectPositionImpl[] points, int dim) : ICurveSegmentAbstractImp(dim), ILineStringSegment
{
    // points[0] is the end of the segment before.
    public override GeometryComponentType DerivedType => GeometryComponentType_LineStringSegment;
    public int Count => points.Length;
    public IDirectPosition this[int index] => points[index];
    internal override DirectPositionImpl End => points[points.Length - 1];
    internal override void Extend(EnvelopeImp e) { foreach (var p in points) e.Add(p); }
    internal override string Wkt => "LINESTRINGSEGMENT " + Fgf.List(points.Skip(1), p => p.Wkt);
}

internal sealed class LinearRingImp(DirectPositionImpl[] points) : IRingAbstractImp, ILinearRing
{
    public int Count => points.Length;
    public IDirectPosition this[int index] => points[index];
    internal override void Extend(EnvelopeImp e) { foreach (var p in points) e.Add(p); }
    internal override string Wkt => Fgf.List(points, p => p.Wkt);
}

internal sealed class CurveRingImp(DirectPositionImpl start, ICurveSegmentAbstractImp[] segments) : IRingAbstractImp, IRing
{
    public CurveSegmentCollection CurveSegments => new CurveSegmentCollection(segments);
    internal override void Extend(EnvelopeImp e) { e.Add(start); foreach (var s in segments) s.Extend(e); }
    internal override string Wkt => "(" + start.Wkt + " " + Fgf.List(segments, s => s.Wkt) + ")";
}

internal sealed class EnvelopeImp : IEnvelope
{
    private double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
    private double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

    internal bool IsEmpty => minX > maxX;
    public double MinX => IsEmpty ? 0 : minX;
    public double MinY => IsEmpty ? 0 : minY;
    public double MaxX => IsEmpty ? 0 : maxX;
    public double MaxY => IsEmpty ? 0 : maxY;
    public double MinZ => minZ > maxZ ? 0 : minZ;
    public double MaxZ => minZ > maxZ ? 0 : maxZ;

    internal void Add(double x, double y) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y); }

    private void AddZ(double min, double max) { minZ = Math.Min(minZ, min); maxZ = Math.Max(maxZ, max); }

    internal void Add(DirectPositionImpl p)
    {
        Add(p.X, p.Y);
        if ((p.Dimensionality & 1) != 0) AddZ(p.Z, p.Z);
    }

    internal void Add(IEnvelope e)
    {
        if (!(e is EnvelopeImp o) || o.IsEmpty) return;
        Add(o.minX, o.minY); Add(o.maxX, o.maxY); AddZ(o.minZ, o.maxZ);
    }
}

/// <summary>Common part of every geometry: type, dimensionality, envelope and text.</summary>
internal abstract class GeomImp(GeometryType type, int dimensionality) : IGeometry
{
    private EnvelopeImp envelope;
    public GeometryType DerivedType => type;
    public int Dimensionality => dimensionality;

    public IEnvelope Envelope
    {
        get
        {
            if (envelope == null) { var e = new EnvelopeImp(); Extend(e); envelope = e; }
            return envelope;
        }
    }

    public string Text => (type == GeometryType_MultiGeometry ? "GEOMETRYCOLLECTION"
        : type.ToString().Substring("GeometryType_".Length).ToUpperInvariant() + new[] { "", " XYZ", " XYM", " XYZM" }[dimensionality]) + " " + Wkt;

    internal abstract void Extend(EnvelopeImp e);
    /// <summary>The text after the type tag.</summary>
    internal abstract string Wkt { get; }
}

internal sealed class PointImp(DirectPositionImpl position) : GeomImp(GeometryType_Point, position.Dimensionality), IPoint
{
    public IDirectPosition Position => position;
    internal override void Extend(EnvelopeImp e) { e.Add(position); }
    internal override string Wkt => "(" + position.Wkt + ")";
}

internal sealed class LineStringImp(DirectPositionImpl[] points, int dim) : GeomImp(GeometryType_LineString, dim), ILineString
{
    public DirectPositionCollection Positions => new DirectPositionCollection(points);
    internal override void Extend(EnvelopeImp e) { foreach (var p in points) e.Add(p); }
    internal override string Wkt => Fgf.List(points, p => p.Wkt);
}

/// <summary>Polygon and curve polygon: the exterior ring first, then the holes.</summary>
internal abstract class PolygonBase<TRing>(GeometryType type, TRing[] rings, int dim) : GeomImp(type, dim) where TRing : IRingAbstractImp
{
    public TRing ExteriorRing => rings.Length > 0 ? rings[0] : null;
    public int InteriorRingCount => Math.Max(0, rings.Length - 1);
    protected TRing Hole(int index) => rings[index + 1];
    internal override void Extend(EnvelopeImp e) { foreach (var r in rings) r.Extend(e); }
    internal override string Wkt => Fgf.List(rings, r => r.Wkt);
}

internal sealed class PolygonImp(LinearRingImp[] rings, int dim) : PolygonBase<LinearRingImp>(GeometryType_Polygon, rings, dim), IPolygon
{
    ILinearRing IPolygon.ExteriorRing => ExteriorRing;
    public ILinearRing GetInteriorRing(int index) => Hole(index);
}

internal sealed class CurvePolygonImp(CurveRingImp[] rings, int dim) : PolygonBase<CurveRingImp>(GeometryType_CurvePolygon, rings, dim), ICurvePolygon
{
    IRing ICurvePolygon.ExteriorRing => ExteriorRing;
    public IRing get_InteriorRing(int index) => Hole(index);
}

internal sealed class CurveStringImp(DirectPositionImpl start, ICurveSegmentAbstractImp[] segments, int dim) : GeomImp(GeometryType_CurveString, dim), ICurveString
{
    public CurveSegmentCollection CurveSegments => new CurveSegmentCollection(segments);
    internal override void Extend(EnvelopeImp e) { e.Add(start); foreach (var s in segments) s.Extend(e); }
    internal override string Wkt => "(" + start.Wkt + " " + Fgf.List(segments, s => s.Wkt) + ")";
}

/// <summary>Every multi geometry: a list of whole member geometries of type T.</summary>
internal abstract class MultiImp<T>(GeometryType type, GeomImp[] members) : GeomImp(type, members.Length > 0 ? members[0].Dimensionality : 0)
{
    public int Count => members.Length;
    public T this[int index] => (T)(object)members[index];
    internal override void Extend(EnvelopeImp e) { foreach (var m in members) e.Add(m.Envelope); }
    internal override string Wkt => members.Length == 0 ? "EMPTY" : Fgf.List(members, m =>
        DerivedType == GeometryType_MultiGeometry ? m.Text : DerivedType == GeometryType_MultiPoint ? m.Wkt.Substring(1, m.Wkt.Length - 2) : m.Wkt);
}

internal sealed class MultiPointImp(GeomImp[] m) : MultiImp<IPoint>(GeometryType_MultiPoint, m), IMultiPoint { }
internal sealed class MultiLineStringImp(GeomImp[] m) : MultiImp<ILineString>(GeometryType_MultiLineString, m), IMultiLineString { }
internal sealed class MultiPolygonImp(GeomImp[] m) : MultiImp<IPolygon>(GeometryType_MultiPolygon, m), IMultiPolygon { }
internal sealed class MultiCurveStringImp(GeomImp[] m) : MultiImp<ICurveString>(GeometryType_MultiCurveString, m), IMultiCurveString { }
internal sealed class MultiCurvePolygonImp(GeomImp[] m) : MultiImp<ICurvePolygon>(GeometryType_MultiCurvePolygon, m), IMultiCurvePolygon { }
internal sealed class MultiGeometryImp(GeomImp[] m) : MultiImp<IGeometry>(GeometryType_MultiGeometry, m), IMultiGeometry { }

/// <summary>Makes geometries from FGF bytes and from positions.</summary>
public class FgfGeometryFactory : Runtime.Disposable
{
    /// <summary>
    /// This stub offers only FGF reading and point creation. FDO's FgfGeometryFactory also builds
    /// every other geometry type from positions and writes geometries back to FGF, and none of that
    /// exists here.
    /// </summary>
    public IGeometry CreateGeometryFromFgf(byte[] fgf) => Fgf.Read(fgf);

    /// <summary>
    /// The M flag is masked off and M is set to 0, so an XYM position (3 = Z|M) gives an XYZ point
    /// and an XYM one (2) gives an XY point. FDO's factory keeps the position's full
    /// dimensionality, including the measure.
    /// </summary>
    public IPoint CreatePoint(IDirectPosition position) =>
        new PointImp(new DirectPositionImpl(position.X, position.Y, position.Z, 0, position.Dimensionality & Dimensionality.Dimensionality_Z));
}

/// <summary>FGF reading and writing.</summary>
internal static class Fgf
{
    internal static GeomImp Read(byte[] data)
    {
        if (data == null || data.Length < 8) throw Bad("no data");
        try
        {
            using (var r = new BinaryReader(new MemoryStream(data))) return ReadGeometry(r);
        }
        catch (EndOfStreamException) { throw Bad("the data ends early"); }
    }

    private static FdoException Bad(string why) => new FdoException("Invalid FGF geometry: " + why);

    private static GeomImp ReadGeometry(BinaryReader r)
    {
        var type = (GeometryType)r.ReadInt32();
        if (type == GeometryType_Point) return new PointImp(Position(r, Dim(r)));
        if (type == GeometryType_LineString) { int d = Dim(r); return new LineStringImp(Positions(r, d, Count(r)), d); }
        if (type == GeometryType_Polygon)
        {
            int d = Dim(r);
            var rings = new LinearRingImp[Count(r)];
            for (int i = 0; i < rings.Length; i++) rings[i] = new LinearRingImp(Positions(r, d, Count(r)));
            return new PolygonImp(rings, d);
        }
        if (type == GeometryType_CurveString) { int d = Dim(r); var start = Position(r, d); return new CurveStringImp(start, Segments(r, d, start), d); }
        if (type == GeometryType_CurvePolygon)
        {
            int d = Dim(r);
            var rings = new CurveRingImp[Count(r)];
            for (int i = 0; i < rings.Length; i++) { var start = Position(r, d); rings[i] = new CurveRingImp(start, Segments(r, d, start)); }
            return new CurvePolygonImp(rings, d);
        }
        // A typed multi geometry holds one kind only: MultiPoint 4 holds Point 1 ... MultiCurvePolygon 13 holds CurvePolygon 11.
        int kind = type >= GeometryType_MultiCurveString ? (int)type - 2 : (int)type - 3;
        if (type < GeometryType_MultiPoint || type > GeometryType_MultiCurvePolygon || type > GeometryType_MultiGeometry && type < GeometryType_MultiCurveString)
            throw Bad("unknown geometry type " + (int)type);
        var members = new GeomImp[Count(r)];
        for (int i = 0; i < members.Length; i++)
            if ((members[i] = ReadGeometry(r)).DerivedType != (GeometryType)kind && type != GeometryType_MultiGeometry)
                throw Bad(members[i].DerivedType + " inside " + type);
        switch (type)
        {
            case GeometryType_MultiPoint: return new MultiPointImp(members);
            case GeometryType_MultiLineString: return new MultiLineStringImp(members);
            case GeometryType_MultiPolygon: return new MultiPolygonImp(members);
            case GeometryType_MultiCurveString: return new MultiCurveStringImp(members);
            case GeometryType_MultiCurvePolygon: return new MultiCurvePolygonImp(members);
            default: return new MultiGeometryImp(members);
        }
    }

    private static int Dim(BinaryReader r)
    {
        int d = r.ReadInt32();
        return d >= 0 && d <= 3 ? d : throw Bad("dimensionality " + d);
    }

    private static int Count(BinaryReader r)
    {
        int n = r.ReadInt32();
        return n >= 0 && n <= r.BaseStream.Length - r.BaseStream.Position ? n : throw Bad("count " + n);
    }

    private static DirectPositionImpl Position(BinaryReader r, int d)
    {
        double x = r.ReadDouble(), y = r.ReadDouble(), z = (d & 1) != 0 ? r.ReadDouble() : 0, m = (d & 2) != 0 ? r.ReadDouble() : 0;
        return new DirectPositionImpl(x, y, z, m, d);
    }

    private static DirectPositionImpl[] Positions(BinaryReader r, int d, int count, DirectPositionImpl first = null)
    {
        var points = new List<DirectPositionImpl>();
        if (first != null) points.Add(first);
        for (int i = 0; i < count; i++) points.Add(Position(r, d));
        return points.ToArray();
    }

    private static ICurveSegmentAbstractImp[] Segments(BinaryReader r, int d, DirectPositionImpl start)
    {
        var segments = new ICurveSegmentAbstractImp[Count(r)];
        for (int i = 0; i < segments.Length; i++)
        {
            var kind = (GeometryComponentType)r.ReadInt32();
            if (kind == GeometryComponentType_CircularArcSegment) segments[i] = new ICircularArcSegmentImp(start, Position(r, d), Position(r, d), d);
            else if (kind == GeometryComponentType_LineStringSegment) segments[i] = new LineSegmentImp(Positions(r, d, Count(r), start), d);
            else throw Bad("unknown curve segment type " + (int)kind);
            start = segments[i].End;
        }
        return segments;
    }

    /// <summary>FGF of the XY polygon that is the given envelope.</summary>
    internal static byte[] Box(IEnvelope e)
    {
        var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms))
        {
            foreach (int n in new[] { (int)GeometryType_Polygon, Dimensionality.Dimensionality_XY, 1, 5 }) w.Write(n);
            foreach (var v in new[] { e.MinX, e.MinY, e.MaxX, e.MinY, e.MaxX, e.MaxY, e.MinX, e.MaxY, e.MinX, e.MinY }) w.Write(v);
        }
        return ms.ToArray();
    }

    internal static string Num(double v) => v.ToString("R", CultureInfo.InvariantCulture);

    internal static string List<T>(IEnumerable<T> items, Func<T, string> wkt) => "(" + string.Join(", ", items.Select(wkt)) + ")";
}
