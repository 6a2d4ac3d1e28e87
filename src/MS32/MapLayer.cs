using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using FDOAddIn.Common;
using System.Xml.Serialization;
using System.Drawing;

namespace FDOAddIn.MS32
{
    /*
     * MapLayer defines all information to create a map layer in MicroStation.
     * MicroStation DGN file elements:
     * - Color
     * - LineStyle
     * - LineWeight
     * - Text
     * - FillColor
     * FDO attributes:
     * - ElementInfo: ElementId
     * - Geometry attributes
     */
    public class MapLayer
    {
        public string ConnectionName { get; set; }

        private string featureName;
        /*
         * FDO FeatureName, can be:
         * - FDO class name: <table_name>, <schema_name>~<table_name> (e.g. myTable, FDO_SCHEMA~myTable)
         * - DGN file name: other_file.dgn, File name of referenced DGN file to get data from
         * - Raster layer: Name of raster
         */
        public string FeatureName
        {
            get { return featureName; }
            set
            {
                // The value must not be null, or Split throws. Setting it also resets SchemaName
                // and TableName, so any schema set earlier is lost.
                featureName = value;
                SchemaName = String.Empty;
                TableName = featureName;
                // Check schema name
                string[] ss = featureName.Split('~');
                // Only a name with exactly one '~' separator gets a schema. For example, "S~T"
                // gives schema S and table T. Any other name stays whole as the table name.
                if (ss.Count() == 2)
                {
                    SchemaName = ss[0];
                    TableName = ss[1];
                }

                // A level name is derived only while none is set, so a later FeatureName change
                // keeps the first derived level. For example, "S~T" with UseSchemaName gives
                // level "S.T".
                if (LevelName == null || LevelName.Length == 0)
                {
                    // No level name defined
                    // Use table name as level name
                    LevelName = Globals.UseSchemaName ? SchemaName + "." + TableName : TableName;
                }
            }
        }

        private int color;

        public string SchemaName { get; set; }

        public string TableName { get; set; }

        /*
         * LevelName defines the MicroStation DGN level name.
         * Used to draw all elements, unless LayerType mixed.
         * (element attribute FeatureClass is set to FeatureName, if LevelName is not specified (or not exist on DGN file), 
         * name of level in MicroStation is equal to FDO attribute)
         */
        public string LevelName { get; set; }

        /*
         * Capabilities of layer (all supported geomerty)
         */
        public MapLayerType PreferedGeometryType { get; set; }

        /*
         * MapLayerType defines how to draw features of this layer
         * Annotation, no text element
         * Polygon, Line, Point only type of geometry to draw on DGN
         * Mixed, All object are draw to the defined level
         */
        private MapLayerType layerType;
        public MapLayerType LayerType // MapLayerType
        {
            get { return layerType; }
            set
            {
                // LayerTypes and IsFDOLayer are derived here. Any LayerTypes value assigned before
                // this setter runs is overwritten.
                layerType = value;
                if ((layerType == MapLayerType.File) || (layerType == MapLayerType.Raster))
                {
                    IsFDOLayer = false;
                }
                else
                {
                    IsFDOLayer = true;
                }

                // Each entry is a '|'-separated list of allowed shape codes. Mixed, File and
                // Raster all fall to the default list.
                switch (layerType)
                {
                    case MapLayerType.Point:
                        {
                            LayerTypes = "1|4|7";
                            break;
                        }
                    case MapLayerType.Line:
                        {
                            LayerTypes = "2|5|7";
                            break;
                        }
                    case MapLayerType.Polygon:
                        {
                            // 3: Polygon
                            // 6: Polygon dimensionless
                            // 7: Solid
                            // 11: Rectangle
                            // 13: Shape
                            LayerTypes = "3|6|7|11|13";
                            break;
                        }
                    case MapLayerType.Solid:
                        {
                            LayerTypes = "7";
                            break;
                        }
                    default:
                        {
                            LayerTypes = "1|2|3|4|5|6|10|11|12|13";
                            break;
                        }
                }
            }
        }

        /*
         * FeatureDimension 2D or 3D
         */
        public MapLayerDimension Dimension { get; set; }

        /*
         * Defines allowed shapes types for this layer (quasi LayerType)
         */
        public string LayerTypes { get; set; }

        /*
         * SQL query command, e.g. WHERE < > AND
         */
        public string Query { get; set; }

        /*
         * Name of element template
         */
        public string ElementTemplateName { get; set; }

        /*
         * Weight of line symbology
         */
        public int Weight { get; set; }

        /*
         * Color of element symbology (0-255)
         */
        public int Color
        {
            get { return color; }
            set
            {
                
                // The raw value is kept unless index color mode maps pure black or pure white to
                // 0, which follows the view background. Other colors are stored unchanged, and
                // FillColor never gets this mapping.
                color = value;
                if (Globals.UseIndexColor != IndexColorMode.NotUsed)
                {
                    // Check if color should be set to 0
                    System.Drawing.Color usedColor = DgnHelper.GetSystemColorFromRawColor(value);
                    if (usedColor.ToArgb() == System.Drawing.Color.Black.ToArgb())
                    {
                        if ((Globals.UseIndexColor == IndexColorMode.UseForBlack) || (Globals.UseIndexColor == IndexColorMode.UseForBoth))
                        {
                            color = 0; // 0 - black or white, as defined by backgorund
                        }
                    }
                    else
                        if (usedColor.ToArgb() == System.Drawing.Color.White.ToArgb())
                        {
                            if ((Globals.UseIndexColor == IndexColorMode.UseForWhite) || (Globals.UseIndexColor == IndexColorMode.UseForBoth))
                            {
                                color = 0; // 0 - black or white, as defined by backgorund
                            }
                        }
                }
            }
        }

        /*
         * Line style
         */
        public string Style { get; set; }

        /*
         * Priority used by draw order command
         */
        public int Priority { get; set; }

        /* 
         * Transparency for fill color (0-100)
         */
        public double Transparency { get; set; }

        /*
         * Fill color (0-255)
         */
        public int FillColor { get; set; }

        /*
         * Fill symbology
         */
        public FillType FillType { get; set; }

        /*
         * Symbol of point feature 
         */
        public MapPointType PointType { get; set; }

        /*
         * Name of symbol
         */
        public string Symbol { get; set; }

        /*
         * Scale of symbol
         */
        public double SymbolScale { get; set; }
 
        /*
         * Text info for label placement
         */
        public TextInfo TextInfo { get; set; }

        /*
         * Feature attribute name to be used as annotation, if no name is defined, use feature class name
         */
        public string AnnotationColumn { get; set; }

        /*
         * Unit of rotation value
         */
        public RotationUnits RotationUnit { get; set; } // RotUnits

        /*
         * FDOAttribute with rotation value
         */
        public string RotationColumn { get; set; }

        /*
         * Fixed rotation value [degree/gradians]
         */
        public double FixedRotation { get; set; }

        /*
         * Use fixed rotation value or use rotation column value 
         */
        public bool UseFixedRotation { get; set; }

        /*
         * List of attributes (arbitrary information) attach to elements (for identify)
         */
        private ElementAttributeList attributes = new ElementAttributeList();
        public ElementAttributeList Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        /*
         * Use attributes define in Attributes? Otherwise write all attributes of FDO feature to a DGN element.
         */
        public bool UseAttributes { get; set; }

        /*
         * Layer is an FDO layer (not RASTER or FILE)
         */
        public bool IsFDOLayer { get; set; }

        /*
         * MicroStation Level handle
         */
        public Level Level { get; set; }

        /*
         * Display element or note
         */
        public bool Display { get; set; }

        /*
         * Index in map layers list
         */
        public int MapListIndex { get; set; }

        /*
         * Used for select query, to select not complete map, but same layers
         */
        public bool IsSelected { get; set; }

        public MapLayer()
        {
            LevelName = null;
            ElementTemplateName = null;
            // LayerType must be set before LayerTypes, because its setter rewrites LayerTypes and
            // IsFDOLayer. Mixed already yields this same list.
            LayerType = MapLayerType.Mixed;
            LayerTypes = "1|2|3|4|5|6|10|11|12|13";
            PreferedGeometryType = MapLayerType.Mixed;
            Query = String.Empty;
            PointType = MapPointType.Point;
            Dimension = MapLayerDimension.Undefined;
            Weight = 0;
            Style = "0";
            Priority = 0;
            Transparency = 0;
            // This writes the field, not Color, so the index color mapping of black and white is
            // not applied here.
            if (Globals.AutoIncrementColor)
            {
                color = GetRandomColor();
                FillColor = color;
                FillType = FillType.Opaque;
            }
            else
            {
                color = 0; // black or white (black/white as defined by active background, RGB 0/0/0)
                FillColor = 0;  // none
                FillType = FillType.None;
            }
            SymbolScale = 1.0;
            RotationUnit = RotationUnits.Degrees;
            UseFixedRotation = true;
            FixedRotation = 0;
            UseAttributes = true;
            Level = null;
            TextInfo = new TextInfo();
            MapListIndex = -1;
            IsSelected = true;
        }

        /*
         * Layer of an FDO feature class. FeatureName stays null for a class without geometry, and
         * the caller skips such a layer.
         */
        public MapLayer(OSGeo.FDO.Schema.ClassDefinition classDefinition, string connectionName)
            : this()
        {
            ConnectionName = connectionName;
            OSGeo.FDO.Schema.FeatureClass featureClass = classDefinition as OSGeo.FDO.Schema.FeatureClass;
            if (featureClass != null && featureClass.GeometryProperty != null)
            {
                FeatureName = classDefinition.Name;
                LayerType = GetLayerTypeFromFDO(featureClass.GeometryProperty.GeometryTypes);
                Dimension = featureClass.GeometryProperty.HasElevation ? MapLayerDimension.Is3D : MapLayerDimension.Is2D;
            }
        }

        public static int GetRandomColor()
        {
            // Seeding from a new Guid keeps layers created in quick succession from getting the
            // same color, as a clock-based seed could. Next's bound is exclusive, so each channel
            // is 0 to 249 and pure white never comes out.
            System.Random rnd = new System.Random(Guid.NewGuid().GetHashCode());

            // Use unsigned integer for Color values. For the standard color palette.
            // see DgnHelper.GetSystemColorFromRawColor(), to check color value.
            // Range: 0-256
            return DgnHelper.GetRawColorFromSystemColor(System.Drawing.Color.FromArgb(rnd.Next(250), rnd.Next(250), rnd.Next(250)));
        }

        /// <summary>
        /// Order is level, then template, then text style. Each step catches its own errors, so a
        /// failure in one still lets the next run.
        /// </summary>
        public void InitSymbology(ModelReference outModel)
        {
            // Get levelName element from active model
            SetLevelHandle();

            // Get handle from element template in work space
            SetTemplateNode();

            // Get text style from active DGN
            SetTextStyle(outModel);
        }

        private static Application app = Bentley.MicroStation.InteropServices.Utilities.ComApp;

        private void SetTextStyle(ModelReference outModel)
        {
            // This is cleared first so that a missing or null TextStyleName leaves no handle from
            // an earlier call. Names compare case-sensitively, and the first match wins.
            TextInfo.TextStyle = null;

            try
            {
                foreach (TextStyle style in DgnHelper.GetActiveDesignFile().TextStyles)
                {
                    if (style.Name.Equals(TextInfo.TextStyleName))
                    {
                        TextInfo.TextStyle = style;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SetTextStyle: " + e.Message);
            }
        }

        private void SetTemplateNode()
        {
            try
            {
                if (ElementTemplateName != null)
                {
                    // User defined template
                    string nodeKey;
                    if (ElementTemplateName.Length > 0)
                    {
                        nodeKey = "FDO\\" + ElementTemplateName;
                    }
                    else
                    {
                        // Generated/Default template, (the same name as LevelName)
                        nodeKey = "FDO\\" + LevelName;
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SetTemplateNode: " + e.Message);
            }
        }

        /*
         * Gets DGN level handle
         * Creates DGN level, if level is not already defined
         */
        private void SetLevelHandle()
        {
            try
            {
                // This only looks the level up, and Level becomes whatever Find returns. Any
                // exception leaves Level null after showing an error.
                Level = app.ActiveDesignFile.Levels.Find(LevelName, null);
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SetLevelHandle: " + e.Message);
                Level = null;
            }
        }

        /*
         * Checks, if selected level has same symbology values, requested for layer
         */
        public bool IsLevelMatch(Level level)
        {
            // Returns false on any mismatch in color, weight or line style name, on a level
            // without a line style, or on any exception, including a null level. Color is compared
            // after the setter's black and white mapping.
            bool levelOk = true;

            try
            {
                // Check color
                int colorLevel = level.ElementColor;
                LineStyle styleLevel = level.ElementLineStyle;
                if ((styleLevel == null) || 
                     (colorLevel != Color) || 
                     (level.ElementLineWeight != Weight) || 
                     (styleLevel.Name != Style))  
                {
                    levelOk = false;
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Warning, "IsLevelMatch: " + e.Message);
                levelOk = false;
            }
            return levelOk;
        }
        
        /*
         * Clone a layer
         */
        public MapLayer Clone()
        {
            MapLayer clone = new MapLayer();

            // LayerType goes first because its setter rewrites LayerTypes. The next line then
            // restores the source's list.
            clone.LayerType = LayerType;
            clone.LayerTypes = LayerTypes;
            clone.Dimension = Dimension;
            clone.ConnectionName = ConnectionName;
            // The FeatureName setter derives schema, table and, since the new layer has no level
            // yet, a level name. The next line replaces that level name with the source's.
            clone.FeatureName = FeatureName;
            clone.LevelName = LevelName;
            clone.Query = Query;
            clone.ElementTemplateName = ElementTemplateName;
            clone.UseAttributes = UseAttributes;
            foreach (ElementAttribute attr in Attributes)
            {
                clone.Attributes.Add(attr);
            }

            clone.AnnotationColumn = AnnotationColumn;
            clone.RotationColumn = RotationColumn;
            clone.Weight = Weight;
            // This goes through the Color setter, so under index color mode black or white becomes
            // 0 again.
            clone.Color = Color;
            clone.FillColor = FillColor;
            clone.FillType = FillType;
            clone.Style = Style;
            clone.PointType = PointType;
            clone.Symbol = Symbol;
            clone.Priority = Priority;

            clone.TextInfo.FontName = TextInfo.FontName;
            clone.TextInfo.Font = TextInfo.Font;
            clone.TextInfo.Justification = TextInfo.Justification;
            clone.TextInfo.OffsetX = TextInfo.OffsetX;
            clone.TextInfo.OffsetY = TextInfo.OffsetY;
            clone.TextInfo.TextSize = TextInfo.TextSize;
            clone.TextInfo.TextStyleName = TextInfo.TextStyleName;
            clone.TextInfo.TextStyle = TextInfo.TextStyle;
            clone.Display = Display;
            clone.Level = Level;

            // Preferred geometry type, transparency, symbol scale, rotation unit, fixed rotation
            // settings, list index and selection are not copied. The clone keeps constructor
            // defaults for these.
            return clone;
        }

        public static MapLayerType GetLayerTypeFromFDO(int fdoGeometryType)
        {
            // Convert FDO geometry type to MapLayer type
            MapLayerType type = MapLayerType.Mixed;
            
            // Any value other than 1, 2, 4 and 8 maps to Mixed.
            switch (fdoGeometryType)
            {
                case 1:
                    type = MapLayerType.Point;
                    break;
                case 2:
                    type = MapLayerType.Line;
                    break;
                case 4:
                    type = MapLayerType.Polygon;
                    break;
                case 8:
                    type = MapLayerType.Solid;
                    break;
                default:
                    type = MapLayerType.Mixed;
                    break;
            }
            return type;
        }

        public bool IsGeometryValidForLayer(OSGeo.FDO.Common.GeometryType fdoType)
        {
            // FDO GeometryType codes of Point, Line and Polygon layers: points and multipoints, line
            // and curve strings and their multis, polygons and curve polygons and their multis.
            string[] codes = { "|1|4|", "|2|5|10|12|", "|3|6|11|13|" };
            MapLayerType layerType = MapLayerType.Mixed;
            for (int i = 0; i < codes.Length; i++)
                if (codes[i].Contains("|" + (int)fdoType + "|")) layerType = (MapLayerType)(i + 1);
            // A Mixed preference accepts every geometry. Otherwise, a type that maps to Mixed is
            // never accepted.
            if ((PreferedGeometryType == MapLayerType.Mixed) || (layerType == PreferedGeometryType))
            {
                return true;
            }
            return false;
        }


        public override string ToString()
        {
            // This needs Globals.ActiveMap and a non-null TextInfo. An unknown connection shows
            // "?" in place of the connect string.
            string sConnectString = String.Empty;
            ConnectionInfo info = Globals.ActiveMap.GetConnectionInfo(ConnectionName);
            if (info != null)
            {
                sConnectString = info.GetConnectString();
            }
            else
            {
                sConnectString = "?";
            }

            return "LayerType=" + LayerType.ToString() + Environment.NewLine + 
                   "ConnectionName=" + ConnectionName + Environment.NewLine + 
                   "Connectstring=" + sConnectString + Environment.NewLine + 
                   "FeatureName=" + FeatureName + Environment.NewLine +
                   "LevelName=" + LevelName + Environment.NewLine + 
                   "Query=" + (Query != null ? Query : String.Empty) + Environment.NewLine +
                   "AnnotationColumn=" + (AnnotationColumn != null ? AnnotationColumn : String.Empty) + Environment.NewLine +
                   "RotationColumn=" + (RotationColumn != null ? RotationColumn : String.Empty) + Environment.NewLine +
                   "Color=" + DgnHelper.ColorToHexString(DgnHelper.GetSystemColorFromRawColor(Color)) + Environment.NewLine +
                   "FillColor=" + DgnHelper.ColorToHexString(DgnHelper.GetSystemColorFromRawColor(FillColor)) + Environment.NewLine +
                   "Weight=" + Convert.ToString(Weight) + Environment.NewLine +
                   "Style=" + Convert.ToString(Style) + Environment.NewLine +
                   "PointType=" + PointType.ToString() + Environment.NewLine +
                   "Symbol=" + (Symbol != null ? Symbol : String.Empty) + Environment.NewLine +
                   "Font=" + TextInfo.FontName + Environment.NewLine + 
                   "TextSize=" + Convert.ToString(TextInfo.TextSize) + Environment.NewLine +
                   "Justification=" + TextInfo.Justification.ToString() + Environment.NewLine;
        }
    }
}
