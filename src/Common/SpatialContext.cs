using OSGeo.FDO.Geometry;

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
  }
}
