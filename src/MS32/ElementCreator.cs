/*
 * Turns FDO geometries into MicroStation elements for one map layer at a time, using the COM
 * interop application and, for polygons with holes, two native element-descriptor calls. Initiate
 * must run first: it stores the output model and layer in static fields and builds a template
 * element whose symbology every line, shape, arc and text created later copies. CreateElement
 * checks that state, switches on the geometry's derived type and hands off to a per-type builder;
 * collection types recurse into the single-type builders and group the results into an unnamed
 * cell. Coordinates pass through the DgnHelper MU2UOR conversions before any element is made. Most
 * builders catch their own exceptions, report them through DgnHelper.ShowMessage and return null.
 */
using System;
using System.Collections;
using System.Linq;

using Bentley.MicroStation.InteropServices;

using FDOAddIn.Common;

using System.Runtime.InteropServices;       // for call of mdlElmdscr_initOrAddToChain() which is defined out of com.
using OSGeo.FDO.Geometry;

namespace FDOAddIn.MS32
{
	/// <summary>
	/// Holds no instance state; every member is static, so the layer, model and template set by the
	/// last Initiate call apply to every element created until Initiate is called again.
	/// </summary>
	public class ElementCreator
	{
        /// <summary>
        /// COM application object used for every point, matrix and element factory call in this
        /// class.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
        /// <summary>
        /// Template set by Initiate; Create*Element1 and CreateTextElement1 calls pass it in, so
        /// the results take the layer's symbology.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element createElementTemplate = null;
        /// <summary>
        /// Layer whose PointType, FillType, Symbol, SymbolScale and TextInfo choose how points,
        /// fills, symbols and text are built.
        /// </summary>
        private static MapLayer currentMapLayer = null;
        /// <summary>
        /// Model that cell and text elements are added to as they are created; the other builders
        /// return elements without adding them here.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.ModelReference outputModel = null;

        #region DLL_Calls
        /// <summary>
        /// Element descriptors cross this boundary as int values taken from MdlElementDescrP; the
        /// ref int parameters are chain heads or outputs that the native code fills in.
        /// </summary>
        [DllImport("stdmdlbltin.dll")]
        private static extern void mdlElmdscr_initOrAddToChain(ref int edPP, int newElem);

        /*
            mdlElmdscr_createShapeWithHoles

            Summary:
            This functions allows you pass two ElementDescrs , the solidEdP parameter contains the outer most part of the shape, the holeEdP parameter contains any number of hole shapes. So if you are trying to create a complex shape with holes then these functions are effective, they will modify solidEdP so that it is a complex shape.


            Param outEdPP: IN: if input edP is not NULL, it is first freed and discarded. If there were errors in the shape, the function will return error and outEdPP will be set to NULL. OUT: This is where the output complex shape will be.
            Param solidEdP: IN: The outer shape of the complex shape 
            Param holeEdP: IN: usually on a mdlElmdscr_initOrAddToChain are being added to form a chain of holeEdPs, this function will modify the chain to so that each hole element has a vertex back to the solidEdP.

            Return value:
            Returns SUCCESS if successful. 

            See Also:
            mdlElmdscr_initOrAddToChain
        */
        [DllImport("stdmdlbltin.dll")]
        private static extern int mdlElmdscr_createShapeWithHoles(ref int outEdPP, int solidEdP, int holeEdP);
        #endregion

        /// <summary>
        /// Initiates the static parameters etc. for element creator class. 
        /// </summary>
        /// <param name="outputModel"></param>
        /// <param name="mapLayer"></param>
        public static void Initiate(Bentley.Interop.MicroStationDGN.ModelReference outputModel, MapLayer mapLayer)
        {
            // Five vertices with the last equal to the first close a 10 by 10 square, so the
            // template is a valid shape; only its symbology matters to later calls.
            Bentley.Interop.MicroStationDGN.Point3d[] vertices = new Bentley.Interop.MicroStationDGN.Point3d[5];

            vertices[0] = app.Point3dFromXYZ(0.0, 0.0, 0.0);
            vertices[1] = app.Point3dFromXYZ(0.0, 10.0, 0.0);
            vertices[2] = app.Point3dFromXYZ(10.0, 10.0, 0.0);
            vertices[3] = app.Point3dFromXYZ(10.0, 0.0, 0.0);
            vertices[4] = app.Point3dFromXYZ(0.0, 0.0, 0.0);

            createElementTemplate = app.CreateShapeElement1(null, vertices, Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeNotFilled);
            // SetSymbology writes the layer's symbology onto the template through the ref
            // parameter before it is stored.
            DgnHelper.SetSymbology(ref createElementTemplate, mapLayer);

            // Assigned through the class name because the parameter has the same name as the
            // static field.
            ElementCreator.outputModel = outputModel;
            ElementCreator.currentMapLayer = mapLayer;
        }

        /// <summary>
        /// Returns one element for the given geometry, or null when the type is not one of the
        /// eleven handled below or when the chosen builder caught an error; rotation is used only
        /// by the point path.
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.Element CreateElement(IGeometry geometry, string attributeValue, double rotation)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            // The three static fields are set together by Initiate, so any being null means it has
            // not been called yet.
            if(currentMapLayer == null || createElementTemplate == null || outputModel == null) 
            {
                throw new Exception("Initiate() must be called prior to calling CreateElement()");
            }

            // A non-empty attribute value replaces any geometry with the centre point of its
            // envelope, so it always takes the Point case below and can become a text label.
            if(attributeValue != null && attributeValue.Length > 0)
            {
                geometry = GetPointFromGeometry(geometry);
            }

            // Each case casts to the matching FDO interface; MultiGeometry calls back into
            // CreateElement for each member, so nested collections become nested cells.
            switch (geometry.DerivedType)
            {
                case OSGeo.FDO.Common.GeometryType.GeometryType_Point:
                    element = CreatePointElement((IPoint)geometry, attributeValue, rotation);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_LineString:
                    element = CreateLineStringElement((ILineString)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_Polygon:
                    element = CreateShapeElement((IPolygon)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiPoint:
                    element = CreateMultiPointElement((IMultiPoint)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiLineString:
                    element = CreateMultiLineStringElement((IMultiLineString)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiPolygon:
                    element = CreateMultiShapeElement((IMultiPolygon)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_CurveString:
                    element = CreateComplexChainElement((ICurveString)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_CurvePolygon:
                    element = CreateComplexShapeElement((ICurvePolygon)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiCurveString:
                    element = CreateMultiCurveStringElement((IMultiCurveString)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiCurvePolygon:
                    element = CreateMultiCurvePolygonElement((IMultiCurvePolygon)geometry);
                    break;

                case OSGeo.FDO.Common.GeometryType.GeometryType_MultiGeometry:
                    element = CreateMultiGeometryElement((IMultiGeometry)geometry);
                    break;

            }

            return element;
        }

        #region Create_Element_From_Geometry
        
        /// <summary>
        /// Builds a text label, a placed symbol cell or a zero-length line depending on the layer's
        /// PointType; a Text layer with no attribute value matches no branch and returns null.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreatePointElement(IPoint geometry, string attributeValue = null, double rotation = 0)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                Bentley.Interop.MicroStationDGN.Point3d[] vertices = new Bentley.Interop.MicroStationDGN.Point3d[2];

                // Create single point element
                if (geometry.Position.Dimensionality == OSGeo.FDO.Common.Dimensionality.Dimensionality_XY)
                    vertices[0] = app.Point3dFromXYZ(geometry.Position.X, geometry.Position.Y, 0);
                else
                    vertices[0] = app.Point3dFromXYZ(geometry.Position.X, geometry.Position.Y, geometry.Position.Z);
                // Conversion is applied after the point is built, so XY input keeps Z 0 only if
                // MU2UOR maps 0 to 0.
                vertices[0].X = DgnHelper.MU2UOR_X(vertices[0].X);
                vertices[0].Y = DgnHelper.MU2UOR_Y(vertices[0].Y);
                vertices[0].Z = DgnHelper.MU2UOR(vertices[0].Z);

                // Add some padding so MicroStation places this data if the model's fence is active
                vertices[1] = vertices[0];

                // Text needs both a Text layer and a non-empty value; the text and cell builders
                // also add their element to outputModel.
                if (currentMapLayer.PointType == MapPointType.Text && attributeValue != null && attributeValue.Length > 0)
                {
                    element = CreateTextElement(vertices[0], attributeValue, rotation);
                }
                else if (currentMapLayer.PointType == MapPointType.Symbol)
                {
                    element = CreateCellElement(vertices[0], rotation);
                }
                else if (currentMapLayer.PointType == MapPointType.Point)
                {

                    // Both vertices are the same point, so this line has zero length and marks a
                    // single location.
                    element = app.CreateLineElement1(createElementTemplate, vertices);
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreatePointElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Converts one line-string segment of a curve into a single line element; used for the
        /// straight parts of complex chains and shapes.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateLineElement(ILineStringSegment geometry)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                // Size comes from the segment's point count, so no split at the 5000-vertex limit
                // happens on this path.
                Bentley.Interop.MicroStationDGN.Point3d[] vertices = new Bentley.Interop.MicroStationDGN.Point3d[geometry.Count];
                int i;

                for (i = 0; i < geometry.Count; i++)
                {
                    // Dimensionality is read from the segment as a whole, so all vertices share
                    // the same rule: Z is 0 for XY data, otherwise converted.
                    if (geometry.Dimensionality == OSGeo.FDO.Common.Dimensionality.Dimensionality_XY)
                        vertices[i] = app.Point3dFromXYZ(DgnHelper.MU2UOR_X(geometry[i].X), DgnHelper.MU2UOR_Y(geometry[i].Y), 0);
                    else
                        vertices[i] = app.Point3dFromXYZ(DgnHelper.MU2UOR_X(geometry[i].X), DgnHelper.MU2UOR_Y(geometry[i].Y), DgnHelper.MU2UOR(geometry[i].Z));
                }

                element = app.CreateLineElement1(createElementTemplate, vertices);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateLineElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Chooses between one line element and a complex string depending on the vertex count.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateLineStringElement(ILineString geometry)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                // The limit is compared with the raw position count: 4999 positions make one line
                // element, 5000 or more go to the chain builder.
                int MaxMicroStationVertices = 5000;

                // Create line string element
                int actualCount = geometry.Positions.Count;
                Bentley.Interop.MicroStationDGN.Point3d[] vertices = null;
                // CreatePointArray converts every position and sets Z to 0 for XY positions, so
                // vertices is already in model coordinates.
                CreatePointArray(geometry.Positions, out vertices);

                // microstation seems to support a max of ? vertices, so if we have too many we 
                // need to split it into multiple elements and use complex string
                if (actualCount < MaxMicroStationVertices)
                {
                    element = app.CreateLineElement1(createElementTemplate, vertices);
                }
                else
                {
                    // element is null on entry and is replaced by the complex string built from
                    // 5000-vertex pieces.
                    CreateComplexChainFromPoints(ref element, vertices);
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateLineStringElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Builds a shape from a polygon's straight-edged rings; with interior rings the outer
        /// shape and the holes are merged by the native call into one shape with holes.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateShapeElement(IPolygon geometry)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                ILinearRing geometryRing = geometry.ExteriorRing;
                // Slot 0 holds the outer shape and slot i + 1 holds interior ring i, so the array
                // length is InteriorRingCount + 1.
                Bentley.Interop.MicroStationDGN.Element[] polygonElement = new Bentley.Interop.MicroStationDGN.Element[geometry.InteriorRingCount + 1];
                Bentley.Interop.MicroStationDGN.MsdFillMode fillMode;

                // Opaque and Outline map to filled and outlined; any other FillType gives an
                // unfilled shape. Only the outer shape uses this mode, holes are always unfilled.
                switch (currentMapLayer.FillType)
                {
                    case Common.FillType.Opaque:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeFilled;
                        break;

                    case Common.FillType.Outline:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeOutlined;
                        break;

                    default:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeNotFilled;
                        break;
                }


                // Create main polygon
                polygonElement[0] = CreateSingleShapeElement((IRingAbstractImp)geometryRing, fillMode, false);

                if (geometry.InteriorRingCount > 0)
                {
                    // A chain head of 0 makes the first initOrAddToChain call start a new chain;
                    // later calls append to it.
                    int elemChainStart = 0;
                    int outputElemPtr = 0;

                    // Form chain of holes
                    for (int i = 0; i < geometry.InteriorRingCount; i++)
                    {
                        // Passing false makes CreateSingleShapeElement read the ring as a linear
                        // ring of points rather than as curve segments.
                        Bentley.Interop.MicroStationDGN.Element innerPolygon = CreateSingleShapeElement((IRingAbstractImp)geometry.GetInteriorRing(i), Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeNotFilled, false);
                        // Save array of polygon elements for later deletion
                        polygonElement[i + 1] = innerPolygon;

                        // MdlElementDescrP(true) gives the native descriptor of the hole shape,
                        // which is linked onto the chain headed by elemChainStart.
                        mdlElmdscr_initOrAddToChain(ref elemChainStart, innerPolygon.MdlElementDescrP(true));
                    }

                    // Pass main shape and hole chain to MicroStation API
                    if (mdlElmdscr_createShapeWithHoles(ref outputElemPtr, polygonElement[0].MdlElementDescrP(true), elemChainStart) == 0)
                    {
                        // Reached only when the native call returns 0, its success value; on any
                        // other return element stays null.
                        element = app.MdlCreateElementFromElementDescrP(outputElemPtr);
                    }
                }
                else
                {
                    // With no holes the outer shape is returned as built, with no native call.
                    element = polygonElement[0];
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateShapeElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// A curve string becomes a complex string of arcs and lines, or the single element itself
        /// when it has one segment.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateComplexChainElement(ICurveString curveString)
        {
            return CreateComplexChain(curveString.CurveSegments);
        }

        /// <summary>
        /// Same outline as CreateShapeElement, but rings are read as curve segments, so the outer
        /// boundary and holes may mix arcs and lines.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateComplexShapeElement(ICurvePolygon curvePolygon)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                // Kept as IRing and cast to IRingAbstractImp below; CreateSingleShapeElement casts
                // it back to IRing because containCurves defaults to true.
                IRing geometryRing = curvePolygon.ExteriorRing;
                Bentley.Interop.MicroStationDGN.Element[] polygonElement = new Bentley.Interop.MicroStationDGN.Element[curvePolygon.InteriorRingCount + 1];
                Bentley.Interop.MicroStationDGN.MsdFillMode fillMode;

                switch (currentMapLayer.FillType)
                {
                    case Common.FillType.Opaque:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeFilled;
                        break;

                    case Common.FillType.Outline:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeOutlined;
                        break;

                    default:
                        fillMode = Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeNotFilled;
                        break;
                }


                // Create main polygon
                polygonElement[0] = CreateSingleShapeElement((IRingAbstractImp)geometryRing, fillMode);

                // Holes are chained and merged exactly as in CreateShapeElement: the head starts
                // at 0 and a native return of 0 means the combined shape can be wrapped.
                if (curvePolygon.InteriorRingCount > 0)
                {
                    int elemChainStart = 0;
                    int outputElemPtr = 0;

                    // Form chain of holes
                    for (int i = 0; i < curvePolygon.InteriorRingCount; i++)
                    {
                        // Each hole is built through the curve-segment path with no fill, whatever
                        // the layer's fill type.
                        Bentley.Interop.MicroStationDGN.Element innerPolygon = CreateSingleShapeElement((IRingAbstractImp)curvePolygon.get_InteriorRing(i), Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeNotFilled);
                        // Save array of polygon elements for later deletion
                        polygonElement[i + 1] = innerPolygon;

                        mdlElmdscr_initOrAddToChain(ref elemChainStart, innerPolygon.MdlElementDescrP(true));
                    }

                    // Pass main shape and hole chain to MicroStation API
                    if (mdlElmdscr_createShapeWithHoles(ref outputElemPtr, polygonElement[0].MdlElementDescrP(true), elemChainStart) == 0)
                    {
                        // The descriptor filled in by the native call is wrapped as a COM element;
                        // a nonzero return leaves element null.
                        element = app.MdlCreateElementFromElementDescrP(outputElemPtr);
                    }
                }
                else
                {
                    element = polygonElement[0];
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateComplexShapeElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Builds a three-point arc from the segment's start, mid and end positions, each converted
        /// like line vertices.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateArcElement(ICircularArcSegmentImp arc)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Point3d beginPt = new Bentley.Interop.MicroStationDGN.Point3d();
            Bentley.Interop.MicroStationDGN.Point3d midPt = new Bentley.Interop.MicroStationDGN.Point3d();
            Bentley.Interop.MicroStationDGN.Point3d endPt = new Bentley.Interop.MicroStationDGN.Point3d();
            try
            {
                // temp carries the Z for each point in turn: 0 for XY arcs, otherwise the
                // converted Z of that point.
                double temp = 0.0;

                // point 1
                temp = (arc.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : DgnHelper.MU2UOR(arc.StartPosition.Z);
                beginPt = app.Point3dFromXYZ(DgnHelper.MU2UOR_X(arc.StartPosition.X), DgnHelper.MU2UOR_Y(arc.StartPosition.Y), temp);

                // point 2
                temp = (arc.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : DgnHelper.MU2UOR(arc.MidPoint.Z);
                midPt = app.Point3dFromXYZ(DgnHelper.MU2UOR_X(arc.MidPoint.X), DgnHelper.MU2UOR_Y(arc.MidPoint.Y), temp);

                // point 3
                temp = (arc.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : DgnHelper.MU2UOR(arc.EndPosition.Z);
                endPt = app.Point3dFromXYZ(DgnHelper.MU2UOR_X(arc.EndPosition.X), DgnHelper.MU2UOR_Y(arc.EndPosition.Y), temp);

                // CreateArcElement3 takes the points by ref and uses the template's symbology for
                // the arc.
                element = app.CreateArcElement3(createElementTemplate, ref beginPt, ref midPt, ref endPt);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateArcElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Each point becomes its own element through CreatePointElement with no attribute value,
        /// so a Text layer yields null members; the results are grouped into one cell.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiPointElement(IMultiPoint geometry, double rotation = 0)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[geometry.Count];
            try
            {
                for (int i = 0; i < geometry.Count; i++)
                {
                    elementArray[i] = CreatePointElement(geometry[i], null, rotation);
                }

                // Range is the envelope's size per axis as read from the geometry, e.g. MinX 100
                // and MaxX 250 give X 150; Z is 0 for XY data.
                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = geometry.Envelope.MaxX - geometry.Envelope.MinX;
                range.Y = geometry.Envelope.MaxY - geometry.Envelope.MinY;
                range.Z = (geometry.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : geometry.Envelope.MaxZ - geometry.Envelope.MinZ;

                // The cell is created with an empty name from the member array and the range.
                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiLineStringElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Each line string is built by CreateLineStringElement, so members with 5000 or more
        /// vertices become complex strings inside the cell.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiLineStringElement(IMultiLineString geometry)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[geometry.Count];
            try
            {
                for (int i = 0; i < geometry.Count; i++)
                {
                    elementArray[i] = CreateLineStringElement(geometry[i]);
                }

                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = geometry.Envelope.MaxX - geometry.Envelope.MinX;
                range.Y = geometry.Envelope.MaxY - geometry.Envelope.MinY;
                range.Z = (geometry.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : geometry.Envelope.MaxZ - geometry.Envelope.MinZ;

                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiLineStringElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Each polygon goes through CreateShapeElement, so holes and fill mode are handled per
        /// member before grouping into a cell.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiShapeElement(IMultiPolygon multiPolygon)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[multiPolygon.Count];
            try
            {
                for (int i = 0; i < multiPolygon.Count; i++)
                {
                    elementArray[i] = CreateShapeElement(multiPolygon[i]);
                }

                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = multiPolygon.Envelope.MaxX - multiPolygon.Envelope.MinX;
                range.Y = multiPolygon.Envelope.MaxY - multiPolygon.Envelope.MinY;
                range.Z = (multiPolygon.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : multiPolygon.Envelope.MaxZ - multiPolygon.Envelope.MinZ;

                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiShapeElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Each curve string becomes a complex string, or a single arc or line when it has one
        /// segment, and all are grouped into a cell.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiCurveStringElement(IMultiCurveString multiCurveString)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[multiCurveString.Count];
            try
            {
                for (int i = 0; i < multiCurveString.Count; i++)
                {
                    elementArray[i] = CreateComplexChainElement(multiCurveString[i]);
                }

                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = multiCurveString.Envelope.MaxX - multiCurveString.Envelope.MinX;
                range.Y = multiCurveString.Envelope.MaxY - multiCurveString.Envelope.MinY;
                range.Z = (multiCurveString.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : multiCurveString.Envelope.MaxZ - multiCurveString.Envelope.MinZ;

                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiCurveStringElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Each curve polygon is built by CreateComplexShapeElement, holes included, and the shapes
        /// are grouped into one cell.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiCurvePolygonElement(IMultiCurvePolygon multiCurvePolygon)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[multiCurvePolygon.Count];
            try
            {
                for (int i = 0; i < multiCurvePolygon.Count; i++)
                {
                    elementArray[i] = CreateComplexShapeElement(multiCurvePolygon[i]);
                }

                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = multiCurvePolygon.Envelope.MaxX - multiCurvePolygon.Envelope.MinX;
                range.Y = multiCurvePolygon.Envelope.MaxY - multiCurvePolygon.Envelope.MinY;
                range.Z = (multiCurvePolygon.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : multiCurvePolygon.Envelope.MaxZ - multiCurvePolygon.Envelope.MinZ;

                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiCurvePolygonElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Handles collections of mixed types by sending each member back through CreateElement.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateMultiGeometryElement(IMultiGeometry multiGeometry)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            Bentley.Interop.MicroStationDGN.Element[] elementArray = new Bentley.Interop.MicroStationDGN.Element[multiGeometry.Count];
            try
            {
                for (int i = 0; i < multiGeometry.Count; i++)
                {
                    // Passing a null attribute keeps members at their own geometry instead of
                    // collapsing them to a centre point; rotation is 0 for every member.
                    elementArray[i] = CreateElement(multiGeometry[i], null, 0);
                }

                Bentley.Interop.MicroStationDGN.Point3d range = new Bentley.Interop.MicroStationDGN.Point3d();
                range.X = multiGeometry.Envelope.MaxX - multiGeometry.Envelope.MinX;
                range.Y = multiGeometry.Envelope.MaxY - multiGeometry.Envelope.MinY;
                range.Z = (multiGeometry.Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : multiGeometry.Envelope.MaxZ - multiGeometry.Envelope.MinZ;

                element = app.CreateCellElement1(string.Empty, ref elementArray, ref range, false);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateMultiGeometryElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Places the layer's named symbol cell at the point, rotated about Z and scaled, and adds
        /// it to outputModel.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateCellElement(Bentley.Interop.MicroStationDGN.Point3d pnt, double rotation)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                // rotation is passed as given to the Z-axis rotation; no readable-angle adjustment
                // is applied here, unlike text.
                Bentley.Interop.MicroStationDGN.Matrix3d matrix = app.Matrix3dFromAxisAndRotationAngle(Bentley.Interop.MicroStationDGN.MsdAxisIndex.msdAxisIndexZ, rotation);
                // SymbolScale is used on all three axes, so the symbol is scaled evenly: a
                // SymbolScale of 2 gives scale (2, 2, 2).
                Bentley.Interop.MicroStationDGN.Point3d scale = app.Point3dFromXYZ(currentMapLayer.SymbolScale, currentMapLayer.SymbolScale, currentMapLayer.SymbolScale);
                // The cell is found by the name in currentMapLayer.Symbol; on failure the catch
                // below shows that name with the error.
                element = app.CreateCellElement2(currentMapLayer.Symbol, ref pnt, ref scale, true, ref matrix);
                // Add to ModelRef
                outputModel.AddElement(element);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateCellElement <" + currentMapLayer.Symbol + ">: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Has no try/catch of its own, so any exception reaches the catch in CreatePointElement,
        /// which then returns null.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.TextElement CreateTextElement(Bentley.Interop.MicroStationDGN.Point3d pnt, string text, double rotation)
        {
            Bentley.Interop.MicroStationDGN.TextElement textElement = null;

            // Identity is used for a rotation of exactly 0; any other value builds a Z-axis matrix
            // below.
            Bentley.Interop.MicroStationDGN.Matrix3d matrix = Utilities.ComApp.Matrix3dIdentity();
            if (rotation != 0)
            {
                // Turn texts to more "readable" angles (avoid upside down text)
                if (Globals.RotateTextReadable)
                {
                    // Angles strictly between pi/2 and 3pi/2 get pi added, e.g. pi becomes 2pi and
                    // 2.0 becomes about 5.14, turning text that would read upside down back
                    // upright; pi/2 itself is left as is.
                    rotation = rotation > Math.PI / 2 && rotation < 3 * Math.PI / 2 ? (rotation + Math.PI) : rotation;
                }
                matrix = app.Matrix3dFromAxisAndRotationAngle(Bentley.Interop.MicroStationDGN.MsdAxisIndex.msdAxisIndexZ, rotation);
            }

            // The template gives the text its symbology before the style settings below are
            // applied.
            textElement = Utilities.ComApp.CreateTextElement1(createElementTemplate, text, ref pnt, ref matrix);

            // Add to ModelRef
            outputModel.AddElement(textElement);

            // A layer text style replaces the element's style as a whole; without one, size,
            // justification and font are set one by one and colour and weight are reset.
            if (currentMapLayer.TextInfo.TextStyle != null)
            {
                textElement.AsTextElement().TextStyle = currentMapLayer.TextInfo.TextStyle;
            }
            else
            {
                // Height and width both take TextSize, so the characters keep a 1:1 aspect.
                textElement.TextStyle.Height = currentMapLayer.TextInfo.TextSize;
                textElement.TextStyle.Width = currentMapLayer.TextInfo.TextSize;
                textElement.TextStyle.Justification = currentMapLayer.TextInfo.Justification;
                textElement.Color = 0;  // set color to <by cell>
                textElement.LineWeight = 0; // set line weight to <by cell>

                if (currentMapLayer.TextInfo.Font != null)
                {
                    textElement.TextStyle.Font = currentMapLayer.TextInfo.Font;
                }
            }

            // Workaround this (stupid) issue in MicroStation 32/C#: to apply the textstyle and justification the element needs to be rewritten
            textElement.Rewrite();

            // Returned already added to outputModel and rewritten, so it is in the model with its
            // final style.
            return textElement;
        }

        /// <summary>
        /// Builds one closed shape from a ring, either from curve segments or from a point list,
        /// with the given fill mode.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateSingleShapeElement(IRingAbstractImp ringObject, Bentley.Interop.MicroStationDGN.MsdFillMode fillMode, bool containCurves = true)
        {
            Bentley.Interop.MicroStationDGN.Element element = null;
            try
            {
                // With containCurves true the ring is read as IRing curve segments; with false it
                // must be an ILinearRing, as the cast below requires.
                if (containCurves)
                {
                    element = CreateComplexShape(((IRing)ringObject).CurveSegments, fillMode);
                }
                else
                {
                    // Same 5000-vertex rule as CreateLineStringElement: fewer than 5000 points
                    // make a single shape, more become a complex shape of line pieces.
                    int MaxMicroStationVertices = 5000;

                    // Create line string element
                    ILinearRing ring = (ILinearRing)ringObject;
                    int actualCount = ring.Count;
                    Bentley.Interop.MicroStationDGN.Point3d[] vertices = null;
                    CreatePointArray(ring, out vertices);

                    // microstation seems to support a max of ? vertices, so if we have too many we 
                    // need to split it into multiple elements and use complex string
                    if (actualCount < MaxMicroStationVertices)
                    {
                        // The shape takes its symbology from the template and its fill from
                        // fillMode.
                        element = app.CreateShapeElement1(createElementTemplate, vertices, fillMode);
                    }
                    else
                    {
                        // element is null on entry and becomes a complex shape filled with
                        // fillMode.
                        CreateComplexShapeFromPoints(ref element, vertices, fillMode);
                    }
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateShapeElement: " + ex.Message);
            }
            return element;
        }

        /// <summary>
        /// Joins the segments of a curve into one complex string; a one-segment curve returns that
        /// arc or line element unchanged.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateComplexChain(CurveSegmentCollection curveCollection)
        {
            Bentley.Interop.MicroStationDGN.ChainableElement[] curveElements = null;
            Bentley.Interop.MicroStationDGN.Element resultElement = null;

            // Create array of curve objects
            curveElements = CreateMixedElementArray(curveCollection);

            // Create a new element. Skip when it's only one geometry to avoid an error
            if (curveCollection.Count == 1)
            {
                // The single chainable member is cast back to Element, so the caller gets an arc
                // or line rather than a complex string.
                resultElement = (Bentley.Interop.MicroStationDGN.Element)curveElements[0];
            }
            else
            {
                // Any null slot left by CreateMixedElementArray is passed on as part of this
                // array.
                resultElement = app.CreateComplexStringElement1(ref curveElements);
            }

            return resultElement;
        }

        /// <summary>
        /// Shape counterpart of CreateComplexChain; with one segment the plain arc or line is
        /// returned and fillMode is not applied.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.Element CreateComplexShape(CurveSegmentCollection curveCollection, Bentley.Interop.MicroStationDGN.MsdFillMode fillMode)
        {
            Bentley.Interop.MicroStationDGN.ChainableElement[] curveElements = null;
            Bentley.Interop.MicroStationDGN.Element resultElement = null;

            // Create array of curve objects
            curveElements = CreateMixedElementArray(curveCollection);

            // Create a new element
            if (curveCollection.Count == 1)
            {
                // The cast returns the single member as is, without closing it or applying the
                // fill.
                resultElement = (Bentley.Interop.MicroStationDGN.Element)curveElements[0];
            }
            else
            {
                resultElement = app.CreateComplexShapeElement1(ref curveElements, fillMode);
            }

            return resultElement;
        }

        /// <summary>
        /// Maps each curve segment to an arc or line element in the same order, so slot i always
        /// matches segment i.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.ChainableElement[] CreateMixedElementArray(CurveSegmentCollection curveCollection)
        {
            Bentley.Interop.MicroStationDGN.ChainableElement[] elementArray = new Bentley.Interop.MicroStationDGN.ChainableElement[curveCollection.Count];
            try
            {
                // Create array of curve objects
                for (int i = 0; i < curveCollection.Count; i++)
                {
                    // The cast to the implementation interface gives access to DerivedType for
                    // choosing the builder.
                    ICurveSegmentAbstractImp segment = (ICurveSegmentAbstractImp)curveCollection[i];
                    // Only circular arcs and line-string segments are built; any other component
                    // type leaves its slot null.
                    switch (segment.DerivedType)
                    {
                        case OSGeo.FDO.Common.GeometryComponentType.GeometryComponentType_CircularArcSegment:
                            elementArray[i] = (Bentley.Interop.MicroStationDGN.ChainableElement)CreateArcElement((ICircularArcSegmentImp)segment);
                            break;

                        case OSGeo.FDO.Common.GeometryComponentType.GeometryComponentType_LineStringSegment:
                            elementArray[i] = (Bentley.Interop.MicroStationDGN.ChainableElement)CreateLineElement((ILineStringSegment)segment);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // If an error stops the loop, the array is still returned with the slots that were
                // not reached left null.
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateElementArray: " + ex.Message);
            }
            return elementArray;
        }

        /// <summary>
        /// Create a complex string element from an array of Point3d structures
        /// Use when we have more Point3d structures than MicroStation can handle
        /// in a single element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="pts"></param>
        private static void CreateComplexChainFromPoints(ref Bentley.Interop.MicroStationDGN.Element element, Bentley.Interop.MicroStationDGN.Point3d[] pts)
        {
            // The element passed in is not read; it is only overwritten with the new complex
            // string.
            try
            {
                Bentley.Interop.MicroStationDGN.ChainableElement[] chainables = CreateArrayChainFromPoints(ref element, pts);

                // Create a new element
                element = app.CreateComplexStringElement1(ref chainables);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateComplexChainFromPoints: " + ex.Message);
            }
        }

        /// <summary>
        /// Create a complex shape element from an array of Point3d structures
        /// Use when we have more Point3d structures than MicroStation can handle
        /// in a single element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="pts"></param>
        /// <param name="fillMode"></param>
        private static void CreateComplexShapeFromPoints(ref Bentley.Interop.MicroStationDGN.Element element, Bentley.Interop.MicroStationDGN.Point3d[] pts, Bentley.Interop.MicroStationDGN.MsdFillMode fillMode)
        {
            // Same as CreateComplexChainFromPoints but closes the pieces into a shape filled with
            // fillMode.
            try
            {
                Bentley.Interop.MicroStationDGN.ChainableElement[] chainables = CreateArrayChainFromPoints(ref element, pts);

                // Create a new element
                element = app.CreateComplexShapeElement1(ref chainables, fillMode);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateComplexShapeFromPoints: " + ex.Message);
            }
        }

        /// <summary>
        /// Cuts the vertex array into line elements of up to 5000 vertices each; the ref element
        /// parameter is not used.
        /// </summary>
        private static Bentley.Interop.MicroStationDGN.ChainableElement[] CreateArrayChainFromPoints(ref Bentley.Interop.MicroStationDGN.Element element, Bentley.Interop.MicroStationDGN.Point3d[] pts)
        {
            Bentley.Interop.MicroStationDGN.ChainableElement[] chainables = null;

            try
            {
                int MaxMicroStationVertices = 5000;
                // total is the index of the last vertex, so a 12000-point array gives total 11999.
                int total = pts.Length - 1;
                int begin = 0;
                int end = MaxMicroStationVertices - 1;
                ArrayList elements = new ArrayList();

                // Runs at least once; for 12000 points it slices (0, 4999), (4999, 9998) and
                // (9998, 11999), then begin reaches 11999 and the loop ends.
                do
                {
                    // Slice is an extension on the point array, called here with a start and an
                    // end index.
                    Bentley.Interop.MicroStationDGN.Point3d[] sub = pts.Slice(begin, end);
                    Bentley.Interop.MicroStationDGN.ChainableElement e =
                      app.CreateLineElement1(createElementTemplate, sub) as Bentley.Interop.MicroStationDGN.ChainableElement;
                    // A piece that is not chainable is dropped instead of stored as null.
                    if (e != null)
                    {
                        elements.Add(e);
                    }
                    // Each piece starts at the index where the previous one ended.
                    begin = end;
                    end = begin + MaxMicroStationVertices - 1;
                    // Capping end at total keeps the last slice inside the array however many
                    // vertices are left.
                    if (end > total)
                    {
                        end = total;
                    }
                } while (begin < total);

                // ToArray with the element type builds a typed array the COM factory calls accept;
                // if an error occurs first, null is returned instead.
                chainables = elements.ToArray(typeof(Bentley.Interop.MicroStationDGN.ChainableElement)) as Bentley.Interop.MicroStationDGN.ChainableElement[];
            }
            catch(Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateComplex: " + ex.Message);
            }

            return chainables;
        }
        #endregion

        #region Helper_methods

        /// <summary>
        /// Returns a 2D point at the centre of the geometry's envelope, or null if reading the
        /// envelope or creating the point fails.
        /// </summary>
        private static IGeometry GetPointFromGeometry(IGeometry geometry)
        {
            IGeometry geo = null;
            try
            {
                // create point from geometry extents
                double X = geometry.Envelope.MinX + (geometry.Envelope.MaxX - geometry.Envelope.MinX) / 2.0;
                // Each coordinate is the middle of the envelope on its axis, e.g. MinY 10 and MaxY
                // 30 give Y 20.
                double Y = geometry.Envelope.MinY + (geometry.Envelope.MaxY - geometry.Envelope.MinY) / 2.0;
                // Only X and Y are set, so the point is two-dimensional whatever the input's
                // dimensionality.
                DirectPositionImpl dp = new DirectPositionImpl(X, Y);
                // The shared factory in Globals creates the point that CreateElement then sends
                // through the Point case.
                geo = Globals.GeometryFactory.CreatePoint(dp);                
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetPointFromGeometry: " + ex.Message);
            }
            return geo;
        }

        /// <summary>
        /// Converts a position collection into a new Point3d array of the same length; the caller's
        /// variable receives it through the out parameter.
        /// </summary>
        private static void CreatePointArray(DirectPositionCollection pos, out Bentley.Interop.MicroStationDGN.Point3d[] pts)
        {
            pts = new Bentley.Interop.MicroStationDGN.Point3d[pos.Count];

            for (int i = 0; i < pts.Length; i++)
            {
                pts[i].X = DgnHelper.MU2UOR_X(pos[i].X);
                pts[i].Y = DgnHelper.MU2UOR_Y(pos[i].Y);
                // Dimensionality is checked per position, so a collection can mix XY positions,
                // which get Z 0, with positions whose Z is converted.
                pts[i].Z = (pos[i].Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : DgnHelper.MU2UOR(pos[i].Z);
            }
        }

        /// <summary>
        /// Ring version of the same conversion, reading vertices through the ring's indexer instead
        /// of a position collection.
        /// </summary>
        private static void CreatePointArray(ILinearRing ring, out Bentley.Interop.MicroStationDGN.Point3d[] pts)
        {
            pts = new Bentley.Interop.MicroStationDGN.Point3d[ring.Count];

            for (int i = 0; i < ring.Count; i++)
            {
                pts[i].X = DgnHelper.MU2UOR_X(ring[i].X);
                pts[i].Y = DgnHelper.MU2UOR_Y(ring[i].Y);
                // As in the other overload, each vertex's own dimensionality decides whether Z is
                // 0 or converted.
                pts[i].Z = (ring[i].Dimensionality == Dimensionality.Dimensionality_XY) ? 0 : DgnHelper.MU2UOR(ring[i].Z);
            }
        }

        #endregion
	}
}
