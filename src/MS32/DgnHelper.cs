using System;
using System.Collections;
using System.Drawing;

using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation.InteropServices;

using FDOAddIn.Common;


namespace FDOAddIn.MS32
{
    /// <summary>
    /// Interface for Microstation objects and methods
    /// </summary>
    public static class DgnHelper
    {
        // MicroStation COM application object
        private static Application app = Bentley.MicroStation.InteropServices.Utilities.ComApp;

        #region MicroStation coordinate system conversion
        // convert coordinates between MU and UOR
        // make use of InternalUnits and SubUnits for file...

        public static double MU2UOR_X(double mux)
        {
            return mux;
        }

        public static double MU2UOR_Y(double muy)
        {
            return muy;
        }

        public static double MU2UOR(double mu)
        {
            return mu;
        }

        public static Point3d MU2UOR(Point3d muPnt)
        {
            return muPnt;
        }
        
        public static double UOR2MU_X(double uorx)
        {
            return uorx;
        }

        public static double UOR2MU_Y(double uory)
        {
            return uory;
        }

        public static double UOR2MU(double uor)
        {
            return uor;
        }

        public static Point3d UOR2MU(Point3d uorPnt)
        {
            return uorPnt;
        }

        #endregion

        #region General utility methods
        
        /// <summary>
        /// convert degrees to radians
        /// </summary>
        /// <param name="deg"></param>
        /// <returns></returns>
        public static double DegreesToRadians(double deg)
        {
            // Example: 180 degrees gives Math.PI, and 90 gives Math.PI / 2.
            return deg * (Math.PI / 180);
        }

        /// <summary>
        /// convert radians to degrees
        /// </summary>
        /// <param name="rad"></param>
        /// <returns></returns>
        public static double RadiansToDegrees(double rad)
        {
            return rad * (180.0 / Math.PI);
        }

        #endregion

        #region MicroStation configuration variables

        public static bool IsCfgVariableDefined(string var)
        {
            return app.ActiveWorkspace.IsConfigurationVariableDefined(var);
        }

        /// <summary>
        /// Without expansion the value is returned as stored. Pass true to have the workspace
        /// resolve any variable references inside it.
        /// </summary>
        public static string GetCfgVariable(string var, bool expandVariable = false)
        {
            if (expandVariable == true)
            {
                return app.ActiveWorkspace.ExpandConfigurationVariable(var);
            }
            else
            {
                return app.ActiveWorkspace.ConfigurationVariableValue(var, false);
            }
        }

        /// <summary>
        /// add a MicroStation configuration variable
        /// </summary>
        /// <param name="cfgVariable">configuration variable name</param>
        /// <param name="value">value to assign to the variable</param>
        /// <param name="addToConfig">if true, adds value to end of variable.</param>
        public static void AddConfigurationVariable(string cfgVariable, string value, bool addToConfig = false)
        {
            // A null or empty name is ignored, and no variable is added.
            if (cfgVariable != null && cfgVariable.Length > 0)
            {
                app.ActiveWorkspace.AddConfigurationVariable(cfgVariable, value, addToConfig);
            }
        }

        #endregion

        #region MicroStation design file methods
        /// <summary>
        /// Return file name of active design file
        /// </summary>
        /// <returns></returns>
        public static string GetDesignFilename()
        {
            return app.ActiveDesignFile.Name;
        }

        /// <summary>
        /// Get COM object for active design file
        /// </summary>
        /// <returns></returns>
        public static DesignFile GetActiveDesignFile()
        {
            return app.ActiveDesignFile;
        }

        /// <summary>
        /// Get COM object for active model reference
        /// </summary>
        /// <returns></returns>
        public static ModelReference GetActiveModel()
        {
            return app.ActiveModelReference;
        }
        /// <summary>
        /// Get model reference of the output model
        /// </summary>
        /// <returns>model reference or null</returns>
        public static ModelReference GetOutputModel()
        {
            // The match is exact and case-sensitive. The first model with the configured output
            // name wins, and null is returned when none matches.
            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                if(model.Name.Equals(Globals.OutputModelName))
                {
                    return model;
                }
            }

            return null;
        }

        /// <summary>
        /// Create new model in the active file, if it does not already exist
        /// </summary>
        /// <param name="modelName">output model name</param>
        /// <param name="replaceExistingModel">true means replace the model if it already exists</param>
        /// <returns>true or false</returns>
        public static bool CreateModel(string modelName, bool replaceExistingModel = true)
        {
            bool success = true;

            try 
            {
                // A match on the default model is left untouched. An existing normal model is
                // deleted and recreated only when replaceExistingModel and
                // Globals.ClearOutputModel are both true; otherwise it is kept as is.
                ModelReference foundModel = ModelExists(modelName);
            
                // model does not exist	
                if (foundModel == null)
                {
                    // The new model is seeded from the active model and copies its 2D/3D setting.
                    app.ActiveDesignFile.Models.Add(app.ActiveModelReference, modelName, 
                        "FDO temporary model", MsdModelType.Normal, app.ActiveModelReference.Is3D);
                }
                else if (foundModel.Type == MsdModelType.Default)
                {
                    success = true;
                }
                else if (replaceExistingModel == true && Globals.ClearOutputModel == true)
                {
                    // delete and recreate it
                    app.ActiveDesignFile.Models.Delete(foundModel);
                    // The old model is deleted first so that the recreated one can take the same
                    // name.
                    app.ActiveDesignFile.Models.Add(app.ActiveModelReference, modelName, 
                        "FDO temporary model", MsdModelType.Normal, app.ActiveModelReference.Is3D);
                }
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "CreateModel: " + e.Message);
                success = false;
            }

            return success;            
        }

        /// <summary>
        /// Get list of normal model names in this file
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetModelList()
        {
            // Only normal models are listed, in the order the file enumerates them.
            ArrayList names = new ArrayList();

            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                if (model.Type == MsdModelType.Normal)
                {
                    names.Add(model.Name);
                }
            }

            return names;
        }

        /// <summary>
        /// Returns the model itself, or null when no model has exactly this name. The comparison is
        /// case-sensitive.
        /// </summary>
        public static ModelReference ModelExists(string modelName)
        {
            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                if (model.Name.Equals(modelName))
                {
                    return model;
                }
            }

            return null;
        }

        public static void AttachFile(MapLayer mapLayer, string spatialFilter = "")
        {
            // Attachment parameters
            Int32 Save = 1;
            string Description = null;
            string RefModel = null;
            string FileName;
            string LogicalName = "FDO reference";
            Attachments Attaches = app.ActiveModelReference.Attachments;

            try
            {
                // The level is created or updated, and the layer symbology initialised, before the
                // attachment reads mapLayer.Level.
                CreateLevel(mapLayer);
                mapLayer.InitSymbology(null);

                // The attached file is the "filename" parameter of the layer's connection. Any
                // failure from here on is only reported to the message center and is not rethrown.
                FileName = Globals.ActiveMap.GetConnectionInfo(mapLayer.ConnectionName).GetParameter("filename");

                Attachment attach = Attaches.AddCoincident(FileName, RefModel, LogicalName, 
                    Description, Save == 1);

                // Save is always 1 here, so the attachment is always put on the layer level and
                // rewritten.
                if (Save == 1)
                {
                    attach.Level = mapLayer.Level;
                    attach.Rewrite();
                }
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "AttachFile: " + e.Message);
            }
        }

        public static bool AttachModel(string fileName, string modelName, bool createLevel)
        {
            bool success = true;
            // Attachment parameters
            Int32 Save = 1;
            string LogicalName = string.Empty;
            string Description = "FDO model reference";
            Attachments Attaches = app.ActiveModelReference.Attachments;

            try
            {
                // The level name is the model name with a leading underscore, e.g. "Roads" gives
                // "_Roads".
                string levelName = "_" + modelName;
                Attachment attach = null;
                LogicalName = modelName;
                Level level = app.ActiveDesignFile.Levels.Find(levelName, null);

                if (createLevel && level == null)
                {
                    level = app.ActiveDesignFile.AddNewLevel(levelName);
                    app.ActiveDesignFile.Levels.Rewrite();
                }

                // remove attached model
                attach = Attaches.FindByLogicalName(LogicalName);
                // The logical name equals the model name. Removing an earlier attachment first
                // means repeated calls replace it instead of stacking duplicates.
                if (attach != null)
                {
                    Attaches.Remove(attach);
                }

                attach = Attaches.AddCoincident(fileName, modelName, LogicalName,
                    Description, Save == 1);

                if (createLevel)
                {
                    attach.Level = level;
                }

                attach.Rewrite();
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "AttachModel: " + e.Message);
                success = false;
            }

            return success;
        }

        public static void AttachRaster(string fileName, string spatialFilter = "")
        {
        }

        /// <summary>
        /// Returns the level found or created. The result is null when the lookup itself fails, and
        /// errors are reported, not thrown.
        /// </summary>
        public static Level CreateLevel(MapLayer mapLayer, bool activate = false)
        {
            Level level = null;

            try
            {
                level = app.ActiveDesignFile.Levels.Find(mapLayer.LevelName, null);
                // create level if it does not exist or has different symbology
                if (level == null || mapLayer.IsLevelMatch(level) == false)
                {
                    if (level == null)
                    {
                        level = app.ActiveDesignFile.AddNewLevel(mapLayer.LevelName);
                    }

                    level.Description = mapLayer.LayerType.ToString();
                    level.ElementColor = mapLayer.Color;
                    level.ElementLineWeight = mapLayer.Weight;

                    // The line style is set only when a style with that name exists in the file;
                    // otherwise the level keeps its current style.
                    LineStyle style = app.ActiveDesignFile.LineStyles.Find(mapLayer.Style, null);
                    if (style != null)
                    {
                        level.ElementLineStyle = style;
                    }

                    // alpha 1...0
                    app.ActiveSettings.Transparency = mapLayer.Transparency / 100.0;

                    // Level changes are persisted only inside this branch, i.e. only when
                    // something was created or changed.
                    app.ActiveDesignFile.RewriteLevels();
                }
                
                // Activation also happens when the level already matched and nothing was
                // rewritten.
                if (activate == true)
                {
                    app.ActiveSettings.Level = level;
                }
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "CreateLevel: " + e.Message);                
            }

            return level;
        }

        public static void SetSymbology(ref Element element, MapLayer mapLayer)
        {
            try
            {
                // Complex elements are walked recursively, and symbology is applied to the leaf
                // elements only.
                if (element.IsComplexElement())
                {
                    ElementEnumerator subElements = element.AsComplexElement().GetSubElements();
                    while (subElements.MoveNext())
                    {
                        Element sub = subElements.Current;
                        SetSymbology(ref sub, mapLayer);
                    }
                }
                else
                {
                    if (element.IsTextElement())
                    {
                    }

                    if (mapLayer.Level != null)
                    {
                        element.Level = mapLayer.Level;

                        // support for by-cell when draw composition is by level
                        element.Color = app.ByLevelColor();
                        element.LineWeight = app.ByLevelLineWeight();
                        element.LineStyle = app.ByLevelLineStyle();

                        if (mapLayer.FillType != FillType.None)
                        {
                            if (element.IsShapeElement() || element.IsComplexShapeElement())
                            {
                                element.AsShapeElement().IsFilled = true;
                                // An Outline fill uses the layer's fill color. Any other fill type
                                // except None fills with the layer's line color.
                                element.AsShapeElement().FillColor = 
                                    (mapLayer.FillType == FillType.Outline) ? mapLayer.FillColor : mapLayer.Color;
                            }
                        }
                    }

                    // not already added to the file?
                    if (element.ID != 0)
                    {
                        element.Rewrite();
                    }
                }
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "SetSymbology: " + e.Message);                 
            }
        }
        #endregion

        #region Message and dialog functions

        public static void ShowMessage(MessagePriority priority, string message, string details = "", 
            MessageAlert alert = MessageAlert.None)
        {
            // The order must follow the MessagePriority values 0...3, because the enum is cast to
            // an index. A value outside that range throws.
            MsdMessageCenterPriority[] priorityList = new MsdMessageCenterPriority[4] { 
                MsdMessageCenterPriority.Info,
                MsdMessageCenterPriority.Warning,
                MsdMessageCenterPriority.Error,
                MsdMessageCenterPriority.Debug
            };

            // A popup alert is raised only for MessageAlert.Dialog.
            bool alertMode = alert == MessageAlert.Dialog;
            
            app.MessageCenter.AddMessage(message, details, priorityList[(int)priority], alertMode);
        }

        public static void RunKeyinCommand(string keyin)
        {
            app.CadInputQueue.SendKeyin(keyin);
        }
        #endregion

        #region DGN view functions
        /// <summary>
        /// redraw a specific view
        /// </summary>
        /// <param name="viewNr">view nr 0...7</param>
        public static void RedrawView(int viewNr)
        {
            app.CommandState.LastView().Redraw();
        }

        /// <summary>
        /// Get view bounding range
        /// </summary>
        /// <param name="viewNumber"></param>
        /// <param name="lowX"></param>
        /// <param name="lowY"></param>
        /// <param name="highX"></param>
        /// <param name="highY"></param>
        public static void GetViewRange(int viewNumber, ref double lowX, 
            ref double lowY, ref double highX, ref double highY)
        {
            // Only view number 0 is handled, and it means the last view used by a command. For any
            // other number the ref values are left as passed in.
            if (viewNumber == 0)
            {
                View v = app.CommandState.LastView();

                Point3d origin = v.Origin;
                // The high corner is origin plus extents. Example: origin (10,20) with extents
                // (100,50) gives low (10,20) and high (110,70).
                Point3d corner = origin;
                corner.X += v.Extents.X;
                corner.Y += v.Extents.Y;

                lowX = origin.X;
                lowY = origin.Y;
                highX = corner.X;
                highY = corner.Y;
            }
        }

        /// <summary>
        /// Create spatial query option
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="mapView"></param>
        /// <returns></returns>
        public static string CreateSpatialQuery(MSSpatialConstraint constraint, MapView mapView = null)
        {
            string returnValue = string.Empty;

            if(constraint == MSSpatialConstraint.View)
            {
                double lowX = 0;
                double lowY = 0;
                double highX = 0;
                double highY = 0;
                GetViewRange(0, ref lowX, ref lowY, ref highX, ref highY);

                // POLYGON ((-0.0046036913 -0.023018457, -0.0046036913 -0.0046036913, 
                // -0.0015345638 -0.0046036913, -0.0015345638 -0.023018457, -0.0046036913 -0.023018457))
                System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();

                // The ring runs low-left, high-left, high-right, low-right and back to the start
                // to close it. Example: low (0,0), high (10,5) gives POLYGON XY ((0 0,0 5,10 5,10
                // 0,0 0)).
                returnValue = string.Format("INTERSECTS GeomFromText('POLYGON XY (({0} {1}," +
                    "{2} {3},{4} {5},{6} {7},{8} {9}))')",
                    Convert.ToString(UOR2MU_X(lowX), nfi), Convert.ToString(UOR2MU_Y(lowY), nfi), 
                    Convert.ToString(UOR2MU_X(lowX), nfi), Convert.ToString(UOR2MU_Y(highY), nfi),
                    Convert.ToString(UOR2MU_X(highX), nfi), Convert.ToString(UOR2MU_Y(highY), nfi),
                    Convert.ToString(UOR2MU_X(highX), nfi), Convert.ToString(UOR2MU_Y(lowY), nfi),
                    Convert.ToString(UOR2MU_X(lowX), nfi), Convert.ToString(UOR2MU_Y(lowY), nfi));
            }
            else if (constraint == MSSpatialConstraint.Fence)
            {
                // With no fence defined the result stays an empty string.
                if (app.ActiveDesignFile.Fence.IsDefined == true)
                {
                    Point3d[] vertices = app.ActiveDesignFile.Fence.CreateElement().AsVertexList().GetVertices();
                    System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();

                    returnValue = "INTERSECTS GeomFromText('POLYGON XY ((";
                    foreach (Point3d point in vertices)
                    {
                        returnValue += string.Format("{0} {1},", Convert.ToString(UOR2MU_X(point.X), nfi),
                            Convert.ToString(UOR2MU_Y(point.Y), nfi));
                    }
                    // Each vertex adds a trailing comma, and only the last one is trimmed before
                    // the ring is closed.
                    returnValue = returnValue.TrimEnd(',') + "))')";
                }
            }
            else if (constraint == MSSpatialConstraint.MapView && mapView != null)
            {                
                // get active view from previous map
                returnValue = mapView.GetGeometryFilter();

            }

            // Logged at debug priority. The result is an empty string when no filter could be
            // built, e.g. for MapView without a mapView.
            ShowMessage(MessagePriority.Debug, returnValue);
            return returnValue;
        }
        #endregion

        #region Symbology utility functions
        /// <summary>
        /// Convert standard Color to #RRGGBB hex values
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ColorToHexString(System.Drawing.Color color)
        {
            // "X" does not pad, so single digits get a leading zero below. Example:
            // Color(255,10,0) gives "#FF0A00". Alpha is dropped.
            string r = string.Format("{0:X}", color.R);
            string g = string.Format("{0:X}", color.G);
            string b = string.Format("{0:X}", color.B);

            if (r.Length == 1) r = "0" + r;
            if (g.Length == 1) g = "0" + g;
            if (b.Length == 1) b = "0" + b;

            return "#" + r + g + b;
        }

        /// <summary>
        /// Convert a string represenation into a raw color accepted by the Bentley APT and MDL libraries
        /// Raw Color is used in the formats Colors.Color, Weights.Weight, Styles.Style and Levels.Color
        /// 
        /// This represenation is a native version of color and stores the 3 color components (red, 
        /// green, blue) in the lower bits of a 32 bit integer
        /// RGB = FF BB GG RR => Colors.Color; range 0...16777216
        /// Index = AA => Level.Color; range 0...255
        /// Line Weights: AA => level.Weight; range 0...31
        /// Line Styles: AA => Styles.Style; range 0...7
        /// </summary>
        /// <param name="colorStr">color as name, number, hex string or index</param>
        /// <returns></returns>
        public static int GetRawColorFromString(string colorStr)
        {
            int value;
            // A null colorStr throws here. Any form that fails to parse leaves the color black.
            string colorLower = colorStr.ToLower();
            bool indexed = false;

            //black, aqua
            System.Drawing.Color sysColor = System.Drawing.Color.FromName("black");

            if (colorLower.StartsWith("#") == false &&
                colorLower.StartsWith("0x") == false)
            {
                // numeric value
                if (int.TryParse(colorLower, out value) == true)
                {
                    // A plain decimal number is read as packed ARGB, e.g. "255" gives blue 255
                    // with alpha 0. Alpha is not used in the result below.
                    sysColor = System.Drawing.Color.FromArgb(value);
                }
                else
                {
                    // debug for direct color index
                    if(colorStr.StartsWith("idx:", StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        // For example "idx:5" stores 5 in the alpha channel, which is returned
                        // directly as the color index. A value outside 0...255 makes FromArgb
                        // throw.
                        if (int.TryParse(colorStr.Substring(4), out value) == true)
                        {
                            sysColor = System.Drawing.Color.FromArgb(value, 0, 0, 0);
                            indexed = true;
                        }
                    }
                    else
                    {
                        // Names are looked up as known System.Drawing colors. An unrecognised name
                        // gives a zero color, which is black.
                        sysColor = System.Drawing.Color.FromName(colorLower);
                    }
                }
            }
            else
            {
                // hex string
                string inStr = colorLower.Replace("0x", string.Empty).TrimStart('#');
                if (inStr.Length == 6)
                {
                    // Six digits get an opaque alpha, so "#1E90FF" parses as "FF1E90FF". The
                    // HexNumber parse accepts eight digits into a negative int without overflow.
                    inStr = "FF" + inStr;
                }

                if (int.TryParse(inStr, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out value) == true)
                {
                    sysColor = System.Drawing.Color.FromArgb(value);
                }
            }

            if (indexed == true)
            {
                return sysColor.A;
            }
            else
            {
                // Channels are passed in B, G, R order, so the packed value is 0x00BBGGRR.
                // Example: R=0x12, G=0x34, B=0x56 gives 0x563412.
                return app.ActiveModelReference.InternalColorFromRGBColor(RGB(sysColor.B, sysColor.G, sysColor.R));
            }
        }

        /// <summary>
        /// Helper method to process a three value color
        /// </summary>
        /// <param name="r">red value (0...255)</param>
        /// <param name="g">green value</param>
        /// <param name="b">blue value</param>
        /// <returns></returns>
        public static int RGB(int r, int g, int b)
        {
            // Example: RGB(1,2,3) = 0x010203 = 66051. Inputs are not masked, so values above 255
            // spill into the next byte.
            return (((r << 8) + g) << 8) + b;
        }

        /// <summary>
        /// Get color type from an internal raw color value
        /// </summary>
        /// <param name="color">colors 0...255 are indexed, others are RGB values</param>
        /// <returns></returns>
        public static ColorType GetColorTypeFromRawColor(int color)
        {
            // The boundary is exclusive at 256: 255 is still an index, and 256 or any negative
            // value is RGB.
            if (color < 0 || color >= 256)
            {
                return ColorType.Rgb;
            }
            else
            {
                return ColorType.Indexed;
            }
        }

        /// <summary>
        /// Get raw internal (Bentley) color value from standard System color
        /// </summary>
        /// <param name="sysColor"></param>
        /// <returns></returns>
        public static int GetRawColorFromSystemColor(System.Drawing.Color sysColor)
        {
            return app.ActiveModelReference.InternalColorFromRGBColor(RGB(sysColor.B, sysColor.G, sysColor.R));
        }

        /// <summary>
        /// Convert raw DGN rgb color code into a system color including alpha
        /// </summary>
        /// <param name="rawColor"></param>
        /// <returns></returns>
        public static System.Drawing.Color GetSystemColorFromRawColor(int rawColor)
        {
            System.Drawing.Color sysColor = System.Drawing.Color.FromArgb(app.ActiveModelReference.InternalColorToRGBColor(rawColor));
            
            // alpha is always 255; the RGB value has red in its lowest byte (0x00BBGGRR)
            return System.Drawing.Color.FromArgb(255, sysColor.B, sysColor.G, sysColor.R);
        }

        public static ArrayList GetLineStyleList()
        {
            // Names come in the order the file enumerates its line styles.
            ArrayList lineStyles = new ArrayList();

            foreach (LineStyle style in app.ActiveDesignFile.LineStyles)
            {
                lineStyles.Add(style.Name);
            }

            return lineStyles;
        }

        /// <summary>
        /// Get line style picture presentation
        /// </summary>
        /// <param name="lsname"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="drawBackGround"></param>
        /// <returns></returns>
        public static Image GetLineStyleImage(string lsname, int width, int height, bool drawBackGround)
        {
            try
            {
                // The name match is exact and case-sensitive. The result is null when no style
                // matches or the picture call fails.
                foreach (LineStyle style in app.ActiveDesignFile.LineStyles)
                {
                    if (style.Name.Equals(lsname))
                    {
                        return (System.Drawing.Image)style.GetPicture(width, height, drawBackGround);
                    }
                }
            }
            catch (Exception e)
            {
                ShowMessage(MessagePriority.Error, "GetLineStyleImage: " + e.Message);
            }

            return null;
        }
        #endregion

        #region Notes and test
        /// <summary>
        /// Get anchor type from text
        /// </summary>
        /// <param name="just"></param>
        /// <returns></returns>
        public static MsdTextJustification GetJustificationFromText(string just)
        {
            // For example "LeftMiddle" becomes "LeftCenter". Enum.Parse is case-sensitive and
            // throws on unknown names, and that is not caught here.
            just = just.Replace("Middle", "Center");
            // get anchor wanted for text placement from text element
            return (MsdTextJustification)Enum.Parse(typeof(MsdTextJustification), just);
        }

        /// <summary>
        /// Return justification enum from TOPOCAD string value
        /// </summary>
        /// <param name="topocadJust"></param>
        /// <returns></returns>
        public static MsdTextJustification GetJustificationFromTopocadNumber(int topocadJust)
        {
            MsdTextJustification ret = MsdTextJustification.CenterCenter;
            // Only codes 2, 5 and 8 are distinguished, all horizontally centered. Every other code
            // falls back to CenterCenter.
            switch(topocadJust)
            {
                case 2: ret = MsdTextJustification.CenterTop; break;
                case 5: ret = MsdTextJustification.CenterCenter; break;
                case 8: ret = MsdTextJustification.CenterBottom; break;
                default:
                    ret = MsdTextJustification.CenterCenter;
                    break;
            }
            return ret;
        }       
        #endregion
    }
}
