using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Linq;
using FDOAddIn.MS32;
using OSGeo.FDO.Common;
using OSGeo.FDO.Connections;

namespace FDOAddIn.Common
{
	/// <summary>
	/// Base class for parsing of FDO-data source specifications
	/// in the form of XML-documents
	/// </summary>
	public class MapXMLParser
	{
		#region METHODS

		/// <summary>
		/// Get the type of XML-file. Microstation and Topocad has different versions.
		/// </summary>
		/// <param name="xml">The XML-document</param>
		/// <returns>Enum of type</returns>
		public static XmlProvider GetXMLProvider(XmlDocument xml)
		{
			XmlProvider provider = XmlProvider.Undefined;
			// Order matters: a file with a creator named microstation counts as MicroStation even
			// if it also has fdo_map elements.
			XmlNode node = xml.SelectSingleNode("//creator/@name");
			if (node != null && node.InnerText.ToLower().Equals("microstation"))
			{
				provider = XmlProvider.MicroStation;
				return provider;
			}

			node = xml.SelectSingleNode("//fdo_map");
			if (node != null)
			{
				provider = XmlProvider.Topocad;
				return provider;
			}

			node = xml.SelectSingleNode("/tekis");
			if (node != null)
			{
				provider = XmlProvider.Tekis;
				return provider;
			}

			return provider;
		}

		/// <summary>
		/// Get the map names
		/// </summary>
		/// <param name="xml">XML</param>
		/// <returns>List of names</returns>
		public static ArrayList GetMapList(XmlDocument xml)
		{
			// Returns an empty list when the file has no maps, and null if SelectNodes throws.
			ArrayList mapNames = null;
			try
			{
				XmlNode mapName;
				XmlNodeList allMapNames = xml.SelectNodes("//fdo_map/@name");
				mapNames = new ArrayList();
				for (int i = 0; i < allMapNames.Count; i++)
				{
					mapName = allMapNames.Item(i);
					mapNames.Add(mapName.InnerText);
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "GetMapList: " + e.Message);
			}

			return mapNames;
		}

		/// <summary>
		/// Retrieve the list of MapLayers (aka DataDefinitions)
		/// </summary>
		/// <param name="xml">The XML-document</param>
		/// <param name="mapName">The name of the current map</param>
		/// <returns>The list of MapLayers</returns>
		public virtual ArrayList GetMapLayers(XmlDocument xml, string mapName)
		{
			// Base implementations return null or do nothing. Map's constructor calls these
			// through the MicroStation and Topocad subclasses.
			return null;
		}

		/// <summary>
		/// Create a new MapLayer from a XML node
		/// </summary>
		/// <param name="node">The XML node</param>
		/// <returns>The element MapLayer</returns>
		public virtual MapLayer GetMapLayer(XmlNode node)
		{
			return null;
		}

		/// <summary>
		/// Retrieves a global paramater
		/// </summary>
		/// <param name="xml">The XML-document</param>
		/// <param name="parameter">The parameter name</param>
		/// <returns>The parameter/value</returns>
		public virtual string GetGlobalParameter(XmlDocument xml, string parameter)
		{
			return null;
		}

		/// <summary>
		/// Retrieves all connections of a map
		/// </summary>
		/// <param name="xml">The XML-document</param>
		/// <param name="mapName">The name of the map</param>
		/// <returns>The connections keyed by connection name</returns>
		public virtual Dictionary<string, ConnectionInfo> GetConnections(XmlDocument xml, string mapName)
		{
			return null;
		}

		/// <summary>
		/// Retrieves the attribute information of a MapLayer
		/// </summary>
		/// <param name="node">The XML node</param>
		/// <param name="mapLayer">The MapLayer</param>
		public virtual void GetAttributeInfo(XmlNode node, ref MapLayer mapLayer)
		{
		}

		/// <summary>
		/// Retrieves the connection information for one connection
		/// </summary>
		/// <param name="node">The xmlNode containing the data</param>
		/// <returns>A connection info</returns>
		public virtual ConnectionInfo GetConnectionInfo(XmlNode node)
		{
			return null;
		}

		/// <summary>
		/// Retrieves a list of all AttributePickLists in the XML map file
		/// </summary>
		/// <param name="xml">The XML map</param>
		/// <returns>The list of pick lists</returns>
		public virtual ArrayList GetPickLists(XmlDocument xml)
		{
			return null;
		}

		/// <summary>
		/// Retrieves an AttributePickList from a XML node
		/// </summary>
		/// <param name="node">The XML node</param>
		/// <returns>A pick list</returns>
		public virtual AttributePickList GetPickList(XmlNode node)
		{
			return null;
		}

		/// <summary>
		/// Save a map as XML
		/// </summary>
		/// <param name="map">The map</param>
		/// <param name="fileName">Destination fileName</param>
		/// <param name="saveAll">True if all items in the map file should be saved</param>
		public virtual void SaveAsXML(Map map, string fileName, bool saveAll)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.Save(fileName);
		}

		/// <summary>
		/// Writes one element template per map layer, holding its level, colour, weight, line style
		/// and optional text style.
		/// </summary>
		public virtual void SaveAsElementTemplate(Map map, string fileName, bool saveAll)
		{
			XDocument xDoc = new XDocument();

			try
			{
				XElement dgnData = new XElement("DgnData");
				XElement elemTemps = new XElement("ElementTemplates");
				// All layer templates go under one parent node named FDO.
				XElement nodeData = new XElement("NodeData",
					new XAttribute("allowChildren", "true"),
					new XAttribute("name", "FDO"));

				map.Reset();
				foreach (MapLayer layer in map)
				{
					if (!layer.IsSelected && !saveAll)
						continue;
					string templateColor;
					if (DgnHelper.GetColorTypeFromRawColor(layer.Color) == ColorType.Indexed)
					{
						// Indexed colours store the index with a zero RGB. Other colours are
						// written as their RGB, e.g. #FF8000 gives [255,128,0].
						templateColor = string.Format("0,1,{0}:[0,0,0]:\\\\\\", layer.Color);
					}
					else
					{
						Color c = DgnHelper.GetSystemColorFromRawColor(layer.Color);
						templateColor = string.Format("0,2,0:[{0},{1},{2}]:\\\\\\", c.R, c.G, c.B);
					}

					// Declares this namespace with the prefix X on each parameter element.
					XNamespace ns = "Ustn_ElementParams.01.00";
					XElement node = new XElement("NodeData",
						new XAttribute("allowChildren", "false"),
						new XAttribute("name", layer.LevelName),
							new XElement("ECXAttrData",
								new XElement("Ustn_ElementParams",
									new XAttribute(XNamespace.Xmlns + "X", ns),
										new XAttribute("instanceID", ":0:0"))));

					XElement xLevel = new XElement("Levels",
						new XElement("Level",
							new XElement("Value", layer.LevelName)));

					XElement xColor = new XElement("Colors",
						new XElement("Color",
							new XElement("Value", templateColor)));

					XElement xWeight = new XElement("Weights",
						new XElement("Weight",
							new XElement("Value", layer.Weight)));

					XElement xStyle = new XElement("LineStyles",
						new XElement("LineStyle",
							new XElement("Value", layer.Style)));

					// The text style element is left out for layers without a text style name.
					XElement xText = (layer.TextInfo.TextStyleName != null) ?
							new XElement("TextStyles",
							new XElement("TextStyle",
								new XElement("Value", layer.TextInfo.TextStyleName))) : null;

					if (xLevel != null)
					{
						node.Add(xLevel);
					}

					if (xColor != null)
					{
						node.Add(xColor);
					}

					if (xWeight != null)
					{
						node.Add(xWeight);
					}

					if (xStyle != null)
					{
						node.Add(xStyle);
					}

					if (xText != null)
					{
						node.Add(xText);
					}

					nodeData.Add(node);
				}

				elemTemps.Add(nodeData);
				dgnData.Add(elemTemps);
				xDoc.Add(dgnData);
				// Saving is the last step, so an exception while building the document leaves the
				// target file untouched.
				xDoc.Save(fileName);
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "SaveAsElementTemplate: " + e.Message);
			}
		}

		#endregion //METHODS

		#region UTILITIES

		/// <summary>
		/// Convenience method. Will either return the value of the string as an XAttribute or,
		/// if the input is null or empty, returns null.
		/// </summary>
		public static XAttribute AttributeOrNull(XName name, string value)
		{
			// Returning null lets callers pass the result straight into an XElement constructor,
			// which ignores null content.
			if (!string.IsNullOrEmpty(value))
			{
				return new XAttribute(name, value);
			}

			return null;
		}

		#endregion // UTILITIES
	}
}
