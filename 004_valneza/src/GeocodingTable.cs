/*
 * Finds geocoding matches by scanning every record of an attribute table and testing a key field
 * against an address. For each matching record, a locality holds the record index, the key value
 * and, when a vector source is set and the address asks for coordinates, the matching feature's
 * bounding box and a point. The two list searches reuse per-instance lists that are cleared on
 * each call, so a list already returned changes when the same table is searched again. Street
 * interpolation stops at the first matching record and places its point part of the way along that
 * feature's first geometry. Any exception is logged and gives a null result.
 */
using System;
using System.Collections;
using GarsaLix;

namespace valneza
{
	public class GeocodingTable
	{

		#region enumerated types
		public enum GeocodingLevels
		{
			glCountry,
			glAdministrativeRegion,
			glAdministrativeSubRegion,
			glSuburb,
			glStreet,
			glStreetNumber,
			glBuilding,
			glBuildingNumber
		}
		public enum GeocodingMethods
		{
			gmExactMatch,
			gmInterpolate
		}
		public GeocodingTable()
		{
			childLocalities = new ArrayList();
			keyLocalities = new ArrayList();
		}
		#endregion
		#region private variables
		private GeocodingLevels geocodingLevel = GeocodingLevels.glCountry;
		private GeocodingMethods geocodingMethod = GeocodingMethods.gmExactMatch;
		private AbstractAttrTable attrTable = null;
		private AbstractVectorSource vectorSource = null;
		/// <summary>
		/// Created once in the constructor and returned by reference, so callers that must keep
		/// results across searches need their own copy.
		/// </summary>
		private ArrayList childLocalities;
		private ArrayList keyLocalities;
		#endregion
		public AbstractAttrTable AttributeTable
		{
			set
			{
				attrTable = value;
			}
			get
			{
				return attrTable;
			}
		}

		public AbstractVectorSource VectorSource
		{
			get
			{
				return vectorSource;
			}
			set
			{
				vectorSource = value;
			}
		}
		public GeocodingMethods GeocodingMethod
		{
			get
			{
				return geocodingMethod;
			}
			set
			{
				geocodingMethod = value;
			}
		}

		public GeocodingLevels GeocodingLevel
		{
			get
			{
				return geocodingLevel;
			}
			set
			{
				geocodingLevel = value;
			}
		}

		/// <summary>
		/// Unlike getKeyLocalities, this opens the attribute table and reopens the vector source
		/// before scanning. An empty key field or a missing table gives an empty list, and a null
		/// address is caught, logged and returns null.
		/// </summary>
		public ArrayList getChildLocalities(GeocodingAddress address)
		{
			try
			{
				childLocalities.Clear();
				if (address.KeyField.Length > 0 && attrTable != null)
				{
					attrTable.Open();
					if (vectorSource != null)
					{
						vectorSource.Reopen();
					}
					for (int i = 0; i < attrTable.RecordCount(); i++)
					{
						attrTable.gotoRecord(i);
						// gotoRecord(i) has to run first so that getFieldValue reads record i; the
						// key field is then read again for the stored value.
						if (address.isKeyMatch(attrTable.getFieldValue(address.KeyField)))
						{
							GeocodingLocality loc = new GeocodingLocality();
							loc.FeatureNumber = i;
							loc.KeyValue = attrTable.getFieldValue(address.KeyField);
							if (vectorSource != null && address.PopulateCoordinates)
							{
								// The record index is also used as the feature index, so table
								// rows and vector features must be in the same order; the feature
								// is fetched once for the box and again for the point.
								loc.LocalityRectangle = vectorSource.getFeature(i, true).BoundingBox;
								loc.LocalityPoint = vectorSource.getFeature(i, true).LargestPartCentroid;
							}
							childLocalities.Add(loc);
						}
					}
				}
				return childLocalities;
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("GeocodingTable.getChildLocalities", e, "");
				return null;
			}
		}
		/// <summary>
		/// Runs the same scan as getChildLocalities, but it calls neither Open on the table nor
		/// Reopen on the source before reading.
		/// </summary>
		public ArrayList getKeyLocalities(GeocodingAddress address)
		{
			try
			{
				keyLocalities.Clear();
				if (address.KeyField.Length > 0 && attrTable != null)
				{
					for (int i = 0; i < attrTable.RecordCount(); i++)
					{
						attrTable.gotoRecord(i);
						if (address.isKeyMatch(attrTable.getFieldValue(address.KeyField)))
						{
							GeocodingLocality loc = new GeocodingLocality();
							loc.FeatureNumber = i;
							loc.KeyValue = attrTable.getFieldValue(address.KeyField);
							if (vectorSource != null && address.PopulateCoordinates)
							{
								loc.LocalityRectangle = vectorSource.getFeature(i, true).BoundingBox;
								loc.LocalityPoint = vectorSource.getFeature(i, true).LargestPartCentroid;
							}
							keyLocalities.Add(loc);
						}
					}
				}
				return keyLocalities;
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("GeocodingTable.getKeyLocalities", e, "");
				return null;
			}
		}
		/// <summary>
		/// Returns only the first record that isStreetNumberMatch accepts, or null when none does;
		/// with no attribute table the loop throws, which is logged and also yields null.
		/// </summary>
		public GeocodingLocality getStreetInterpolation(GeocodingAddress address)
		{
			try
			{
				for (int i = 0; i < attrTable.RecordCount(); i++)
				{
					attrTable.gotoRecord(i);
					if (address.isStreetNumberMatch(attrTable))
					{
						GeocodingLocality loc = new GeocodingLocality();
						loc.FeatureNumber = i;
						loc.KeyValue = attrTable.getFieldValue(address.KeyField);
						if (vectorSource != null && address.PopulateCoordinates)
						{
							loc.LocalityRectangle = vectorSource.getFeature(i, true).BoundingBox;
							loc.LocalityPoint = vectorSource.getFeature(i, true).Geometries.Items(0).getDynamicSegmentCoordinate(address.getStreetNumberLengthFraction(attrTable) * vectorSource.getFeature(i, true).Geometries.Items(0).calcLength());
						}
						return loc;
					}
				}
				return null;
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("GeocodingTable.getStreetInterpolation", e, "");
				return null;
			}
		}
	}
	public class GeocodingLocality
	{
		public int FeatureNumber = 0;
		public string KeyValue = "";
		/// <summary>
		/// Created once per locality; the setters call Assign on these objects instead of replacing
		/// them, so the getters keep returning the same instances.
		/// </summary>
		private GSRectangle locRect;
		private GSPoint thePoint;
		public enum StreetSides
		{
			ssLeft,
			ssRight
		}
		public GeocodingLocality()
		{
			locRect = new GSRectangle();
			thePoint = new GSPoint();
		}
		public GSRectangle LocalityRectangle
		{
			get
			{
				return locRect;
			}
			set
			{
				locRect.Assign(value);
			}
		}
		public GSPoint LocalityPoint
		{
			get
			{
				return thePoint;
			}
			set
			{
				thePoint.Assign(value);
			}
		}
	}
}
