/*
 * Base class for vector data sources. It holds .shp, .shx and .sdx streams, an ODBC connection and
 * a SpatialIndex, and subclasses supply opening, reading and view setup through the abstract
 * members. buildSpatialIndex and getClosestFeature are built only on those members: the first
 * files every feature's box in the index, and the second narrows the view to the index tile under
 * a point and scans the visible features.
 */
using System;
using System.Data.Odbc;
using System.IO;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Summary description for AbstractVectorSource.
	/// </summary>
	public abstract class AbstractVectorSource : AbstractGSBase
	{
		// some standardized connection details:
		public string SpatialConnection = "";
		public string SpatialUserName = "";
		public string SpatialTable = "";
		public string SpatialPassword = "";
		public string GeometryFieldName = "";
		public int GeometryFieldIndex = 0;

		// ArcIMS
		public string ArcIMSServer = "";
		public string ArcIMSService = "";
		public string ArcIMSLayer = "";
		// protected
		protected GSRectangle globalBox;
		protected Feature theFeature;
		protected SpatialIndex spatialIndex;
		protected BinaryReader shpReader;
		protected BinaryReader shxReader;
		protected BinaryReader sdxReader;
		protected BinaryWriter shpWriter;
		protected BinaryWriter shxWriter;
		protected BinaryWriter sdxWriter;
		protected OdbcConnection odbcConn;
		protected bool isOpen = false;
		protected int visibleFeatureIndex;
		public AbstractVectorSource()
		{
			globalBox = new GSRectangle();
			theFeature = new Feature(3);
			spatialIndex = new SpatialIndex();
		}
		/// <summary>
		/// Copies only the connection and table names; credentials, geometry field and open state
		/// stay as they were.
		/// </summary>
		public void Assign(AbstractVectorSource vs)
		{
			this.SpatialConnection = vs.SpatialConnection;
			this.SpatialTable = vs.SpatialTable;
		}
		public abstract bool OpenDB(string connection, string table, string user, string pwd);            
		public abstract bool Open(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex);
		public abstract bool OpenFile(string file);
		public abstract void Close();
		public abstract bool Create(string spatialtable, int featuretype, Stream shpStream, Stream shxStream);
		public abstract bool Create(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex, double boxx1, double boxy1, double boxx2, double boxy2);
		
		public void ResetVisibleCounter()
		{
			visibleFeatureIndex = 0;
		}
		
		public virtual GSRectangle BoundingBox
		{
			get
			{
				return globalBox;
			}
		}
		public abstract int TotalFeatureCount
		{
			get;
		}
		/// <summary>
		/// Reads each feature with its box computed and indexes it by FeatureID; indexFeature
		/// writes through the writer set by SpatialIndex.createNewIndex, so that must be called
		/// first.
		/// </summary>
		protected void buildSpatialIndex()
		{
			for (int i = 0; i < TotalFeatureCount; i++)
			{
				Feature f = getFeature(i, true);
				spatialIndex.indexFeature(f.FeatureID, f.BoundingBox);
			}
		}
		public abstract int FeatureType();
		public abstract void setupView(GSRectangle r);
		public abstract Feature getFeature(int index, bool calcbox);
		public abstract Feature getNextVisibleFeature();
		public abstract bool appendFeature(Feature f);
		/// <summary>
		/// True when closed or when either name differs ignoring case; while open, "DATA" against
		/// "data" with the same table gives false.
		/// </summary>
		public bool shouldReopen(string conn, string table)
		{
			if (!isOpen)
				return true;
			if (conn.ToLower().CompareTo(this.SpatialConnection.ToLower()) == 0
				&& table.ToLower().CompareTo(this.SpatialTable.ToLower()) == 0)
				return false;
			return true;
		}
		public abstract bool Reopen();
		/// <summary>
		/// Layout is a 4-byte total length, then the .shp length and bytes, then the .shx length
		/// and bytes. The total is first written as 0 and patched at the end; for example, a
		/// 100-byte .shp and a 20-byte .shx give 4+4+100+4+20 = 132.
		/// </summary>
		public bool writeCompressed(string fn)
		{
			try
			{
				FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
				BinaryWriter bw = new BinaryWriter(fs);
				int len = 0;
				bw.Write(len);
				len = (int)shpReader.BaseStream.Length;
				shpReader.BaseStream.Seek(0, SeekOrigin.Begin);
				bw.Write(len);
				byte[] bbuf = shpReader.ReadBytes(len);
				bw.Write(bbuf, 0, len);
				fs.Flush();
				len = (int)shxReader.BaseStream.Length;
				bw.Write(len);
				shxReader.BaseStream.Seek(0, SeekOrigin.Begin);
				bbuf = shxReader.ReadBytes(len);
				bw.Write(bbuf, 0, len);
				fs.Flush();
				// now write head
				fs.Seek(0, SeekOrigin.Begin);
				bw.Write((int)fs.Length);
				fs.Close();
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("AbstractVectorSource.writeCompressed", ex, fn);
				return false;
			}
		}
		
		/// <summary>
		/// Returns FeatureID minus one of the nearest feature, or -1 when nothing is visible. A
		/// polygon containing the point wins at once; lines compare perpendicular distance, points
		/// the CoGo.calcJoin distance, and the smallest value so far is kept.
		/// </summary>
		public int getClosestFeature(double x, double y)
		{
			this.Reopen();
			int fid = -1;
			GSRectangle box = spatialIndex.calcBlockRect(spatialIndex.calcTile(x, y));
			this.setupView(box);
			// Far above any real distance, so the first line or point seen becomes the candidate.
			double mindist = 9e+99;
			// Non-null only so the loop starts; a null from getNextVisibleFeature ends the scan.
			Feature f = new Feature(3);
			int associd = 0;
			while (f != null)
			{
				f = this.getNextVisibleFeature();
				if (f != null)
				{
					for (int j = 0; j < f.Geometries.Count; j++)
					{
						Geometry g = f.Geometries.Items(j);
						if (f.GeometryType == Geometry.eGeometryTypes.gtPolygon)
						{
							if (g.isWithin(x, y))
							{
								return f.FeatureID-1;
							}
						}
						else if (f.GeometryType == Geometry.eGeometryTypes.gtLine)
						{
							double ix = 0;
							double iy = 0;
							// is x,y *close* to the line?
							double dist = g.minimumPerpendicular(x, y, ref associd, ref ix, ref iy);
							if (dist < mindist)
							{
								fid = f.FeatureID-1;
								mindist = dist;
							}
						}
						else if (f.GeometryType == Geometry.eGeometryTypes.gtPoint)
						{	
							// simple point match.
							double dist = CoGo.calcJoin(x, y, g.X(0), g.Y(0));
							if (dist < mindist)
							{
								fid = f.FeatureID-1;
								mindist = dist;
							}
						}
					}
				}
			}
			return fid;
		}		
	}
}
