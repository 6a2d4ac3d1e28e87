using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using System.Xml;
using System.Xml.Linq;
using System.Drawing;

using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
  // Topocad Features.xml specific
  public class Topocad_MapXMLParser : MapXMLParser
  {
    // Extract the features-xml specific section from the full document and return these as a map layer collection
    public override ArrayList GetMapLayers(XmlDocument xml, string mapName)
    {
      ArrayList mapLayers = new ArrayList();
      XmlNode layerNode;
      try
      {
        // mapName is placed inside a single-quoted XPath literal, so it cannot itself contain a
        // single quote.
        XmlNodeList xnl = xml.SelectNodes("//fdo_map[@name='" + mapName + "']/fdo_layers/fdo_layer");
        for (int i = 0; i < xnl.Count; i++)
        {
          layerNode = xnl.Item(i);
          if (layerNode != null)
          {
            MapLayer mapLayer = this.GetMapLayer(layerNode);
            // A layer node without child nodes gives no layer and is passed over.
            if (mapLayer == null) continue;
            // Priority follows document order and starts at 0.
            mapLayer.Priority = i;
            mapLayers.Add(mapLayer);
          }
        }
      }
      catch (Exception ex)
      {
        // On an error, the layers gathered up to that point are returned.
        DgnHelper.ShowMessage(MessagePriority.Error, "GetMaps: " + ex.Message, string.Empty, MessageAlert.None);
      }
      return mapLayers;
    }

    // Extract information of a fdo_layer xml-node
    public override MapLayer GetMapLayer(XmlNode node)
    {
      MapLayer mapLayer = null;
      try
      {
        // A layer node without child nodes yields null.
        if (node != null && node.HasChildNodes)
        {
          mapLayer = new MapLayer();
          // The "name" attribute is required. From here on, any exception returns the partly
          // filled layer instead of null.
          mapLayer.LevelName = node.Attributes["name"].Value;
  
          XmlNode attribNode;
          attribNode = node.Attributes["sql"]; // sql är en typeattribute
          mapLayer.Query = (attribNode != null ? node.Attributes["sql"].Value : string.Empty);

          // The L&F in Topocad is different to this. There are no guarantee that the first color is the first in the maplayer.
          attribNode = node.Attributes["color"]; 
          if (attribNode != null)
          {
            // The value is stored with red in the lowest byte. FromArgb(int) reads that byte as
            // blue, so the channels are swapped. For example, 255 becomes red.
            System.Drawing.Color c = System.Drawing.Color.FromArgb(Convert.ToInt32(attribNode.InnerText));
            System.Drawing.Color c2 = System.Drawing.Color.FromArgb(c.B, c.G, c.R);
            mapLayer.Color = DgnHelper.GetRawColorFromSystemColor(c2);
          }

          // Topocad Zero is a solid line.
          attribNode = node.Attributes["linetype"]; // Skal findes som child til style, og er ikke en attribute 
          mapLayer.Style = (attribNode != null ? attribNode.InnerText : "0");

          attribNode = node.Attributes["lineweight"];
          // Missing lineweight gives MicroStation weight 0.
          mapLayer.Weight = (attribNode != null ? this.GetLineMSWeight(Convert.ToInt32(attribNode.InnerText)) : 0);

          // Text style is named after the level, so each layer looks up its own style.
          mapLayer.TextInfo.TextStyleName = mapLayer.LevelName;

          foreach (XmlNode child in node.ChildNodes)
          {
            // Child names are matched in lower case here. Unknown children are ignored.
            switch (child.Name.ToLower())
            {
              case "fdo_datasource":
                mapLayer.FeatureName = child.Attributes["name"].Value;
                mapLayer.LayerType = this.GetTopocadLayerType(child.Attributes["types"].Value);
                if (child.HasChildNodes)
                  mapLayer.ConnectionName = this.GetConnectionName(child.FirstChild);
                continue;
              case "fdo_attributes":
                if (child.HasChildNodes)
                  this.GetAttributeInfo(child, ref mapLayer);
                continue;
              case "fdo_entity_style":
                if (child.HasChildNodes)
                  this.GetEntityInfo(child, ref mapLayer);
                continue;
              default:
                continue;
            }
          }
        }
      }
      catch (Exception e)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetMapLayer: " + e.Message, string.Empty, MessageAlert.None);
      }
      return mapLayer;
    }

    // Extract the connection-xml specific section from the full document and return these as a connection collection
    public override Dictionary<string, ConnectionInfo> GetConnections(XmlDocument xml, string mapName)
    {
      Dictionary<string, ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();
      try
      {
        connections.Clear();

        // "//" finds connections at any depth under the map. When names repeat, the first
        // occurrence is kept; one without child nodes has no name and is passed over.
        XmlNodeList xnl = xml.SelectNodes("//fdo_map[@name='" + mapName + "']//fdo_connection");

        for (int i = 0; i < xnl.Count; i++)
        {
          XmlNode child = xnl.Item(i);
          if (this.GetConnectionName(child) != null && !connections.ContainsKey(this.GetConnectionName(child)))
          {
            ConnectionInfo ci = this.GetConnectionInfo(child);
            // A stored password is added as the "Password" parameter. GetConnectString is called
            // again because GetConnectionInfo already called it before the password existed.
            string password = Helper.GetPassword(ci.Name);
            if (password.Length > 0)
            {
              ci.AddParameter("Password", password);
              ci.GetConnectString();
            }
            connections.Add(ci.Name, ci);
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetConnections: " + ex.Message, string.Empty, MessageAlert.None);
      }

      return connections;
    }

    // Extract reading attributes
    public override void GetAttributeInfo(XmlNode node, ref MapLayer mapLayer)
    {
      try
      {
        if (node != null)
        {
          string attribColumn = null;
          string rotColumn = null;

          foreach (XmlNode child in node.ChildNodes)
          {
            XmlNode attribNode = child.Attributes["name"];
            if (attribNode != null)
            {
              // The element attribute is not used. It is kept as a reminder that it exists and is different from the annotation code below.
              ElementAttribute attrib = new ElementAttribute(attribNode.InnerText);
              mapLayer.Attributes.Add(attrib);

              // attribColumn and rotColumn persist across iterations. A child without "name" or
              // "rot_column" therefore reuses the previous child's value.
              attribColumn = attribNode.InnerText.ToUpper();
            }

            attribNode = child.Attributes["display"];
            // A missing "display" counts as 0. Only 1 turns the layer into a text layer.
            int display = (attribNode != null ? Convert.ToInt32(attribNode.InnerText) : 0);

            attribNode = child.Attributes["rot_column"];
            if (attribNode != null)
            {
              rotColumn = attribNode.InnerText.ToUpper();
            }

            if (child.HasChildNodes)
            {
              // Only the first child is examined for position information.
              this.GetPropPositionInfo(child.FirstChild, ref mapLayer);
            }

            // Er posten et tekstlag, skal der hentes formatteringsoplysninger
            if (display == 1 && attribColumn != null)
            {
              // If several children have display 1, the last one wins.
              mapLayer.AnnotationColumn = attribColumn;
              mapLayer.RotationColumn = rotColumn;

              mapLayer.UseAttributes = true;
              mapLayer.PointType = MapPointType.Text;
            }
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetAttributeInfo: " + ex.Message, string.Empty, MessageAlert.None);
      }
    }

    /// <summary>
    /// Extract position information from a fdo_attributes node.
    /// </summary>
    public void GetPropPositionInfo(XmlNode node, ref MapLayer mapLayer)
    {
      XmlNode attribNode = null;
      // The element name is compared case-sensitively.
      if (node.Name.Equals("PropPos"))                                         // GIS Topocad
      {
        attribNode = node.Attributes["prop_name"];
        if (attribNode != null)
        {
          // Unlike the other column names, this one is not upper-cased.
          mapLayer.AnnotationColumn = attribNode.InnerText;
        }

        attribNode = node.Attributes["font"];
        if (attribNode != null)
        {
          mapLayer.TextInfo.FontName = attribNode.InnerText;
        }

        attribNode = node.Attributes["x_axis"];
        if (attribNode != null)
        {
          // x_axis holds space-separated numbers, and only the first becomes the text size. "2.5
          // 0" gives 2.5.
          string[] deltaX = attribNode.InnerText.Split(' ');
          NumberFormatInfo provider = new NumberFormatInfo();
          provider.NumberDecimalSeparator = ".";

          mapLayer.TextInfo.TextSize = Convert.ToDouble(deltaX[0], provider);
        }

        attribNode = node.Attributes["justification"];
        if (attribNode != null)
        {
          mapLayer.TextInfo.Justification = DgnHelper.GetJustificationFromTopocadNumber(Convert.ToInt32(attribNode.InnerText));
        }

        // Called after all text fields are set, so the parameters reflect them.
        mapLayer.TextInfo.InitParameters(null);
      }
    }

    // Extract connection information
    public override ConnectionInfo GetConnectionInfo(XmlNode node)
    {
      ConnectionInfo connInfo = null;
      string provider = null;

      try
      {
        if (node != null && node.HasChildNodes)
        {
          // The placeholder name is replaced on the next line.
          connInfo = new ConnectionInfo("Dummy Name");
          connInfo.Name = node.Attributes["name"].Value;

          provider = node.Attributes["provider"].Value;
          string installedProvider = ConnectionHandler.GetInstalledProvider(provider);

          // An unknown provider returns a ConnectionInfo that has a name but no provider or
          // parameters, not null.
          if (installedProvider != null)
          {
            connInfo.Provider = installedProvider;
            foreach (XmlNode child in node.ChildNodes)
            {
              // Each child element's name becomes a parameter name. Spaces and line breaks are
              // trimmed from the value.
              string value = child.InnerText.Trim(' ', '\n', '\r');
              connInfo.AddParameter(child.Name, value);
            }
            connInfo.GetConnectString();
          }
          else
          {
            DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionInfo: Cannot find a provider matching " + provider, string.Empty, MessageAlert.None);
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionInfo: " + ex.Message, string.Empty, MessageAlert.None);
      }
      return connInfo;
    }

    // Extract connection name information
    public string GetConnectionName(XmlNode node)
    {
      string connectionName = null;
      try
      {
        if (node != null)
        {
          if (node.HasChildNodes)
          {
            // The name is read only when the node has children. Otherwise the result is null.
            connectionName = node.Attributes["name"].Value;
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionName: " + ex.Message, string.Empty, MessageAlert.None);
      }
      return connectionName;
    }

    // Extract the layer information specific to the entity in question.
    private void GetEntityInfo(XmlNode node, ref MapLayer mapLayer)
    {
      try
      {
        if (node != null)
        {
          foreach (XmlNode child in node.ChildNodes)
          {
            // Unlike GetMapLayer, child names are matched case-sensitively here.
            switch (child.Name)
            {
              case "fdo_point_style":
                XmlNode attribNode = child.Attributes["symbol"];
                mapLayer.Symbol = (attribNode != null ? attribNode.InnerText : null);
                // Text always wins over symbol, whichever style element comes first, because the
                // text style sets Text unconditionally.
                if (mapLayer.PointType != MapPointType.Text)              // Is the layer not text?
                {
                  mapLayer.PointType = MapPointType.Symbol;
                }
                break;

              case "fdo_polygon_style":
                attribNode = child.Attributes["fill_color"];
                if (attribNode != null)
                {
                  System.Drawing.Color c = System.Drawing.Color.FromArgb(Convert.ToInt32(attribNode.InnerText));
                  System.Drawing.Color c2 = System.Drawing.Color.FromArgb(c.B, c.G, c.R);
                  mapLayer.FillColor = DgnHelper.GetRawColorFromSystemColor(c2);
                  // Any fill colour makes the fill type Outline.
                  mapLayer.FillType = FillType.Outline;
                }

                break;


              case "fdo_text_style":
                XmlNode tmpNode;
                mapLayer.PointType = MapPointType.Text;

                tmpNode = child.Attributes["font"];
                if (tmpNode != null)
                {
                  mapLayer.TextInfo.FontName = tmpNode.InnerText;
                }

                tmpNode = child.Attributes["height"];
                if (tmpNode != null)
                {
                  NumberFormatInfo provider = new NumberFormatInfo();
                  provider.NumberDecimalSeparator = ".";
                  mapLayer.TextInfo.TextSize = Convert.ToDouble(tmpNode.InnerText, provider);
                }

                tmpNode = child.Attributes["ju"];
                if (tmpNode != null)
                {
                  mapLayer.TextInfo.Justification = DgnHelper.GetJustificationFromTopocadNumber(Convert.ToInt32(tmpNode.InnerText));
                }

                tmpNode = child.Attributes["text_col"];
                if (tmpNode != null)
                {
                  mapLayer.AnnotationColumn = tmpNode.InnerText.ToUpper();
                }

                tmpNode = child.Attributes["rot_col"];
                if (tmpNode != null)
                {
                  mapLayer.RotationColumn = tmpNode.InnerText.ToUpper();
                }

                tmpNode = child.Attributes["flags"];
                //  From Topocad Traassembly
                //  - Rotate (optional); 0 = No, 1 = East, 2 = GridNorth(not Topocad yet),
                //      3 = west, 4 = AzimuthNorth(not Topocad yet), 5 = Dynamic Rotation
                //  - Layout (only in Point Layout); 0 = Show one object per field value, 1 = Show one object per database row
                //  - AllowUnderline (was used before Topocad3 replaced the point shadow with underline); 0 = No, 1 = Yes
                //  - Selectable; 0 = No, 1 = Yes;  objects are not selectable..
                //  - FatText; 0 = No, 1 = Yes; Not implemented completely
                //  - Always on; 0 = No, 1 = Yes - item is not implemented..

                //  From Topocad SDK doc. . .
                //  - Rotation col	string	the full database column name of a rotation column (including any relation to the table) for a point layer
                //    (overruled by an optional point property with rotation), or empty
                //  - Flags	bool[6]	array, bool is an int with 0=false, 1=true
                //    0=rotate, 1=all posible posible, 2=point layout
                //    1=allow auto underline at point layout
                //    2=selectable
                //    3=fat text at text layout
                //    4=always show at text layout

                mapLayer.TextInfo.InitParameters(null);

                break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetEntityInfo: " + ex.Message, "", MessageAlert.None);
      }
    }

    // Write the map in the form GetMapLayers and GetConnections read back: each layer holds its
    // connection inside fdo_datasource. Unselected layers are written only when saveAll is set,
    // and passwords are never written.
    public override void SaveAsXML(Map map, string fileName, bool saveAll)
    {
      try
      {
        XElement layersElement = new XElement("fdo_layers");
        map.Reset();
        foreach (MapLayer mapLayer in map)
        {
          if (!mapLayer.IsSelected && !saveAll)
            continue;

          // Inverse of GetLineMSWeight: MS weight w > 0 is Topocad 6 + 2w, up to MS weight 9.
          XElement layerElement = new XElement("fdo_layer",
            new XAttribute("name", mapLayer.LevelName),
            AttributeOrNull("sql", mapLayer.Query),
            new XAttribute("color", this.GetTopocadColor(mapLayer.Color)),
            AttributeOrNull("linetype", mapLayer.Style),
            new XAttribute("lineweight", mapLayer.Weight > 0 ? 6 + 2 * Math.Min(mapLayer.Weight, 9) : 0));

          XElement sourceElement = new XElement("fdo_datasource",
            AttributeOrNull("name", mapLayer.FeatureName),
            AttributeOrNull("types", mapLayer.LayerTypes));
          ConnectionInfo connection;
          if (mapLayer.ConnectionName != null && map.Connections.TryGetValue(mapLayer.ConnectionName, out connection))
          {
            XElement connectionElement = new XElement("fdo_connection",
              new XAttribute("name", connection.Name),
              AttributeOrNull("provider", connection.Provider));
            if (connection.ConnectionParams != null)
            {
              foreach (KeyValuePair<string, string> param in connection.ConnectionParams)
              {
                if (param.Key.ToLower() != "password")
                  connectionElement.Add(new XElement(param.Key, param.Value));
              }
            }
            sourceElement.Add(connectionElement);
          }
          layerElement.Add(sourceElement);

          if (mapLayer.Attributes.Count > 0)
          {
            XElement attributesElement = new XElement("fdo_attributes");
            foreach (ElementAttribute attribute in mapLayer.Attributes)
              attributesElement.Add(new XElement("fdo_attribute", new XAttribute("name", attribute.Name)));
            layerElement.Add(attributesElement);
          }

          XElement styleElement = new XElement("fdo_entity_style");
          if (mapLayer.PointType == MapPointType.Symbol)
            styleElement.Add(new XElement("fdo_point_style", AttributeOrNull("symbol", mapLayer.Symbol)));
          // A fill colour reads back as an Outline fill, the only fill type this format holds.
          if (mapLayer.FillType == FillType.Outline)
            styleElement.Add(new XElement("fdo_polygon_style", new XAttribute("fill_color", this.GetTopocadColor(mapLayer.FillColor))));
          if (mapLayer.PointType == MapPointType.Text)
          {
            // Inverse of GetJustificationFromTopocadNumber.
            int ju = mapLayer.TextInfo.Justification == Bentley.Interop.MicroStationDGN.MsdTextJustification.CenterTop ? 2
              : mapLayer.TextInfo.Justification == Bentley.Interop.MicroStationDGN.MsdTextJustification.CenterBottom ? 8 : 5;
            styleElement.Add(new XElement("fdo_text_style",
              AttributeOrNull("font", mapLayer.TextInfo.FontName),
              new XAttribute("height", mapLayer.TextInfo.TextSize.ToString(CultureInfo.InvariantCulture)),
              new XAttribute("ju", ju),
              AttributeOrNull("text_col", mapLayer.AnnotationColumn),
              AttributeOrNull("rot_col", mapLayer.RotationColumn)));
          }
          if (styleElement.HasElements)
            layerElement.Add(styleElement);

          layersElement.Add(layerElement);
        }

        XDocument resultDoc = new XDocument(new XElement("fdo_maps",
          new XElement("fdo_map", new XAttribute("name", map.MapName), layersElement)));
        resultDoc.Save(fileName);
      }
      catch (Exception e)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "SaveAsXML: " + e.Message, string.Empty, MessageAlert.None);
      }
    }

    // A raw DGN colour as Topocad stores it, red in the lowest byte (the inverse of GetMapLayer).
    private int GetTopocadColor(int rawColor)
    {
      System.Drawing.Color c = DgnHelper.GetSystemColorFromRawColor(rawColor);
      return DgnHelper.RGB(c.B, c.G, c.R);
    }

    // Convert Topocad Weights to MS. The first 8 are equal, must also be equal to MS 0, and the TopocadWeight is by 0 based.
    private int GetLineMSWeight(int topoWeight)
    {
      // The index is the Topocad weight. 0 to 7 map to 0, then each pair maps to the next weight:
      // 8 and 9 give 1, and 12 and 13 give 3, up to 25 giving 9. Out-of-range input falls back to
      // 0.
      int[] dgnWeights = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9 };
      try
      {
        return dgnWeights[topoWeight];
      }
      catch
      {
        return dgnWeights[0];
      }
    }

    // Convert from a Topocad layer type into a common layer type
    private MapLayerType GetTopocadLayerType(string types)
    {
      byte i;
      MapLayerType lt = MapLayerType.Mixed;
      // Codes are separated by '|' and each must be an integer, or Convert throws. "1|4" gives
      // Point, "1|2" gives Mixed, and unrecognised codes are skipped, so "9|1" gives Point.
      string[] values = types.Split('|');

      int typeOfEntity = 0;
      int known = 0;
      for (i = 0; i < values.Length; i++)
      {
        typeOfEntity = Convert.ToInt32(values[i]);
        switch (typeOfEntity)
        {
          case 1:
          case 4:
            lt = (known++ > 0 && lt != MapLayerType.Point ? MapLayerType.Mixed : MapLayerType.Point);
            break;
          case 2:
          case 5:
          case 10:
          case 12:
            lt = (known++ > 0 && lt != MapLayerType.Line ? MapLayerType.Mixed : MapLayerType.Line);
            break;
          case 3:
          case 6:
          case 11:
          case 13:
            lt = (known++ > 0 && lt != MapLayerType.Polygon ? MapLayerType.Mixed : MapLayerType.Polygon);
            break;
          default:
            continue;
        }
      }
      return lt;
    }
  }
}
