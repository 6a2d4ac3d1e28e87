using OSGeo.FDO.Geometry;
using OSGeo.FDO.Commands;
using OSGeo.FDO.Commands.SpatialContext;
using OSGeo.FDO.Connections;
using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
  /// <summary>
  /// Abstracts spatial information from and used by Feature Class Definition.
  /// </summary>
  public class SpatialContext 
  {
    #region [Constructor]
    /// <summary>
    /// Holds no members, and construction has no effect.
    /// </summary>
    public SpatialContext()
    {
    }
    #endregion

    /// <summary>
    /// Lists each spatial context of the connection (name, description, coordinate system and
    /// extent) through DgnHelper messages. A failure is reported and ends the listing.
    /// </summary>
    public static void GetSpatialContext(IConnection connection)
    {
      DgnHelper.ShowMessage(MessagePriority.Information, "SPATIAL CONTEXTS =======");
      ISpatialContextReader reader = null;
      FgfGeometryFactory factory = new FgfGeometryFactory();
      try
      {
        IGetSpatialContexts getSpatialContexts = (IGetSpatialContexts)connection.CreateCommand(CommandType.CommandType_GetSpatialContexts);
        reader = getSpatialContexts.Execute();
        while (reader.ReadNext())
        {
          DgnHelper.ShowMessage(MessagePriority.Information, "Name: " + reader.GetName());
          DgnHelper.ShowMessage(MessagePriority.Information, "Description: " + reader.GetDescription());
          DgnHelper.ShowMessage(MessagePriority.Information, "Coordinate system: " + reader.GetCoordinateSystem());
          DgnHelper.ShowMessage(MessagePriority.Information, "Coordinate system WKT: " + reader.GetCoordinateSystemWkt());
          byte[] extent = reader.GetExtent();
          DgnHelper.ShowMessage(MessagePriority.Information, "Extent: " + (extent != null ? factory.CreateGeometryFromFgf(extent).Text : string.Empty));
        }
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetSpatialContext: " + ex.Message);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
        factory.Dispose();
      }
    }
  }
}
