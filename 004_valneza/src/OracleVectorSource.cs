/*
 * Gives every AbstractVectorSource member a fixed answer. Opening, creating, reading and appending
 * report failure or return null, TotalFeatureCount is 0, and Reopen reports success. Through the
 * base class, buildSpatialIndex therefore loops zero times and getClosestFeature returns -1.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Summary description for OracleVectorSource.
	/// </summary>
	public class OracleVectorSource : AbstractVectorSource
	{
		public OracleVectorSource()
		{
			this.isOpen = false;
		}
		public override Feature getFeature(int index, bool calcbox)
		{
			return null;
		}

		/// <summary>
		/// Returns null rather than the empty rectangle the base constructor made, so callers must
		/// check it before use.
		/// </summary>
		public override GSRectangle BoundingBox
		{
			get
			{
				return null;
			}
		}

	

		public override bool appendFeature(Feature f)
		{
			return false;
		}

		/// <summary>
		/// Only clears isOpen; nothing else is released.
		/// </summary>
		public override void Close()
		{
			isOpen = false;
		}

		public override bool Create(string spatialtable, int featuretype, Stream shpStream, Stream shxStream)
		{
			return false;
		}

		public override bool OpenDB(string connection, string table, string user, string pwd)
		{
			return false;
		}

		public override bool Open(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex)
		{
			try
			{
				return false;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("OracleVectorSource.Open", ex, "");
				return false;
			}
		}

		/// <summary>
		/// The connection details are stored before the result, so they stay set although false is
		/// returned; shouldReopen still answers true because isOpen stays false.
		/// </summary>
		public override bool Create(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex, double boxx1, double boxy1, double boxx2, double boxy2)
		{
			this.SpatialConnection = connection;
			this.SpatialTable = table;
			this.SpatialPassword = pwd;
			this.SpatialUserName = user;
			this.GeometryFieldName = geometryfield;
			this.GeometryFieldIndex = geomfieldindex;
			try
			{
				return false;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("OracleVectorSource.Create", ex, "");
				return false;
			}
		}
	    
		public override int FeatureType()
		{
			return 0;
		}

	
		public override bool loadFromStream(FileStream fs)
		{
			return false;
		}

		public override bool OpenFile(string file)
		{
			return false;
		}

		/// <summary>
		/// Reports success without opening anything, so isOpen is unchanged and getClosestFeature
		/// goes on to an empty scan.
		/// </summary>
		public override bool Reopen()
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("OracleVectorSource.Reopen", ex, "");
				return false;
			}
		}

		public override bool saveToStream(FileStream fs)
		{
			return false;
		}

		public override void setupView(GSRectangle r)
		{
		}
		public override int TotalFeatureCount
		{
			get
			{
				return 0;
			}
		}
		
	
		public override Feature getNextVisibleFeature()
		{
			return null;
		}

		private Feature readOracleFeature()
		{
			try
			{
				return null;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("OracleVectorSource.readOracleFeature", ex, "");
				return null;
			}
		}
	}
}
