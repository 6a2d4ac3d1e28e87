/*
 * Holds a named map view as a centre point (east, north) and a square size, and turns it into an
 * FDO spatial filter that selects geometry intersecting that square.
 */
using System;
using System.Globalization;

namespace FDOAddIn.Common
{
	public class MapView
	{
		#region FIELDS & PROPERTIES

		public string Name { get; set; }

		public double Center_E { get; set; }

		public double Center_N { get; set; }

		public double Buffer { get; set; }

		#endregion //FIELDS & PROPERTIES

		/// <summary>
		/// Constructor needed for serialization.
		/// </summary>
		public MapView()
		{
		}

		public MapView(string name, double center_E, double center_N, double buffer)
			: this()
		{
			Name = name;
			Center_E = center_E;
			Center_N = center_N;
			Buffer = buffer;
		}

		public void ZoomToView()
		{
		}

		#region METHODS

		public string GetGeometryFilter()
		{
			// A fresh NumberFormatInfo writes '.' as the decimal separator whatever the current
			// culture, so the commas in the text stay coordinate separators.
			NumberFormatInfo nf = new NumberFormatInfo();
			// Half the buffer is the step from the centre to each side, so Buffer is the full side
			// length: centre 100,200 with buffer 10 gives the ring 95 195, 95 205, 105 205, 105
			// 195, 95 195, closed on its first corner.
			double buff = Buffer / 2;
			string polygon = string.Format("INTERSECTS GeomFromText('POLYGON XY (({0} {1},{2} {3},{4} {5},{6} {7},{8} {9}))')",
				Convert.ToString(Center_E - buff, nf),
				Convert.ToString(Center_N - buff, nf),
				Convert.ToString(Center_E - buff, nf),
				Convert.ToString(Center_N + buff, nf),
				Convert.ToString(Center_E + buff, nf),
				Convert.ToString(Center_N + buff, nf),
				Convert.ToString(Center_E + buff, nf),
				Convert.ToString(Center_N - buff, nf),
				Convert.ToString(Center_E - buff, nf),
				Convert.ToString(Center_N - buff, nf));
			return polygon;
		}

		#endregion //METHODS

		#region UNUSED MEMBERS

		#region ACCESSORS

		#endregion //ACCESSORS 

		#region OVERRIDEN MEMBERS

		#endregion //OVERRIDEN MEMBERS

		#region PRIVATE

		#endregion // PRIVATE

		#endregion //UNUSED MEMBERS
	}
}
