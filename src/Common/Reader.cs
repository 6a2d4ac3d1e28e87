/*
 * Turns the features of one map layer into MicroStation elements in the output model. Read chooses
 * a path by the provider of the layer's connection: the DGN file provider attaches a file, and any
 * other provider but raster goes through ReadFDO. ReadFDO builds a filter with CreateFilterString,
 * runs an FDO select, converts each FGF geometry through ElementCreator, adds the element and
 * attaches the feature's attributes. SqlWhere and SpatialConstraint are read by
 * CreateFilterString, so they must be set before Read. The static SQLQuery runs a free SQL
 * statement and returns its first column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


using Bentley.General;
using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation.InteropServices;

using OSGeo.FDO.Commands;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.Commands.SQL;
using OSGeo.FDO.Schema;
using OSGeo.FDO.Common;
using OSGeo.FDO.Runtime;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Connections.Capabilities;
using OSGeo.FDO.Expression;
using OSGeo.FDO.Geometry;
using System.Windows.Forms;
using System.Threading;           // Thread.Sleep()

using FDOAddIn.MS32;

using Microsoft.Win32;

namespace FDOAddIn.Common
{
  /// <summary>
  /// This class is the general FDO reader used by ReadMaplayerCommand.
  /// </summary>
  public class Reader
  {
    /// <summary>
    /// Extra condition, wrapped in parentheses and ANDed with the layer's own query; an empty
    /// string adds nothing, and a null value would throw in CreateFilterString.
    /// </summary>
    public string SqlWhere { get; set; }
    /// <summary>
    /// Any value other than All makes CreateFilterString add the spatial filter passed to Read.
    /// </summary>
    public MSSpatialConstraint SpatialConstraint { get; set; }
    public MapView MapView { get; set; }

    private Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
    /// <summary>
    /// Set to the active model here, but ReadFDO takes it from DgnHelper.GetOutputModel before it
    /// writes any element.
    /// </summary>
    private Bentley.Interop.MicroStationDGN.ModelReference outputModel;
    /// <summary>
    /// Replaced at the start of each ReadFDO call with the connection named by the map layer.
    /// </summary>
    private IConnection currFDOConnection;

    /// <summary>
    /// Object constructor tasked with initiating ReadSettings.
    /// </summary>
    public Reader()
    {
      SqlWhere = string.Empty;
      SpatialConstraint = MSSpatialConstraint.View;
      MapView = null;

      outputModel = DgnHelper.GetActiveModel();
    }

    /// <summary>
    /// Set the model for FDO Data
    /// </summary>
    public void SetOutputModel(string outputModelName)
    {
      outputModel = DgnHelper.GetOutputModel();
    }

    public void Read(MapLayer mapLayer, string spatialFilterStr)
    {
      // The provider string decides the path; a connection name missing from the active map is not
      // handled here.
      string provider = Globals.ActiveMap.GetConnectionInfo(mapLayer.ConnectionName).Provider;
      switch (provider)
      {
        case Globals.ProviderDgnFile:
          ReadFile(mapLayer, spatialFilterStr);
          break;
        case Globals.ProviderDgnRaster:
          ReadRaster(mapLayer, spatialFilterStr);
          break;
        default:
          ReadFDO(mapLayer, spatialFilterStr);
          break;
      }
    }

    /// <summary>
    /// The main component of the entire plug-in, converting FDO data to MS elements.
    /// </summary>
    public void ReadFDO(MapLayer mapLayer, string spatialFilterStr)
    {
      // Declared outside the try so that the finally block can close it on every exit.
      IFeatureReader rdr = null;
      Profiler profileTotalLayerTime = new Profiler();
      Profiler profileInitReading = new Profiler();
      // Kept outside the try so that both outer catch blocks can report how many features were
      // read before the failure.
      int elementNumber = 0;

      try
      {
        // Item #1: START Time stamp procedures
        profileTotalLayerTime.StartTimer("-- Read layer " + mapLayer.FeatureName);
        profileInitReading.StartTimer("Reader Initialize");

        // Item #2-START Initializing Reader
        currFDOConnection = Globals.ActiveMap.GetConnectionInfo(mapLayer.ConnectionName).FDOConnection;
        // These early returns still run the finally block, which disposes whatever
        // Globals.GeometryFactory holds at that moment.
        if (currFDOConnection == null)
        {
          DgnHelper.ShowMessage(MessagePriority.Error, "Read: Connection is <null>", string.Empty, MessageAlert.None);
          return;
        }
        else if (currFDOConnection.ConnectionState != ConnectionState.ConnectionState_Open)
        {
          DgnHelper.ShowMessage(MessagePriority.Error, "Read: The connection for this maplayer is not open", string.Empty, MessageAlert.None);
          return;
        }

        // A null result means the feature class has no geometry property, so the layer cannot
        // produce elements.
        string geometryColumn = AttributeHandler.GetGeometryColumn(mapLayer);
        if (geometryColumn == null)
        {
          DgnHelper.ShowMessage(MessagePriority.Error, "Read: Table <" + mapLayer.TableName + "> has no geometry column. Table skipped.", string.Empty, MessageAlert.None);
          return;
        }

        ISelect selectCmd = (ISelect)currFDOConnection.CreateCommand(CommandType.CommandType_Select);
        selectCmd.SetFeatureClassName(mapLayer.FeatureName);
        // The provider delivers rows in batches of 1000.
        selectCmd.FetchSize = 1000;

        // Create filterstring
        string finalFilterStr = CreateFilterString(mapLayer, geometryColumn, spatialFilterStr);
        // An empty filter leaves the select unfiltered, so every feature of the class is read.
        if (finalFilterStr.Length > 0)
        {
          selectCmd.SetFilter(finalFilterStr);
        }

        rdr = selectCmd.Execute();

        /// WriteGeometry Initialisering Sektion -- Start-
        Globals.GeometryFactory = new FgfGeometryFactory();

        outputModel = DgnHelper.GetOutputModel();

        elementNumber = 0;

        // In raw mode no level or symbology set-up is done, and no attributes are read per
        // feature, so elmAttrs stays null.
        if (!Globals.RawRead)
        {
          // Level and symbology are prepared before ElementCreator.Initiate, which receives the
          // same model and layer.
          DgnHelper.CreateLevel(mapLayer, true);
          mapLayer.InitSymbology(outputModel);
        }
        ElementCreator.Initiate(outputModel, mapLayer);
        /// WriteGeometry Initialisering Sektion -- slut-

        ClassDefinition currClassDef = (ClassDefinition)rdr.GetClassDefinition();
        DgnHelper.ShowMessage(MessagePriority.Information, "Reading maplayer " + mapLayer.LevelName, string.Empty, MessageAlert.None);

        // The same profiler is stopped and restarted, so setup time and reading time are reported
        // separately.
        profileInitReading.StopTimer(true, true);
        profileInitReading.StartTimer("Reading geometries");
        bool readOk = true;

        // Each feature runs in its own try; any exception reports the element number and ends the
        // loop, and the elements already added stay in the model.
        while (readOk)
        {
          try
          {
            if (rdr.ReadNext())
            {
              // Retrieve the geometry object into an array of bytes
              byte[] geometryBytes = rdr.GetGeometry(geometryColumn);

              // Create a geometry from the bytes.

              IGeometry fgfGeometry = Globals.GeometryFactory.CreateGeometryFromFgf(geometryBytes);
              DgnHelper.ShowMessage(MessagePriority.Debug, fgfGeometry.Text, string.Empty, MessageAlert.None);

              // Geometries of a type the layer does not accept are skipped and do not raise
              // elementNumber.
              if (mapLayer.IsGeometryValidForLayer(fgfGeometry.DerivedType))
              {
                string propPositionText = null;
                double rotation = 0.0;

                // Numbers are always parsed with '.' as the decimal separator, whatever the system
                // culture.
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";

                ElementAttributeList elmAttrs = null;

                if (!Globals.RawRead)
                {
                  elmAttrs = new ElementAttributeList(rdr, currClassDef);

                  propPositionText = elmAttrs.GetAttributeValue(mapLayer.AnnotationColumn);
                  // RotationColumn may hold a constant: "12,5" becomes "12.5" and parses to 12.5
                  // for every feature. Otherwise it is taken as a column name and that feature's
                  // value is used, with 0 when the value is null.
                  if (mapLayer.RotationColumn != null)
                  {
                    if (!Double.TryParse(mapLayer.RotationColumn.Replace(',', '.'), NumberStyles.Float, provider, out rotation))
                    {
                      string rotationStr = elmAttrs.GetAttributeValue(mapLayer.RotationColumn);
                      rotation = (rotationStr != null ? Convert.ToDouble(rotationStr.Replace(',', '.'), provider) : 0);
                    }
                  }

                  // With degrees the value is converted, so 90 becomes about 1.5708 radians; in
                  // raw mode rotation stays 0.
                  if (mapLayer.RotationUnit == RotationUnits.Degrees)
                  {
                    rotation = DgnHelper.DegreesToRadians(rotation);
                  }
                }

                /// Create the Element -- begin
                Element newElement = ElementCreator.CreateElement(fgfGeometry, propPositionText, rotation);
                /// Create the Element -- end

                /// Add the Element -- begin
                if (newElement != null)
                {
                  // Only an element whose ID is still 0 is added; an element with another ID is
                  // not added again but can still receive attributes below.
                  if (newElement.ID == 0)
                  {
                    outputModel.AddElement(newElement);
                  }
                  // && binds tighter than ||, so attributes go on with Always, or with ByMapLayer
                  // when the layer's own flag is set; Never and raw mode attach none.
                  if (!Globals.RawRead &&
                      (Globals.UseAttributes == Common.AttributesUsage.Always ||
                       Globals.UseAttributes == Common.AttributesUsage.ByMapLayer && mapLayer.UseAttributes == true))
                  {
                    Globals.AttributeHandler.AddAttributes(newElement, mapLayer.TableName, elmAttrs);
                  }
                }
                else
                {
                  // The feature is identified in the message by its first identity property; in
                  // raw mode its attributes are read for this message only.
                  string id = (elmAttrs ?? new ElementAttributeList(rdr, currClassDef)).GetAttributeValue(currClassDef.IdentityProperties[0].Name);
                  // A feature whose element cannot be created is still counted in elementNumber
                  // after this message.
                  DgnHelper.ShowMessage(MessagePriority.Error, "Cannot create element with ID: " + id, string.Empty, MessageAlert.None);
                }
                /// Add the Element -- end

                elementNumber++;

                //// Display change --- Begin
                if (Globals.ViewRefreshInterval > 100)
                {
                  if (elementNumber % Globals.ViewRefreshInterval == 0)
                  {
                    DgnHelper.RedrawView(0);
                    // A thread cannot finish while joining itself, so this call always waits the
                    // full 10 ms timeout.
                    Thread.CurrentThread.Join(10); // Roder CPU-tiden lidt af sig
                  }
                }

                //// Display change --- End
              }
            }
            else
            {
              // No more rows, so the loop ends normally.
              readOk = false;
            }
          }
          catch (OSGeo.FDO.Common.Exception fdoex)
          {
            // Fatal fejl i maplayeren 
            // Maplayeren kan ikke afbrydes i FDO pt. Den afbrydes dog lige så stille i Microstation ved funktionskaldet.
            string errorPath =
              "FDO exception: Connection=" + mapLayer.ConnectionName + "; Feature name=" + mapLayer.FeatureName + "; Level name=" + mapLayer.LevelName;
            // The message gives the count of features read so far, and errorPath names the
            // connection, feature class and level.
            DgnHelper.ShowMessage(MessagePriority.Error, "Read element # " + elementNumber + ": " + fdoex.Message, errorPath, MessageAlert.None);
            readOk = false;
          }
          catch (System.Exception ex)
          {
            // Fatal fejl i maplayeren 
            // Maplayeren kan ikke afbrydes i FDO pt. Den afbrydes dog lige så stille i Microstation ved funktionskaldet.
            string errorPath =
              "System exception: Connection=" + mapLayer.ConnectionName + "; Feature name=" + mapLayer.FeatureName + "; Level name=" + mapLayer.LevelName;
            DgnHelper.ShowMessage(MessagePriority.Error, "Read element # " + elementNumber + ": " + ex.Message, errorPath, MessageAlert.None);
            readOk = false;
          }
        }

        profileInitReading.StopTimer(true, true);
        profileTotalLayerTime.StopTimer(true, true);

        // An empty result gives no count message.
        if (elementNumber > 0)
        {
          DgnHelper.ShowMessage(MessagePriority.Debug, "Read " + Convert.ToString(elementNumber) + " geometries", string.Empty, MessageAlert.None);
        }
      }
      catch (OSGeo.FDO.Common.Exception fdoex)
      {
        // Catches failures outside the per-feature loop, such as building the select or executing
        // it.
        string errorPath = "Connection=" + mapLayer.ConnectionName + "; Feature name=" + mapLayer.FeatureName + "; Level name=" + mapLayer.LevelName;
        DgnHelper.ShowMessage(MessagePriority.Error, "Read element # " + elementNumber + ": " + fdoex.Message, errorPath, MessageAlert.None);
      }
      catch (System.Exception ex)
      {
        string errorPath = "Connection=" + mapLayer.ConnectionName + "; Feature name=" + mapLayer.FeatureName + "; Level name=" + mapLayer.LevelName;
        DgnHelper.ShowMessage(MessagePriority.Error, "Read element #" + elementNumber + ": " + ex.Message, errorPath, MessageAlert.None);
      }
      finally
      {
        // Runs on every exit, including the early returns, so the FDO reader is closed and
        // disposed and the factory is released.
        if (rdr != null)
        {
          rdr.Close();
          rdr.Dispose();
        }
        if (Globals.GeometryFactory != null)
        {
          Globals.GeometryFactory.Dispose();
        }
      }
    }

    /// <summary>
    /// Attach a file
    /// </summary>
    public void ReadFile(MapLayer mapLayer, string spatialFilterStr)
    {
      /// Add Attachments
      DgnHelper.AttachFile(mapLayer, spatialFilterStr);
    }

    public void ReadRaster(MapLayer mapLayer, string spatialFilterStr)
    {
    }

    /// <summary>
    /// Collect any constraints and combine these into a final version
    /// </summary>
    private string CreateFilterString(MapLayer mapLayer, string geometryColumn, string spatialFilterStr)
    {
      // Example: SqlWhere "A=1", query "B=2", geometry column "GEOM" and spatial filter "INSIDE G"
      // give "(A=1) AND (B=2) AND GEOM INSIDE G". With All the result is "(A=1) AND (B=2)", and
      // with nothing set it is empty.
      string filter;
      string constrainedFilter;
      string extraFilter;

      // MapLayer filter string
      if (SqlWhere.Length > 0)
      {
        constrainedFilter = (mapLayer.Query.Length > 0 ? "(" + SqlWhere + ") AND (" + mapLayer.Query + ")" : ("(" + SqlWhere + ")"));
      }
      else
      {
         constrainedFilter = (mapLayer.Query.Length > 0 ? "(" + mapLayer.Query + ")" : string.Empty);
      }

      // spatial filter string
      if (SpatialConstraint != MSSpatialConstraint.All)
      {
        // The spatial filter string is placed after the geometry column name and a space, so it
        // must begin with the spatial operator.
        extraFilter = geometryColumn + " " + spatialFilterStr;
        filter = (constrainedFilter.Length > 0 ? constrainedFilter + " AND " + extraFilter : extraFilter);
      }
      else
      {
        filter = constrainedFilter;
      }

      return filter;
    }

    /// <summary>
    /// Runs an SQL statement on the active map's connection of that name, opened if it is not.
    /// Returns the first column of each row as text, or null after an error message.
    /// </summary>
    public static List<string> SQLQuery(string connectionName, string sql)
    {
      ISQLDataReader rdr = null;
      try
      {
        ConnectionInfo conInfo = Globals.ActiveMap.GetConnectionInfo(connectionName);
        // A missing or closed connection is connected and then opened before use, so the call can
        // leave it open for later callers.
        if (conInfo.FDOConnection == null || conInfo.FDOConnection.ConnectionState != ConnectionState.ConnectionState_Open)
        {
          conInfo.Connect();
          conInfo.OpenConnection();
        }
        if (!Capabilities.SupportsCommand(conInfo.FDOConnection, CommandType.CommandType_SQLCommand))
        {
          DgnHelper.ShowMessage(MessagePriority.Error, "SQLQuery: The connection " + connectionName + " does not support SQL commands");
          // Returning here still passes through finally, where rdr is null and nothing is closed.
          return null;
        }

        ISQLCommand sqlCmd = (ISQLCommand)conInfo.FDOConnection.CreateCommand(CommandType.CommandType_SQLCommand);
        sqlCmd.SQLStatement = sql;
        rdr = sqlCmd.ExecuteReader();
        List<string> list = new List<string>();
        // Only the first column is read; each row adds its text, or an empty string for NULL, so
        // the list has one entry per row.
        string column = rdr.GetColumnName(0);
        while (rdr.ReadNext())
        {
          list.Add(rdr.IsNull(column) ? string.Empty : rdr.GetString(column));
        }
        // The finally block closes the reader before the list reaches the caller.
        return list;
      }
      catch (OSGeo.FDO.Common.Exception fdoex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "SQLQuery: " + fdoex.Message, sql, MessageAlert.None);
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "SQLQuery: " + ex.Message, sql, MessageAlert.None);
      }
      finally
      {
        if (rdr != null)
        {
          rdr.Close();
        }
      }
      // Reached only after one of the catch blocks, so null means an error message has already
      // been shown.
      return null;
    }
  }
}
