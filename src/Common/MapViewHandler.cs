/*
 * Keeps one process-wide list of saved map views, filled once from an XML file when the class is
 * first used and written back by SaveMapViews. Both load and save pick the file from the
 * configuration variable FDO_DEFAULT_MAPVIEW, or else FdoMapViews.xml under FDO_MAP_LIST_DIR. The
 * attribute center_x is read into Center_N and center_y into Center_E, and saving writes them the
 * same way round, so a saved file loads back unchanged. Lookups by name ignore case and return the
 * first match.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
	public class MapViewHandler
	{
		/// <summary>
		/// List of 2D views
		/// </summary>
		public static ArrayList MapViews { get; set; }

		static MapViewHandler()
		{
			// An empty list stays when the file is missing or holds no views.
			MapViews = new ArrayList();
			LoadMapViews();
		}

		public static MapView GetMapView(int index)
		{
			MapView mapView = null;
			// An index at or past the end of the list gives null instead of throwing.
			if (index < MapViews.Count)
			{
				mapView = (MapView)MapViews[index];
			}

			return mapView;
		}

		public static MapView GetMapView(string name)
		{
			try
			{
				foreach (MapView view in MapViews)
				{
					if (view.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
					{
						return view;
					}
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "GetMapView: ", e.Message);
			}

			return null;
		}

		public static bool ContainsKey(string name)
		{
			bool found = false;
			// Matches names the same way as GetMapView(string), ignoring case, so the two agree on
			// whether a view exists.
			foreach (var item in MapViews)
			{
				if (((MapView)item).Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}

			return found;
		}

		/// <summary>
		/// Save all map views to the stored file
		/// </summary>
		public static void SaveMapViews()
		{
			XDocument xDoc = new XDocument();
			string path = null;

			try
			{
				// The file LoadMapViews reads: FDO_DEFAULT_MAPVIEW, else FdoMapViews.xml in FDO_MAP_LIST_DIR.
				if (DgnHelper.IsCfgVariableDefined("FDO_DEFAULT_MAPVIEW") || DgnHelper.IsCfgVariableDefined("FDO_MAP_LIST_DIR"))
				{
					path = DgnHelper.IsCfgVariableDefined("FDO_DEFAULT_MAPVIEW") ? DgnHelper.GetCfgVariable("$(FDO_DEFAULT_MAPVIEW)", true)
						: DgnHelper.GetCfgVariable("$(FDO_MAP_LIST_DIR)", true) + "FdoMapViews.xml";
					// Saving only overwrites a file that already exists; if it is missing, nothing
					// is written.
					if (!File.Exists(path))
					{
						DgnHelper.ShowMessage(MessagePriority.Error, "Cannot find the file " + path);
						return;
					}
				}

				// The whole file is rebuilt from MapViews, so views removed from the list
				// disappear from the file.
				XElement xRoot = new XElement("fdo_map_views");
				foreach (MapView mapView in MapViews)
				{
					XElement xElem = new XElement("fdo_map_view", new XAttribute("name", mapView.Name),
																new XAttribute("center_y", mapView.Center_E),
																new XAttribute("center_x", mapView.Center_N),
																new XAttribute("buffer", mapView.Buffer));
					xRoot.Add(xElem);
				}

				xDoc.Add(xRoot);
				xDoc.Save(path);
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "SaveMapViews" + e.Message);
			}
		}

		#region METHODS

		/// <summary>
		/// Get Map views from file
		/// </summary>
		private static void LoadMapViews()
		{
			string path = string.Empty;

			try
			{
				// Get path to XML-file with stored map views
				if (DgnHelper.IsCfgVariableDefined("FDO_DEFAULT_MAPVIEW"))
				{
					path = DgnHelper.GetCfgVariable("$(FDO_DEFAULT_MAPVIEW)", true);
				}
				else if (DgnHelper.IsCfgVariableDefined("FDO_MAP_LIST_DIR"))
				{
					path = DgnHelper.GetCfgVariable("$(FDO_MAP_LIST_DIR)", true) + "FdoMapViews.xml";
				}

				if (!File.Exists(path))
				{
					DgnHelper.ShowMessage(MessagePriority.Error, "Cannot find the map view file <" + path + ">");
					return;
				}

				XmlDocument xml = new XmlDocument();
				xml.Load(path);

				// The double slashes match fdo_map_view elements at any depth under any
				// fdo_map_views element.
				XmlNodeList mapViews = xml.SelectNodes("//fdo_map_views//fdo_map_view");
				// With no matching elements the current list is kept; otherwise it is replaced by
				// a new list, and nodes that fail to parse are left out.
				if (mapViews.Count > 0)
				{
					MapViews = new ArrayList(mapViews.Count);
					for (int i = 0; i < mapViews.Count; i++)
					{
						XmlNode mapView = mapViews.Item(i);
						if (mapView != null)
						{
							MapView filter = GetMapView(mapView);
							if (filter != null) MapViews.Add(filter);
						}
					}
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "GetMaps: " + e.Message);
			}
		}

		private static MapView GetMapView(XmlNode node)
		{
			MapView viewFilter = null;
			double num;
			try
			{
				if (node != null)
				{
					viewFilter = new MapView();
					System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
					// Coordinates are read with '.' as the decimal separator whatever the culture;
					// a value that fails to parse leaves that property at 0.
					nf.NumberDecimalSeparator = ".";
					// A missing attribute throws here, and no view is returned.
					viewFilter.Name = node.Attributes["name"].Value;
					if (double.TryParse(node.Attributes["center_x"].Value, System.Globalization.NumberStyles.Float, nf, out num))
					{
						viewFilter.Center_N = num;
					}

					if (double.TryParse(node.Attributes["center_y"].Value, System.Globalization.NumberStyles.Float, nf, out num))
					{
						viewFilter.Center_E = num;
					}

					if (double.TryParse(node.Attributes["buffer"].Value, System.Globalization.NumberStyles.Float, nf, out num))
					{
						viewFilter.Buffer = num;
					}
				}
			}
			catch (Exception e)
			{
				DgnHelper.ShowMessage(MessagePriority.Error, "GetMapView: " + e.Message);
				// Any failure discards the partly filled view, so LoadMapViews skips this node.
				viewFilter = null;
			}

			return viewFilter;
		}

		#endregion //METHODS
	}
}
