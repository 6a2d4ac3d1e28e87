using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FDOAddIn.Common;
using FDOAddIn.MS32;
using OSGeo.FDO.Common;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Schema;

namespace FDOAddIn.Common
{
	/// <summary>
	/// Contains all information and operations needed to specify GISdata in MS.
	/// </summary>
	public class Map : IEnumerable, IEnumerator
	{
		#region FIELDS & PROPERTIES

		/// <summary>
		/// Holds MapLayer instances only; every reader casts its items to MapLayer.
		/// </summary>
		private ArrayList mapLayers;

		public XmlDocument XML { get; set; }

		/// The key of the dictionary is the name of the connection.
		private Dictionary<string, ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();
		public Dictionary<string, ConnectionInfo> Connections
		{
			get { return connections; }
			set { connections = value; }
		}

		public string MapName { get; set; }

		public XmlProvider Provider { get; set; }

		/// Global sql query
		public string GlobalSql { get; set; }

		/// Dimension of map (including all its layers)
		public MapLayerDimension Dimension { get; set; }

		/// <summary>
		/// List of attribute pick lists
		/// </summary>
		public ArrayList PickLists { get; set; }

		#endregion //FIELDS & PROPERTIES

		/// <summary>
		/// Default constructor
		/// </summary>
		public Map()
		{
			MapName = String.Empty;
			Provider = XmlProvider.Undefined;
			GlobalSql = String.Empty;
			Dimension = MapLayerDimension.Undefined;
			PickLists = new ArrayList();
			mapLayers = new ArrayList();
		}

		/// <summary>
		/// Constructor for empty Map
		/// </summary>
		public Map(string mapName)
			: this()
		{
			MapName = mapName;
		}

		/// <summary>
		/// Constructor for empty Map
		/// </summary>
		public Map(ConnectionInfo conInfo)
			: this()
		{
			Connections = new Dictionary<string, ConnectionInfo>();
			// The map is named after its only connection so GetConnectionInfo() without arguments
			// finds it.
			Connections.Add(conInfo.Name, conInfo);
			MapName = conInfo.Name;
		}

		/// <summary>
		/// Constructor IMPORTS a XML-map and generates MapLayers
		/// Will get all MapLayer-s and connection info.
		/// </summary>
		/// <param name="mapPath">The full path to the XML map file</param>
		/// <param name="mapName">The name of the map to get</param>
		public Map(string mapPath, string mapName)
			: this()
		{
			// Any exception, including an unknown dimension name in Enum.Parse, is reported and
			// leaves the map as set so far. Layers are read last, so they stay empty in that case.
			try
			{
				MapXMLParser parser = null;
				XML = new XmlDocument();
				XML.Load(mapPath);
				Provider = MapXMLParser.GetXMLProvider(XML);
				ArrayList mapNames = MapXMLParser.GetMapList(XML);
				////// The documentation for the XML-format says for MapName: "If several maps are selected in MS then only the first one is treated."
				switch (Provider)
				{
					// MicroStation files always use their first map and ignore mapName.
					case XmlProvider.MicroStation:
						parser = new MS_MapXMLParser();
						if (mapNames != null && mapNames.Count > 0)
						{
							MapName = (string)mapNames[0];
						}
						break;
					case XmlProvider.Topocad:
						parser = new Topocad_MapXMLParser();
						// Topocad files use mapName when it is given, else the first map in the
						// file.
						if ((mapName == null) || (mapName.Length == 0))
						{
							if (mapNames != null && mapNames.Count > 0)
							{
								MapName = (string)mapNames[0];
							}
						}
						else
						{
							MapName = mapName;
						}

						break;
					// Tekis and undefined formats end here with no connections or layers loaded.
					default:
						DgnHelper.ShowMessage(MessagePriority.Error, "Unknown XML-format");
						return;
				}

				Connections = parser.GetConnections(XML, MapName);
				PickLists = parser.GetPickLists(XML);
				string dimension = parser.GetGlobalParameter(XML, "dimension");
				if (dimension != null)
				{
					Dimension = (MapLayerDimension)Enum.Parse(typeof(MapLayerDimension), dimension);
				}

				GlobalSql = parser.GetGlobalParameter(XML, "global_query");
				if (GlobalSql == null)
				{
					GlobalSql = String.Empty;
				}

				mapLayers = parser.GetMapLayers(XML, MapName);
				// Must follow GetMapLayers, because the map dimension is derived from the loaded
				// layers.
				SetDimensions();
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "Map Constructor: " + e.Message);
			}
		}

		/// <summary>
		/// Add a new connection to the map.
		/// Check for connection name conflict
		/// and for duplicate connections.
		/// </summary>
		/// <param name="conInfo">The new connection</param>
		/// <returns>The assigned connection name or null if no connection
		/// is made</returns>
		public string AddConnection(ConnectionInfo conInfo)
		{
			// A connection that duplicates an existing one is not added. The existing connection's
			// name is returned so callers can point layers at it.
			for (int j = 0; j < Connections.Count; j++)
			{
				ConnectionInfo tconInfo = Connections.ElementAt(j).Value;
				if (tconInfo.IsDuplicate(conInfo))
				{
					return tconInfo.Name;
				}
			}

			int count = 0;
			// Relies on CreateUniqueConnectionName changing conInfo.Name, so the caller's object
			// is renamed in place. After 102 renames without reaching a free name, the connection
			// is refused and null is returned.
			while (Connections.ContainsKey(conInfo.Name))
			{
				conInfo.CreateUniqueConnectionName();
				if (count++ > 100)
				{
					return null;
				}
			}

			Connections.Add(conInfo.Name, conInfo);
			return conInfo.Name;
		}

		/// <summary>
		/// Does what the name tells
		/// </summary>
		/// <returns>True if all connections are open</returns>
		public bool OpenAllConnections()
		{
			bool success = true;
			try
			{
				// An exception stops the loop, and connections after the failing one stay
				// unopened. DGN connections count as open.
				for (int i = 0; i < Connections.Count; i++)
				{
					ConnectionInfo conInfo = Connections.ElementAt(i).Value;
					// Open connections are closed first so Connect and OpenConnection start from a
					// closed state.
					if ((conInfo.FDOConnection != null) && (conInfo.FDOConnection.ConnectionState == ConnectionState.ConnectionState_Open))
					{
						conInfo.FDOConnection.Close();
					}

					// DGN-provider connections are never opened here.
					if (!conInfo.IsDgnProvider())
					{
						conInfo.Connect();
						success &= conInfo.OpenConnection();
					}
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "OpenAllConnections: " + e.Message);
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Close all connections
		/// </summary>
		public void CloseAllConnections()
		{
			foreach (KeyValuePair<string, ConnectionInfo> item in Connections)
			{
				if (item.Value.FDOConnection != null)
				{
					item.Value.FDOConnection.Close();
				}
			}
		}

		/// <summary>
		/// Will get the connection that has the same name as the map.
		/// </summary>
		/// <returns>The connection info</returns>
		public ConnectionInfo GetConnectionInfo()
		{
			return GetConnectionInfo(MapName);
		}

		/// <summary>
		/// Finds a particular connection in the collection of connections
		/// </summary>
		/// <param name="connectionName">The name of the connection</param>
		/// <returns>The connection if found or null</returns>
		public ConnectionInfo GetConnectionInfo(string connectionName)
		{
			ConnectionInfo conInfo = null;
			// TryGetValue throws on a null name. A missing name gives null after an error message.
			Connections.TryGetValue(connectionName, out conInfo);
			if (conInfo == null)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "GetConnectionInfo: Cannot find connection " + connectionName);
			}

			return conInfo;
		}

		/// <summary>
		/// Checks if the Map has a connection by the name given.
		/// </summary>
		/// <param name="connectionName">Connection name.</param>
		/// <returns>True if the connection is found.</returns>
		public bool HasConnection(string connectionName)
		{
			bool isFound = false;
			if ((Connections != null) && (Connections.ContainsKey(connectionName)))
			{
				isFound = true;
			}

			return isFound;
		}

		/// <summary>
		/// Cleans up connections if no mapLayers have reference to
		/// them. Will not call AttachDb().
		/// </summary>
		public void CleanConnections()
		{
			bool connectionIsInUse = false;
			try
			{
				// Iterates a snapshot so entries can be removed from Connections inside the loop.
				// The name comparison here is case-sensitive.
				foreach (KeyValuePair<string, ConnectionInfo> item in Connections.ToList())
				{
					Reset();
					connectionIsInUse = false;

					foreach (MapLayer layer in mapLayers)
					{
						if (layer.ConnectionName.Equals(item.Value.Name))
						{
							connectionIsInUse = true;
							break;
						}
					}

					if (!connectionIsInUse)
					{
						Connections.Remove(item.Value.Name);
					}

				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "CleanConnections: " + e.Message);
			}
		}

		/// <summary>
		/// Find an attribute pick list that has the given name
		/// </summary>
		/// <param name="name">The name of the list</param>
		/// <returns>The A.P.L.</returns>
		public AttributePickList GetPickList(string name)
		{
			foreach (AttributePickList apl in PickLists)
			{
				if (apl.Name.Equals(name))
				{
					return apl;
				}
			}

			return null;
		}

		/// <summary>
		/// Load all feature classes in a class collection into the map.
		/// The map will have no SQL filtering.
		/// </summary>
		/// <param name="classes">The FDO Class collection</param>
		public void LoadMapLayersFromClasses(ClassCollection classes)
		{
			mapLayers = new ArrayList();
			// Precondition: a connection named as the map must exist. Otherwise conInfo is null
			// and the loop throws on the first feature class.
			ConnectionInfo conInfo = GetConnectionInfo();
			int priority = 0;
			// Starts at 2D and becomes 3D as soon as one loaded layer is 3D.
			Dimension = MapLayerDimension.Is2D;
			// Add all feature classes to the map file
			foreach (ClassDefinition fc in classes)
			{
				if (fc.ClassType == ClassType.ClassType_FeatureClass)
				{
					MapLayer ml = new MapLayer(fc, conInfo.Name);
					if (ml.FeatureName != null)
					{
						// Priorities run 0, 1, 2 and so on over kept layers only; classes without
						// a FeatureName use no number.
						ml.Priority = priority++;
						mapLayers.Add(ml);
						if (ml.Dimension == MapLayerDimension.Is3D)
						{
							Dimension = MapLayerDimension.Is3D;
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes sure that if any MapLayer is set to 3D
		/// the Map dimension is 3D.
		/// </summary>
		public void SetDimensions()
		{
			// Check if any layer is 3D
			foreach (MapLayer layer in this)
			{
				// Only raises the dimension to 3D; a map already marked 3D is never set back to
				// 2D.
				if (layer.Dimension == MapLayerDimension.Is3D)
				{
					Dimension = MapLayerDimension.Is3D;
					break;
				}
			}
		}

		/// <summary>
		/// Returns true when the caller should cancel. The dialog only appears for a 2D output
		/// model with a map not marked 2D, Undefined included. Without ask there is only an OK
		/// button, so the result is then always false.
		/// </summary>
		public bool CheckForDimensionConflict(bool ask = false)
		{
			bool cancel = false;

			if (!DgnHelper.GetOutputModel().Is3D)
			{
				if (Globals.ActiveMap.Dimension != MapLayerDimension.Is2D)
				{
					cancel = true;
					MessageBoxButtons buttons = MessageBoxButtons.OK;
					string addText = string.Empty;

					if (ask)
					{
						buttons = MessageBoxButtons.OKCancel;
						addText = "\nDo you want to continue?";
					}

					if (MessageBox.Show("The output model is 2D but the map is 3D. Information might be lost if saving." + addText, "Dimension Conflict", buttons) == DialogResult.OK)
					{
						cancel = false;
					}
				}
			}

			return cancel;
		}

		/// <summary>
		/// Append a map to the current map and make sure the
		/// new items are merged in a correct way.
		/// </summary>
		/// <param name="newMap">The new map.</param>
		/// <param name="addAllItems">True if all items should be added</param>
		public void AppendMap(Map newMap, bool addAllItems)
		{
			try
			{
				ConnectionInfo conInfo;
				string newConName;
				for (int i = 0; i < newMap.Connections.Count; i++)
				{
					KeyValuePair<string, ConnectionInfo> kvp = newMap.Connections.ElementAt(i);
					conInfo = kvp.Value;
					newConName = AddConnection(conInfo);
					if (newConName == null)
					{
						DgnHelper.ShowMessage(MessagePriority.Error, "Connection conflict. Cannot append map.");
						// Connections added in earlier passes of this loop stay in the map, and no
						// layers are appended.
						return;
					}
					else if (!newConName.Equals(kvp.Key))
					{
						// Layers of the appended map are repointed before they are moved, so they
						// reference the name the connection has here, whether renamed or that of
						// an existing duplicate.
						foreach (MapLayer ml in newMap.mapLayers)
						{
							if (ml.ConnectionName.Equals(kvp.Key, StringComparison.CurrentCultureIgnoreCase))
							{
								ml.ConnectionName = newConName;
							}
						}
					}
				}

				foreach (MapLayer layer in newMap.mapLayers)
				{
					if (addAllItems || layer.IsSelected)
					{
						// Appended layers go after the existing ones: with 3 layers present, the
						// first appended layer gets priority 4.
						layer.Priority = mapLayers.Count + 1;
						// The layer objects are shared with newMap, not copied.
						mapLayers.Add(layer);
					}
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "AppendMap: " + e.Message);
			}
		}

		/// <summary>
		/// Sorts the MapLayers after their map list index. Smallest index first.
		/// </summary>
		public void SortMapLayers()
		{
			mapLayers.Sort(new MapLayerComparer());
		}

		#region METHODS

		/// <summary>
		/// Counts the number of MapLayers
		/// </summary>
		public int NumberOfMapLayers()
		{
			return mapLayers.Count;
		}

		/// <summary>
		/// Sets a MapLayer
		/// </summary>
		/// <param name="n">MapLayers</param>
		/// <param name="ml">The mapLayer</param>
		public void SetItem(int n, MapLayer ml)
		{
			mapLayers[n] = ml;
		}

		/// <summary>
		/// Get MapLayer at position n
		/// </summary>
		/// <param name="n">The position index</param>
		/// <returns>The MapLayer</returns>
		public MapLayer GetItem(int n)
		{
			return (MapLayer)mapLayers[n];
		}

		/// <summary>
		/// Find a MapLayer by its level name (case-insensitive comparison).
		/// This works even though there might be several MapLayers with the same
		/// level name because the first one with the given name will be
		/// found and it is that level that will be attached.
		/// </summary>
		/// <param name="layerName">The MS level</param>
		/// <returns>The MapLayer that corresponds to the level name</returns>
		public MapLayer FindItem(string layerName)
		{
			if (layerName != null)
			{
				Reset();
				foreach (MapLayer layer in this)
				{
					// The first match wins, compared case-insensitively in the current culture.
					if (layer.LevelName.Equals(layerName, StringComparison.CurrentCultureIgnoreCase))
					{
						return layer;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Find the MapLayer of an FDO feature class (case-insensitive comparison)
		/// </summary>
		/// <param name="className">The feature class</param>
		/// <returns>The MapLayer that corresponds to the class name</returns>
		public MapLayer FindClass(string className)
		{
			if (className != null)
			{
				Reset();
				foreach (MapLayer layer in this)
				{
					if (layer.TableName.Equals(className, StringComparison.CurrentCultureIgnoreCase))
					{
						return layer;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Delete MapLayer at position n
		/// </summary>
		/// <param name="n">Index</param>
		public void DeleteItem(int n)
		{
			mapLayers.RemoveAt(n);
		}

		/// <summary>
		/// Insert MapLayer at position n
		/// </summary>
		/// <param name="n">Index</param>
		/// <param name="ml">A MapLayer</param>
		public void InsertItem(int n, MapLayer ml)
		{
			mapLayers.Insert(n, ml);
		}

		/// <summary>
		/// Clone MapLayer at position n
		/// </summary>
		/// <param name="n">Index</param>
		public MapLayer CloneItem(int n)
		{
			return ((MapLayer)mapLayers[n]).Clone();
		}

		/// <summary>
		/// Returns an IEnumerator object that iterates the collection.
		/// </summary>
		/// <returns>The enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			// The map is its own enumerator, so every foreach over it shares one position and
			// nested loops over the same map would move each other's position. Starting a foreach
			// resets the position to -1.
			this.position = -1;
			return this;
		}

		/// <summary>
		/// Moves to the next element of the collection.
		/// </summary>
		/// <returns>True if there is a current element</returns>
		public bool MoveNext()
		{
			position++;
			return (position < mapLayers.Count);
		}

		/// <summary>
		/// Sets the position of the IEnumerator object back to the beginning of the collection.
		/// </summary>
		public void Reset()
		{
			position = -1;
		}

		/// <summary>
		/// Object that corresponds to the current position
		/// </summary>
		public object Current
		{
			get
			{
				try
				{
					return (MapLayer)mapLayers[position];
				}
				catch (IndexOutOfRangeException)
				{
					throw new InvalidOperationException();
				}
			}
		}

		#endregion //METHODS

		//***************************************************

		#region ACCESSORS

		#endregion //ACCESSORS 

		//***************************************************

		#region OVERRIDEN MEMBERS

		/// <summary>
		/// String representation for the map
		/// </summary>
		public override string ToString()
		{
			string str = "MapName=" + MapName + Environment.NewLine;
			str += "Connection:" + Environment.NewLine;
			for (int i = 0; i < Connections.Count; i++)
			{
				ConnectionInfo conInfo = Connections.ElementAt(i).Value;
				str += "    Name: " + conInfo.Name + Environment.NewLine;
				str += "    ConString: " + conInfo.GetConnectString() + Environment.NewLine;
				str += "    State: " + ((conInfo.FDOConnection != null) ? conInfo.FDOConnection.ConnectionState.ToString() : "?") + Environment.NewLine;
				str += "    Info: " + ((conInfo.FDOConnection != null) ? conInfo.FDOConnection.ToString() : "?") + Environment.NewLine;
			}

			str += "MapLayers:" + (mapLayers != null ? Convert.ToString(mapLayers.Count) : "0") + Environment.NewLine;
			return str;
		}

		#endregion //OVERRIDEN MEMBERS

		//***************************************************

		#region PRIVATE

		public class MapLayerComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				int retVal;
				try
				{
					// Sorts ascending by MapListIndex. An item that is not a MapLayer is reported
					// and compared as equal.
					retVal = ((MapLayer)x).MapListIndex;
					retVal = retVal.CompareTo(((MapLayer)y).MapListIndex);
				}
				catch (Exception e)
				{
					DgnHelper.ShowMessage(MessagePriority.Error, "MapLayerComparer.Compare: " + e.Message);
					retVal = 0;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Used to get the current position in the collection
		/// </summary>
		private int position = -1;

		#endregion // PRIVATE
	}
}
