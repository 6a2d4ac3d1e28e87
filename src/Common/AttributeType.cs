/*
 * Shared enumerations used across the add-in. In the code shown, Reader uses MSSpatialConstraint,
 * AttributesUsage and RotationUnits to shape its filter, attributes and rotation, and the Topocad
 * parser sets MapPointType, FillType and MapLayerType on map layers. MessagePriority and
 * MessageAlert are passed to every DgnHelper.ShowMessage call.
 */
using System;

namespace FDOAddIn.Common
{
  public enum AttributeType
  {
    String = 0,
    Int = 1,
    Double = 2,
    Boolean = 3,
    Date = 4
  }

  public enum AttributesUsage
  {
    Always = 0,
    Never = 1,
    ByMapLayer = 2
  }

  public enum ColorType
  {
    None = 0,
    Indexed = 1,
    Rgb = 2,
    ColorBook = 3,
    GradientFill = 4,
    Grayscale = 5
  }

  public enum FillType
  {
    None = 0,
    Opaque = 1,
    Outline = 2
  }

  public enum GeometryDimension
  {
    Dimension_2D = 0,
    Dimension_3D = 1,
    Dimension_2DM = 2,
    Dimension_3DM = 3
  }

  public enum HistoryChangeType
  {
    Missing = 0,
    Added = 1,
    Deleted = 2,
    Replaced = 4
  }

  public enum IndexColorMode
  {
    /// <summary>
    /// UseForBoth is 3, the bitwise OR of UseForBlack (1) and UseForWhite (2).
    /// </summary>
    NotUsed = 0,
    UseForBlack = 1,
    UseForWhite = 2,
    UseForBoth = 3
  }

  /// <summary>
  /// These members have no explicit values, so they are numbered 0 to 3 in the order written, and
  /// reordering them changes those numbers.
  /// </summary>
  public enum MSSpatialConstraint
  {
    View,
    Fence,
    MapView,
    All
  }

  public enum MapLayerDimension
  {
    Undefined = 0,
    Is2D = 1,
    Is3D = 2
  }

  public enum MapLayerType
  {
    Mixed = 0,
    Point = 1,
    Line = 2,
    Polygon = 3,
    Solid = 4,
    File = 5,
    Raster = 6
  }

  public enum MapPointType
  {
    Point = 0,
    Text = 1,
    Symbol = 2
  }

  public enum MessageAlert
  {
    None = 0,
    Dialog = 1,
    Ballon = 2
  }

  public enum MessagePriority
  {
    Information = 0,
    Warning = 1,
    Error = 2,
    Debug = 3
  }

  public enum RotationUnits
  {
    Degrees = 0,
    Radians = 1
  }

  public enum XmlProvider
  {
    Undefined = 0,
    MicroStation = 1,
    Topocad = 2,
    Tekis = 3
  }
}
