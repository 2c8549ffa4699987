/*
 * Builds a KML document as text in one StringBuilder and either saves it to a file or returns it
 * as a string. Calls go createNew, then appendThemeAsStyle per theme, writeFeature per feature,
 * completeKML, and then saveToFile or KMLString. Placemarks refer to styles by "theme" plus the
 * theme's DatabaseID, and themeIDs keeps each style to one entry per document.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using GarsaLix;
using System.Collections.Generic;

namespace valneza
{
	/// <summary>
	/// Summary description for KMLProducer.
	/// </summary>
	public class KMLProducer
	{
		StringBuilder kmlStr;
        List<int> themeIDs = new List<int>();
		public KMLProducer()
		{
			kmlStr = new StringBuilder();
		}
		public void createNew()
		{
            // Only the theme list is reset; text already built stays, so a second call appends
            // another header after it.
            themeIDs.Clear();
			kmlStr.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			kmlStr.Append("<kml xmlns=\"http://www.opengis.net/kml/2.2\">\n");
			
			
			kmlStr.Append("<Document>\n");
		
		}
		/// <summary>
		/// A geometry type other than point, line or polygon leaves a Placemark holding only its
		/// style. An exception is logged and swallowed, and anything appended before it stays in
		/// the text.
		/// </summary>
		public void writeFeature(Feature feature, Theme theme)
		{
			try
			{
				kmlStr.Append("<Placemark>\n");
                kmlStr.Append("<styleUrl>#theme");
                kmlStr.Append(theme.DatabaseID);
                kmlStr.Append("</styleUrl>\n");
				switch(feature.GeometryType)
				{
					case Geometry.eGeometryTypes.gtPoint:
						writePointFeature(feature, theme);
						break;
					case Geometry.eGeometryTypes.gtLine:
						writeLineFeature(feature, theme);
						break;
					case Geometry.eGeometryTypes.gtPolygon:
						writePolygonFeature(feature, theme);
						break;
				}
				kmlStr.Append("</Placemark>\n");
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("KMLProducer.writeFeature", ex, "");
			}
		}
		/// <summary>
		/// Only the feature's first geometry is written.
		/// </summary>
		private void writePointFeature(Feature feature, Theme theme)
		{
			kmlStr.Append("<Point>\n<coordinates>\n");
			writeCoordinates(feature.Geometries.Items(0));
			kmlStr.Append("</coordinates>\n</Point>\n");
		}
		private void writeCoordinates(Geometry geom)
		{
			// Each pair is written as KML's lon,lat: X, a comma, then Y, one pair per line.
			// Numbers take the invariant culture's decimal point, whatever the machine's culture.
			for (int i = 0; i < geom.CoordinateCount; i++)
			{
				kmlStr.Append(geom.Coordinates(i).X.ToString(CultureInfo.InvariantCulture));
				kmlStr.Append(",");
				kmlStr.Append(geom.Coordinates(i).Y.ToString(CultureInfo.InvariantCulture));
				kmlStr.Append("\n");
			}
		}
		private void writeLineFeature(Feature feature, Theme theme)
		{
			for (int j = 0; j < feature.Geometries.Count; j++)
			{
				kmlStr.Append("<LineString>\n");
				kmlStr.Append("<coordinates>\n");
				writeCoordinates(feature.Geometries.Items(j));
				kmlStr.Append("</coordinates>\n");
				kmlStr.Append("</LineString>\n");
			}
		}
		/// <summary>
		/// Each geometry becomes its own Polygon with an outer ring only.
		/// </summary>
		private void writePolygonFeature(Feature feature, Theme theme)
		{
			for (int j = 0; j < feature.Geometries.Count; j++)
			{
				kmlStr.Append("<Polygon>\n");
				kmlStr.Append("<outerBoundaryIs>\n<LinearRing>\n<coordinates>\n");
				writeCoordinates(feature.Geometries.Items(j));
				kmlStr.Append("</coordinates>\n</LinearRing>\n</outerBoundaryIs>\n");
				kmlStr.Append("</Polygon>\n");
			}
		}
		public void completeKML()
		{
			kmlStr.Append("</Document>\n");
			kmlStr.Append("</kml>\n");
		}
		public void appendThemeAsStyle(Theme theme)
		{
            if (themeIDs.Contains(theme.DatabaseID))
                return;

            themeIDs.Add(theme.DatabaseID);
			kmlStr.Append("<Style id=\"theme");
			kmlStr.Append(theme.DatabaseID);
			kmlStr.Append("\">\n<LineStyle>\n<width>");
			kmlStr.Append(theme.LineWidth);
			kmlStr.Append("</width>\n");
			kmlStr.Append("<color>");
			kmlStr.Append(kmlColour(theme.ThemePen.Color));
			kmlStr.Append("</color>\n");
			kmlStr.Append("</LineStyle>\n");
			kmlStr.Append("<PolyStyle>\n");
			kmlStr.Append("<color>");
			// The cast throws when the brush is not a SolidBrush; nothing here catches it, and the
			// style text already appended stays.
			System.Drawing.SolidBrush sb = (System.Drawing.SolidBrush)theme.ThemeBrush;
			kmlStr.Append(kmlColour(sb.Color));
			kmlStr.Append("</color>\n</PolyStyle>\n");
			kmlStr.Append("</Style>");
		}
		/// <summary>
		/// KML colours are aabbggrr, where Theme.ColorToHexString gives the RRGGBB of web pages.
		/// </summary>
		private static string kmlColour(System.Drawing.Color c)
		{
			// Example: A=255, R=255, G=128, B=0 gives "ff0080ff".
			return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", c.A, c.B, c.G, c.R);
		}
		public bool saveToFile(string file)
		{
			try
			{
				// A StreamWriter given only a path writes UTF-8, which matches the XML
				// declaration, and replaces any existing file.
				TextWriter tw = new StreamWriter(file);
				tw.Write(kmlStr.ToString());
				tw.Close();
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("KMLProducer.saveToFile", ex, file);
				return false;
			}
		}
		public string KMLString
		{
			get
			{
				return kmlStr.ToString();
			}
		}
	}
}
