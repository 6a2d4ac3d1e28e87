/*
 * Reads map definitions from an XML document into MapLayer, ConnectionInfo and AttributePickList
 * objects, and writes a Map back out in the same layout. GetMapLayers selects map_layer elements
 * and hands each one to GetMapLayer, which reads the layer's own children. GetMapLayer passes
 * entity_style blocks through GetEntityInfo to the point, polygon and text readers, and attributes
 * blocks to GetAttributeInfo; all of these fill one shared MapLayer passed by reference.
 * Connections, pick lists and global parameters are read separately from the whole document, and
 * SaveAsXML writes the element and attribute names these readers look for. Every public method
 * catches its own exceptions and reports them with DgnHelper.ShowMessage, and those that return a
 * value return what they had built up to the failure.
 */
namespace FDOAddIn.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    // FDOAddIn specific
    using global::FDOAddIn.Common;
    using global::FDOAddIn.MS32;

    /// <summary>
    /// Specialized XML parser for MS
    /// </summary>
    public class MS_MapXMLParser : MapXMLParser
    {
        /// <summary>
        /// Get map layer definitions from the document
        /// </summary>
        /// <returns>List with map layers</returns>
        public override ArrayList GetMapLayers(XmlDocument xml, string mapName)
        {
            ArrayList mapLayers = new ArrayList();

            try
            {
                XmlNode node;

                XmlNodeList mapNodes = null;
                // A null mapName takes the layers of every fdo_map in the document; otherwise only
                // maps whose name attribute equals mapName exactly are used. The name is quoted
                // through ToXPathLiteral so that quote characters in it cannot end the XPath
                // string early.
                if (mapName == null)
                {
                    mapNodes = xml.SelectNodes("//fdo_map//map_layer");
                }
                else
                {
                    mapNodes = xml.SelectNodes("//fdo_map[@name=" + ToXPathLiteral(mapName) + "]//map_layer");
                }

                // SelectNodes returns an empty list rather than null when nothing matches, so a
                // missing map simply produces an empty ArrayList.
                for (int i = 0; i < mapNodes.Count; i++)
                {
                    node = mapNodes.Item(i);

                    if (node != null)
                    {
                        MapLayer mapLayer = this.GetMapLayer(node);
                        // A map_layer without child nodes gives no layer and is passed over.
                        if (mapLayer == null) continue;
                        // The default priority is the layer's position in document order, counted
                        // across every matching map. An explicit priority child read inside
                        // GetMapLayer takes precedence; 0, which SaveAsXML leaves out, counts as none.
                        if (mapLayer.Priority == 0) mapLayer.Priority = i;
                        // Worked example: three layers without a priority child get 0, 1 and 2. If
                        // the second one has <priority>5</priority>, it keeps 5, while the others
                        // still get 0 and 2, because i counts every matched node.
                        mapLayers.Add(mapLayer);
                    }
                }
            }
            catch (Exception e)
            {
                // GetMapLayer catches its own errors, so this catch mostly sees failures of the
                // XPath selection itself; any layers already added are still returned.
                DgnHelper.ShowMessage(MessagePriority.Error, "GetMaps: " + e.Message);
            }

            return mapLayers;
        }

        /// <summary>
        /// Build an XPath string literal that is safe for any value
        /// </summary>
        /// <param name="value">The value to quote</param>
        /// <returns>XPath literal expression</returns>
        private static string ToXPathLiteral(string value)
        {
            // XPath 1.0 string literals have no escape character, so the value is wrapped in
            // whichever quote it does not contain. For example, abc becomes 'abc' and it's becomes
            // "it's".
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            // When both quote kinds are present, each apostrophe is split out into its own
            // double-quoted piece and the pieces are joined by concat, so a'b"c becomes
            // concat('a',"'",'b"c'). Because the value holds at least one apostrophe, concat
            // always gets the two or more arguments it requires.
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Get map layer infomation from "map_layer" node. 
        /// </summary>
        /// <param name="node">The parent node for entries about the layer</param>
        /// <returns>Collection with data for a layer</returns>
        public override MapLayer GetMapLayer(XmlNode node)
        {
            MapLayer mapLayer = null;
            int intValue = 0;
            double doubleValue = 0.0;
            // Fixing '.' as the decimal separator makes transparency parsing independent of the
            // current culture.
            System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
            numberFormat.NumberDecimalSeparator = ".";

            try
            {                
                // A map_layer with no children yields null, which GetMapLayers skips. The name and
                // type attributes are required: if either is missing, reading it throws, the catch
                // below reports it, and the layer created so far is returned.
                if (node != null && node.HasChildNodes)
                {
                    mapLayer = new MapLayer();
                    mapLayer.LevelName = node.Attributes["name"].Value;
                    // Enum.Parse is case-sensitive here, so type and prefered_type must match a
                    // MapLayerType name exactly, as SaveAsXML writes them with ToString.
                    // prefered_type is optional and defaults to Mixed.
                    mapLayer.LayerType = (MapLayerType)Enum.Parse(typeof(MapLayerType), node.Attributes["type"].Value);
                    mapLayer.PreferedGeometryType = (node.Attributes.GetNamedItem("prefered_type") != null ? (MapLayerType)Enum.Parse(typeof(MapLayerType), node.Attributes["prefered_type"].Value) : MapLayerType.Mixed);
                    // FillType starts as None and changes only if a polygon_style block is read
                    // later in this loop.
                    mapLayer.FillType = FillType.None;

                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Child names are lowercased, so matching at this level ignores letter
                        // case. The entity_style readers compare names exactly. Unknown children
                        // are ignored.
                        switch (childNode.Name.ToLower())
                        {
                            case "connection":
                                mapLayer.ConnectionName = childNode.InnerText;
                                break;
                            case "feature_class":
                                mapLayer.FeatureName = childNode.InnerText;
                                break;
                            case "query":
                                mapLayer.Query = childNode.InnerText;
                                break;
                            case "element_template":
                                mapLayer.ElementTemplateName = childNode.InnerText;
                                break;
                            // This sets the same TextStyleName as a text_style child inside a
                            // text_style block; whichever of the two comes later in document order
                            // wins.
                            case "textstyle":
                                mapLayer.TextInfo.TextStyleName = childNode.InnerText;
                                break;

                            case "color":
                                // An empty color element gives raw color 0. Any other text goes
                                // through DgnHelper.GetRawColorFromString, and SaveAsXML writes
                                // this value through DgnHelper.ColorToHexString.
                                mapLayer.Color = (childNode.InnerText.Length > 0 ? DgnHelper.GetRawColorFromString(childNode.InnerText) : 0);
                                break;
                            case "weight":
                                // Text that is not an integer leaves Weight at its current value
                                // instead of throwing; priority below is handled the same way.
                                if (int.TryParse(childNode.InnerText, out intValue))
                                {
                                    mapLayer.Weight = intValue;
                                }
                                break;
                            case "linestyle":
                                mapLayer.Style = childNode.InnerText;
                                break;
                            case "priority":                                
                                if (int.TryParse(childNode.InnerText, out intValue))
                                {
                                    mapLayer.Priority = intValue;
                                }
                                break;
                            case "transparency":
                                // Any comma is turned into a point first, so both 0,5 and 0.5
                                // parse to 0.5 with the point-separated format. Text that still
                                // fails to parse leaves Transparency unchanged.
                                if (double.TryParse(childNode.InnerText.Replace(',', '.'), System.Globalization.NumberStyles.Float, numberFormat, out doubleValue))
                                {
                                    mapLayer.Transparency = doubleValue;
                                }
                                break;

                            // Each entity_style element is handled on its own. SaveAsXML writes
                            // separate entity_style elements for polygon, text and point styles,
                            // so a saved layer can pass through here up to three times.
                            case "entity_style":
                                if (childNode.HasChildNodes)
                                {
                                    GetEntityInfo(childNode, ref mapLayer);
                                }
                                break;
                            // An attributes element without children is skipped entirely, so its
                            // UseAttributes attribute is not read in that case.
                            case "attributes":
                                if (childNode.HasChildNodes)
                                {
                                    GetAttributeInfo(childNode, ref mapLayer);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures here come from this method's own parsing, such as a missing name
                // attribute or an unknown layer type; the layer is returned as read up to that
                // point.
                DgnHelper.ShowMessage(MessagePriority.Error, "GetMapLayer: " + e.Message);
            }

            return mapLayer;
        }

        /// <summary>
        /// Get the connections in the text
        /// </summary>
        /// <returns>Dictionary with connection definitions</returns>
        public override Dictionary<string, ConnectionInfo> GetConnections(XmlDocument xml, string mapName)
        {
            Dictionary<string, ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();

            try
            {
                connections.Clear();

                // The XPath spans the whole document, so connections under every fdo_map are
                // collected, not only those of one map.
                XmlNodeList connectionNodes = xml.SelectNodes("//connections/connection");
                
                XmlNode tempNode;
                for (int i = 0; i < connectionNodes.Count; i++)
                {
                    tempNode = connectionNodes.Item(i);
                    // A connection without a name attribute throws here, which ends the loop and
                    // returns the connections gathered so far.
                    string connectionName = tempNode.Attributes["name"].Value;
                    ConnectionInfo connectionInfo = this.GetConnectionInfo(tempNode);

                    // When names repeat, the first connection in document order is kept and later
                    // ones are dropped without a message.
                    if (!connections.ContainsKey(connectionName))
                    {
                        connectionInfo.GetConnectString();
                        connections.Add(connectionName, connectionInfo);
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetConnections: " + e.Message);
            }

            return connections;
        }

        /// <summary>
        /// Get provider, name and parameters of a connection node
        /// </summary>
        /// <returns>Connection information</returns>
        public override ConnectionInfo GetConnectionInfo(XmlNode node)
        {
            ConnectionInfo connectionInfo = null;
            string providerName = string.Empty;

            try
            {
                // The object starts with a placeholder name, which is replaced only when the node
                // has children; a connection element with no parameters keeps the placeholder.
                connectionInfo = new ConnectionInfo("Dummy Name");

                providerName = node.Attributes["provider"].Value;
                // The provider attribute is resolved to an installed provider. When none matches,
                // the error is reported and the object is still returned, with its placeholder
                // name and no provider set here, so callers always receive a non-null value.
                string installedProvider = ConnectionHandler.GetInstalledProvider(providerName);

                if (installedProvider != null)
                {
                    connectionInfo.Provider = installedProvider;

                    if (node != null && node.HasChildNodes)
                    {
                        connectionInfo.Name = node.Attributes["name"].Value;

                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            // Every child element becomes a parameter keyed by its element name,
                            // the reverse of SaveAsXML, which writes each parameter as a child
                            // element. Because SaveAsXML leaves out any parameter named password,
                            // a saved connection reads back without one.
                            connectionInfo.AddParameter(childNode.Name, childNode.InnerText);
                        }

                        connectionInfo.GetConnectString();
                    }
                }
                else
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionInfo: Cannot find a provider matching " + providerName);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionInfo: " + e.Message);
            }

            return connectionInfo;
        }

        /// <summary>
        /// Get attribute pick lists
        /// </summary>
        /// <returns>List containing Pick lists</returns>
        public override ArrayList GetPickLists(XmlDocument xml)
        {
            ArrayList pickLists = new ArrayList();
             
            try
            {
                XmlNodeList pickListNodes = xml.SelectNodes("//pick_lists/pick_list");

                XmlNode tempNode;
                for (int i = 0; i < pickListNodes.Count; i++)
                {
                    tempNode = pickListNodes.Item(i);
                    // GetPickList catches its own errors. If the name attribute is missing it
                    // returns null, and that null is added to the list as is.
                    AttributePickList pickList = this.GetPickList(tempNode);
                    pickLists.Add(pickList);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetPickLists: " + e.Message);
            }

            return pickLists;
        }

        /// <summary>
        /// Builds one pick list from a pick_list element. The name attribute is required, the query
        /// and connection come from optional attributes, and fixed items are read from the children
        /// only when there is no query.
        /// </summary>
        public override AttributePickList GetPickList(XmlNode node)
        {
            AttributePickList pickList = null;

            try
            {
                pickList = new AttributePickList(node.Attributes["name"].Value);

                // The attribute is handled as an XmlNode; an attribute's InnerText is its value.
                XmlNode queryNode = node.Attributes["query"];
                if (queryNode != null)
                {
                    pickList.Query = queryNode.InnerText;
                }

                // Get connection from parameter
                queryNode = node.Attributes["connection"];

                if (queryNode != null)
                {
                    pickList.ConnectionName = queryNode.InnerText;
                }

                // A query-backed list takes no items from the file, matching SaveAsXML, which
                // writes items only when Query is null. Each child must carry a value and an
                // unsigned integer id; a missing attribute or an id such as -1 throws, and the
                // items read before it are kept.
                if (pickList.Query == null && node.HasChildNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        string value = childNode.Attributes["value"].Value;
                        uint id = uint.Parse(childNode.Attributes["id"].Value);
                        pickList.Add(new AttributePickListItem(value, id));
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetPickList: " + e.Message);
            }

            return pickList;
        }

        /// <summary>
        /// Get global information from the FDO definitions.
        /// </summary>
        /// <param name="parameter">The parameter to find</param>
        /// <returns>Value found in the file or null</returns>
        public override string GetGlobalParameter(XmlDocument xml, string parameter)
        {
            XmlNode node;
            string returnString = null;

            try
            {
                // parameter is an element name, searched at any depth under any fdo_map, and the
                // first match in document order is used. SaveAsXML writes dimension and
                // global_query at this level.
                node = xml.SelectSingleNode("//fdo_map//" + parameter);
                // A missing element and an empty one both give null, so callers cannot tell them
                // apart.
                if (node != null && node.InnerText.Length > 0)
                {
                    returnString = node.InnerText;
                }                 
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetGlobalParameter: " + e.Message);
            }

            return returnString;
        }

        /// <summary>
        /// Get attribute information for a layer
        /// </summary>
        /// <param name="node">the parent node</param>
        public override void GetAttributeInfo(XmlNode node, ref MapLayer mapLayer)
        {
            try
            {
                if (node != null)
                {
                    // UseAttributes is optional. bool.Parse accepts True or False in any letter
                    // case, including the lowercase true that SaveAsXML writes through XAttribute;
                    // any other text throws.
                    if (node.Attributes["UseAttributes"] != null)
                    {
                        mapLayer.UseAttributes = bool.Parse(node.Attributes["UseAttributes"].Value);
                    }

                    XmlNode nameAttribute;

                    // Every child is treated as an attribute definition whatever its element name;
                    // SaveAsXML writes them as attribute elements.
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        string attributeName = null;
                        string pickList = null;
                        AttributeType dataType = AttributeType.String;

                        nameAttribute = childNode.Attributes["name"];
                        if (nameAttribute != null && nameAttribute.InnerText.Length > 0)
                        {
                            attributeName = nameAttribute.InnerText;
                        }

                        nameAttribute = childNode.Attributes["data_type"];
                        if (nameAttribute != null && nameAttribute.InnerText.Length > 0)
                        {
                            // data_type defaults to String. An unknown name makes Enum.Parse
                            // throw, and the catch below then ends the loop, keeping the
                            // attributes already added.
                            dataType = (AttributeType)Enum.Parse(typeof(AttributeType), nameAttribute.InnerText);
                        }

                        nameAttribute = childNode.Attributes["pick_list"];
                        if (nameAttribute != null && nameAttribute.InnerText.Length > 0)
                        {
                            pickList = nameAttribute.InnerText;
                        }

                        // Children without a non-empty name attribute add nothing to the layer.
                        if (attributeName != null)
                        {
                            ElementAttribute attribute = new ElementAttribute(attributeName, null, dataType);
                            attribute.PickListName = pickList;
                            mapLayer.Attributes.Add(attribute);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetAttributeInfo: " + e.Message);
            }
        }

        /// <summary>
        /// Get information about element style used in a layer in a map
        /// </summary>
        /// <param name="node">the parent node</param>
        private void GetEntityInfo(XmlNode node, ref MapLayer mapLayer)
        {
            try
            {
                if (node != null)
                {                    
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Names are matched exactly here. An exception from a style reader ends
                        // the loop for this entity_style, so later styles inside the same block
                        // are skipped, while GetMapLayer goes on with its other children.
                        switch (childNode.Name)
                        {
                            case "point_style":
                                GetPointInfo(childNode, ref mapLayer);
                                break;
                            case "polygon_style":
                                GetPolygonInfo(childNode, ref mapLayer);
                                break;
                            case "text_style":
                                GetTextInfo(childNode, ref mapLayer);
                                break;
                            case "dgn_style":
                                GetDgnInfo(childNode, ref mapLayer);
                                break;
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetEntityInfo: " + e.Message);
            }
        }

        /// <summary>
        /// Set polygon specific informatio
        /// </summary>
        private void GetPolygonInfo(XmlNode node, ref MapLayer mapLayer)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    string nodeName = childNode.Name;

                    switch (nodeName)
                    {
                        case "fillcolor":
                            mapLayer.FillColor = (childNode.InnerText.Length > 0 ? DgnHelper.GetRawColorFromString(childNode.InnerText) : 0);
                            // A fillcolor makes the layer filled, as Outline unless a filltype
                            // after it (as SaveAsXML writes it) names the type. Without either,
                            // FillType stays None, as set in GetMapLayer.
                            mapLayer.FillType = FillType.Outline;
                            break;
                        case "filltype":
                            // filltype must be an exact FillType name; an unknown one throws up to
                            // GetEntityInfo.
                            mapLayer.FillType = (FillType)Enum.Parse(typeof(FillType), childNode.InnerText);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set current point type and point information
        /// </summary>
        private void GetPointInfo(XmlNode node, ref MapLayer mapLayer)
        {
            // assume graphical point. Point text styles are set in "text_style"
            mapLayer.PointType = MapPointType.Symbol;

            // PointType becomes Symbol even for an empty point_style. Because GetTextInfo sets
            // Text, whichever of point_style and text_style comes later decides PointType;
            // SaveAsXML writes the text block before the point block.
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    string nodeName = childNode.Name;

                    switch (nodeName)
                    {
                        case "symbol":
                            mapLayer.Symbol = childNode.InnerText;
                            break;
                        case "symbol_scale":
                            System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
                            numberFormat.NumberDecimalSeparator = ".";
                            double dblValue = 1.0;
                            // Unlike transparency, no comma is replaced here, so 1,5 fails to
                            // parse and SymbolScale keeps its previous value.
                            if (double.TryParse(childNode.InnerText, System.Globalization.NumberStyles.Float, numberFormat, out dblValue))
                            {
                                mapLayer.SymbolScale = dblValue;

                            }
                            break;
                        case "rotation_unit":
                            // An unknown rotation unit name makes Enum.Parse throw up to
                            // GetEntityInfo.
                            mapLayer.RotationUnit = (RotationUnits)Enum.Parse(typeof(RotationUnits), childNode.InnerText);
                            break;
                        case "rotation_column":
                            mapLayer.RotationColumn = childNode.InnerText;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set text specific info
        /// </summary>
        private void GetTextInfo(XmlNode node, ref MapLayer mapLayer)
        {
            if (node.HasChildNodes)
            {
                // An empty text_style element leaves PointType and all text settings untouched.
                mapLayer.PointType = MapPointType.Text;

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    string nodeName = childNode.Name;

                    switch (nodeName)
                    {
                        case "text_style":
                            mapLayer.TextInfo.TextStyleName = childNode.InnerText;
                            break;
                        case "font":
                            mapLayer.TextInfo.FontName = childNode.InnerText;
                            break;
                        case "text_size":
                            System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
                            numberFormat.NumberDecimalSeparator = ".";
                            mapLayer.TextInfo.TextSize = Convert.ToDouble(childNode.InnerText, numberFormat);
                            break;
                        case "justification":
                            mapLayer.TextInfo.Justification = DgnHelper.GetJustificationFromText(childNode.InnerText);
                            break;
                        case "text_column":
                            mapLayer.AnnotationColumn = childNode.InnerText;
                            break;
                        case "rotation_unit":
                            // rotation_unit and rotation_column are shared with point_style, so
                            // whichever block is read last sets them.
                            mapLayer.RotationUnit = (RotationUnits)Enum.Parse(typeof(RotationUnits), childNode.InnerText);
                            break;
                        case "rotation_column":
                            mapLayer.RotationColumn = childNode.InnerText;
                            break;
                    }
                }
                mapLayer.TextInfo.InitParameters(null);
            }
        }

        /// <summary>
        /// Set DGN specific info
        /// </summary>
        private void GetDgnInfo(XmlNode node, ref MapLayer mapLayer)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    string nodeName = childNode.Name;

                    switch (nodeName)
                    {                        
                        case "refcolor":
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Store map definitions to file as XML
        /// </summary>
        /// <param name="map">the map to save</param>
        public override void SaveAsXML(Map map, string fileName, bool saveAll)
        {
            XDocument resultDoc = new XDocument();

            try
            {
                // define root element
                XElement root = new XElement("fdo_maps");

                // define Header element
                XElement headerElement = new XElement("header",
                    new XElement("provider", new XAttribute("name", "Example Mapping Ltd")),
                    new XElement("creator", new XAttribute("name", "MicroStation"))
                );

                // The document is fdo_maps holding a header and one fdo_map named after map.
                // GetMapLayers finds layers through //fdo_map//map_layer, so it accepts this
                // nesting.
                XElement globalDefinitionElement = new XElement("fdo_map",
                    new XAttribute("name", map.MapName)
                    );

                // Add dimension definition
                globalDefinitionElement.Add(new XElement("dimension", map.Dimension.ToString()));

                // Add global sql
                if (Globals.ActiveMap.GlobalSql.Length > 0)
                {
                    XElement globalQueryElement = new XElement("global_query", Globals.ActiveMap.GlobalSql);
                    globalDefinitionElement.Add(globalQueryElement);
                }

                // Add connections
                XElement connectionElement = new XElement("connections");
                // Connections are written in the dictionary's enumeration order, with provider and
                // name as attributes and each parameter as a child element named by its key. A key
                // that is not a valid XML name throws, and since saving comes last, no file is
                // written.
                for (int i = 0; i < map.Connections.Count; i++)
                {
                    ConnectionInfo connection = map.Connections.ElementAt(i).Value;                    
                    XElement connectionChildElement = new XElement("connection",
                        new XAttribute("provider", connection.Provider),
                        new XAttribute("name", connection.Name)
                        );

                    foreach (KeyValuePair<string, string> param in connection.ConnectionParams)
                    {
                        // Parameters named password, matched in any letter case, are never written
                        // to the file.
                        if (param.Key.ToLower() != "password")
                        {
                            connectionChildElement.Add(new XElement(param.Key, param.Value));
                        }
                    }
                    connectionElement.Add(connectionChildElement);
                }

                globalDefinitionElement.Add(connectionElement);

                // add pick lists
                if (map.PickLists != null && map.PickLists.Count > 0)
                {
                    XElement pickListsElement = new XElement("pick_lists");

                    foreach (AttributePickList pickList in map.PickLists)
                    {
                        XElement pickListElement = new XElement("pick_list",
                            new XAttribute("name", pickList.Name),
                            MapXMLParser.AttributeOrNull("query", pickList.Query),
                            MapXMLParser.AttributeOrNull("connection", pickList.ConnectionName)
                            );

                        // Items are written only for lists without a query, mirroring how
                        // GetPickList reads them.
                        if (pickList.Query == null && pickList.Count > 0)
                        {
                            foreach (AttributePickListItem item in pickList)
                            {
                                XElement pickListItemElement = new XElement("pick_list_item",
                                    new XAttribute("value", item.Value),
                                    new XAttribute("id", item.Id)
                                    );

                                pickListElement.Add(pickListItemElement);
                            }
                        }

                        pickListsElement.Add(pickListElement);
                    }                    

                    globalDefinitionElement.Add(pickListsElement);
                }

                // Add layers
                XElement mapLayersElement = new XElement("map_layers");
                map.Reset();
                foreach (MapLayer mapLayer in map)
                {
                    // Unselected layers are skipped unless saveAll is true.
                    if (mapLayer.IsSelected || saveAll)
                    {
                        XElement mapLayerElement = new XElement("map_layer",
                            new XAttribute("name", mapLayer.LevelName),
                            new XAttribute("type", mapLayer.LayerType.ToString()),
                            new XAttribute("prefered_type", mapLayer.PreferedGeometryType.ToString()),
                            new XElement("connection", mapLayer.ConnectionName),
                            new XElement("feature_class", mapLayer.FeatureName)
                            );

                        // Optional text is added only when set. An XElement with null content is
                        // written as an empty element and would read back as an empty string
                        // rather than null.
                        if (mapLayer.Query != null) mapLayerElement.Add(new XElement("query", mapLayer.Query));
                        if (mapLayer.ElementTemplateName != null) mapLayerElement.Add(new XElement("element_template", mapLayer.ElementTemplateName));

                        // Colors are written as hex strings of the system color, and GetMapLayer
                        // converts them back through DgnHelper.GetRawColorFromString.
                        mapLayerElement.Add(new XElement("color", DgnHelper.ColorToHexString(DgnHelper.GetSystemColorFromRawColor(mapLayer.Color))));
                        mapLayerElement.Add(new XElement("weight", mapLayer.Weight));
                        mapLayerElement.Add(new XElement("linestyle", mapLayer.Style));

                        // A priority of 0 is left out, so on reading GetMapLayers replaces it with
                        // the layer's document position. Transparency is written only when it is
                        // above 0.
                        if (mapLayer.Priority != 0) mapLayerElement.Add( new XElement("priority", mapLayer.Priority));
                        if (mapLayer.Transparency > 0) mapLayerElement.Add(new XElement("transparency", mapLayer.Transparency));

                        // Element style
                        XElement styleElement;
                        // fillcolor is written before filltype, so the Outline that GetPolygonInfo
                        // sets for fillcolor is then replaced by the saved type.
                        if (mapLayer.FillType != FillType.None)
                        {
                            styleElement = new XElement("entity_style",
                                new XElement("polygon_style",
                                    new XElement("fillcolor", DgnHelper.ColorToHexString(DgnHelper.GetSystemColorFromRawColor(mapLayer.FillColor))),
                                    new XElement("filltype", mapLayer.FillType.ToString())
                                    )
                                );

                            mapLayerElement.Add(styleElement);
                        }

                        // A text block is written whenever AnnotationColumn is set. XElement
                        // formats numbers such as text_size with a point, which matches the point
                        // separator the readers use.
                        if (mapLayer.AnnotationColumn != null)
                        {
                            styleElement = new XElement("entity_style",
                               new XElement("text_style",
                                    new XElement("text_column", mapLayer.AnnotationColumn),
                                    new XElement("rotation_unit", mapLayer.RotationUnit),
                                    new XElement("rotation_column", mapLayer.RotationColumn),
                                    new XElement("text_style", mapLayer.TextInfo.TextStyleName),
                                    new XElement("font", mapLayer.TextInfo.FontName),
                                    new XElement("text_size", mapLayer.TextInfo.TextSize),
                                    new XElement("justification", mapLayer.TextInfo.Justification)
                                    )
                                );

                            mapLayerElement.Add(styleElement);
                        }

                        // The point block is written only for Symbol layers that have a symbol, so
                        // a Text layer's symbol is not saved.
                        if (mapLayer.PointType == MapPointType.Symbol && mapLayer.Symbol != null)
                        {
                            styleElement = new XElement("entity_style",
                               new XElement("point_style",
                                    new XElement("symbol", mapLayer.Symbol),
                                    new XElement("symbol_scale", mapLayer.SymbolScale),
                                    new XElement("rotation_unit", mapLayer.RotationUnit),
                                    new XElement("rotation_column", mapLayer.RotationColumn)
                                    )
                                );

                            mapLayerElement.Add(styleElement);
                        }

                        // Attribute style
                        XElement attributesElement = new XElement("attributes", new XAttribute("UseAttributes", mapLayer.UseAttributes));

                        for (int i = 0; i < mapLayer.Attributes.Count; i++)
                        {
                            XElement attributeElement = new XElement("attribute",
                                MapXMLParser.AttributeOrNull("name", mapLayer.Attributes[i].Name),
                                MapXMLParser.AttributeOrNull("data_type", mapLayer.Attributes[i].Type.ToString()),
                                MapXMLParser.AttributeOrNull("pick_list", mapLayer.Attributes[i].PickListName)
                            );

                            attributesElement.Add(attributeElement);
                        }

                        mapLayerElement.Add(attributesElement);
                        
                        mapLayersElement.Add(mapLayerElement);
                    }
                }

                globalDefinitionElement.Add(mapLayersElement);
                
                // Add all to root
                root.Add(headerElement);
                root.Add(globalDefinitionElement);

                resultDoc.Add(root);
                // The file is written only after the whole tree is built, so an exception while
                // building leaves the target file untouched.
                resultDoc.Save(fileName);
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SaveAsXML" + e.Message);
            }
        }
    }
}
