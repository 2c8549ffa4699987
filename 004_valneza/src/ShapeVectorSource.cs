using System;
using System.IO;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Reads and writes vector features in shapefile form: a .shp geometry stream, a .shx record
	/// index, and an .sdx spatial index. The streams come either from files or from a single
	/// database row.
	/// </summary>
	public class ShapeVectorSource : AbstractVectorSource
	{
		private ShapeHeader shapeHeader;
		private ShapeHeader shxHeader;
		private ShapeRecordHeader recordHead;
		private ShapePolyRecord polyRec;
		private SHXRecord shxRecord;
		/// <summary>
		/// Byte offset in the .shp stream where the record currently being appended starts.
		/// </summary>
		private int newFeatureOffset;
		private int newFeatureCount;
		/// <summary>
		/// Bytes of record content written so far. The record and index headers store it divided by
		/// 2, as 16-bit words.
		/// </summary>
		private int newContentLength;
		private bool dbFlag = false;

		// optimizations for faster retrieval from shapefile
		private byte [] shpBuf;
		/// <summary>
		/// Current capacity of shpBuf. allocShpBuf only grows the buffer and never shrinks it.
		/// </summary>
		private int shpBufSize = 0;

		public ShapeVectorSource()
		{
			shapeHeader = new ShapeHeader();
			shxHeader = new ShapeHeader();
			recordHead = new ShapeRecordHeader();
			polyRec = new ShapePolyRecord();
			shxRecord = new SHXRecord();
		}//ShapeVectorSource

		override public bool Create(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex, double boxx1, double boxy1, double boxx2, double boxy2)
		{
			return false;
		}

		override public bool Open(string connection, string table, string user, string pwd, string geometryfield, int geomfieldindex)
		{
			return false;
		}

		/// <summary>
		/// Uses the given streams as writers and leaves both positioned at their end, so later
		/// writes append.
		/// </summary>
		public bool OpenReadWrite(string filename, FileStream fshp, FileStream fshx)
		{
			try
			{
				shpWriter = new BinaryWriter(fshp);
				shxWriter = new BinaryWriter(fshx);
				if (this.OpenFile(filename))
				{
					shpWriter.Seek(0, SeekOrigin.End);
					shxWriter.Seek(0, SeekOrigin.End);
					return true;
				}
				else
					return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
			
		override public bool Create(string spatialtable, int featuretype, Stream shpStream, Stream shxStream)
		{
			try
			{
				this.SpatialTable = spatialtable;
				shpWriter = new BinaryWriter(shpStream);
				shxWriter = new BinaryWriter(shxStream);

				// The header id is stored big-endian, as the shapefile format requires. The other
				// header numbers are written as they are.
				shapeHeader.id = shapeHeader.littleToBig(9994);
				//use the maximum area at first, as if no feature exists in the file
				shapeHeader.x1 = 9e+99;
				shapeHeader.y1 = 9e+99;
				shapeHeader.x2 = -9e+99;
				shapeHeader.y2 = -9e+99;
				shapeHeader.versionNo = 1000;
				shapeHeader.shapeType = featuretype;
				shapeHeader.saveToStream(shpWriter);

				// Same process for SHX file
				shxHeader.id = shapeHeader.littleToBig(9994);
				shxHeader.x1 = 9e+99;
				shxHeader.y1 = 9e+99;
				shxHeader.x2 = -9e+99;
				shxHeader.y2 = -9e+99;
				shxHeader.versionNo = 1000;
				shxHeader.shapeType = featuretype;
				// This call writes shapeHeader, not shxHeader, into the .shx stream. Both headers
				// were given the same values above, so the bytes come out the same.
				shapeHeader.saveToStream(shxWriter);
				shxWriter.Flush();

				newFeatureCount = 0;

				return true;
			}
			catch (Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.Create", ex, "");
				return false;
			}
		}//create

		/// <summary>
		/// Reopens from whichever source was last used, file or database, based on dbFlag.
		/// </summary>
		override public bool Reopen()
		{
			if (dbFlag)
				return OpenDB(SpatialConnection, SpatialTable, "", "");
			else
				return OpenFile(SpatialTable);
		}

		public bool OpenReadWrite(string shapefile)
		{
            if (this.OpenFile(shapefile))
            {
                // Writers are opened on the .shp file and on its .shx index.
                shpWriter = new BinaryWriter(new FileStream(shapefile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
                shxWriter = new BinaryWriter(new FileStream(shapefile.Substring(0, shapefile.Length - 3) + "shx", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
                return true;
            }
            else
                return false;
		}

		/// <summary>
		/// Open file based transactions only have two file pointers for the SHP and SHX files
		/// All others are opened within the openFile call because they are not common with
		/// persistent, database transactions.
		/// </summary>
		override public bool OpenFile(string file)
		{
			try
			{
				dbFlag = false;

				// this avoids multiple concurrent opens...
				if (!shouldReopen("", file))
					return true;

				isOpen = true;

				shpReader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				// Assumes the path ends in a three-letter extension. For example, "roads.shp"
				// becomes "roads.shx".
				string shx = file.Substring(0, file.Length - 3) + "shx";
				shxReader = new BinaryReader(new FileStream(shx, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				shapeHeader.readFromStream(shpReader);

                // set global box to the shapefile header box
				globalBox.X1 = shapeHeader.x1;
				globalBox.Y1 = shapeHeader.y1;
				globalBox.X2 = shapeHeader.x2;
				globalBox.Y2 = shapeHeader.y2;
				shxHeader.readFromStream(shxReader);

                // try to create/open a spatial index
                string sdx = file.Substring(0, file.Length - 3) + "sdx";
                tryOpenSDX(sdx);

                // The index box comes from the .shp header that was just read.
                spatialIndex.setBoundingBox(globalBox);

				newFeatureCount = this.TotalFeatureCount;

				// database handling
				this.SpatialConnection = "";
				this.SpatialTable = file;
			}
			catch (Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.OpenFile",ex,file);
				isOpen = false;
				return false;
			}

			return true;
		}//OpenFile

		/// <summary>
		/// When open from database we must read each file back sequentially.
		/// Therefore, the database driver must support reading a field multiple times.
		/// </summary>
		override public bool OpenDB(string connection, string table, string user, string pwd)
		{
			dbFlag = true;

			try
			{
                    // Nothing is reloaded when the source is already open.
                    if (!shouldReopen(connection, table))
                        return true;

                    // The table name is concatenated into the SQL text, so only names made of the
                    // characters isSafeTableName allows are accepted.
                    if (!isSafeTableName(table))
                    {
                        isOpen = false;
                        return false;
                    }

					isOpen = true;
					this.SpatialConnection = connection;
					this.SpatialTable = table;

					//Import odbc driver and connect to database
					odbcConn = new OdbcConnection();
					odbcConn.ConnectionString = connection;
					odbcConn.Open();

					// Setup command object we'll use for updates, deletes...
					OdbcDataAdapter odbcAdapter = new OdbcDataAdapter();
					odbcAdapter.SelectCommand = new OdbcCommand("select * from " + table, odbcConn);

					//Create and fill a DataSet
					DataSet dataSet= new DataSet();
					odbcAdapter.Fill(dataSet, table);
					DataTable mytable = dataSet.Tables[0];
					odbcConn.Close();

					// Only the first row is used. Its "shp", "shx" and "sdx" columns, as written by
					// ShapeLoader, hold the .shp, .shx and .sdx bytes in memory.
					this.shpReader = new BinaryReader(new MemoryStream((byte[])mytable.Rows[0]["shp"]));
					this.shxReader = new BinaryReader(new MemoryStream((byte[])mytable.Rows[0]["shx"]));
					this.sdxReader = new BinaryReader(new MemoryStream((byte[])mytable.Rows[0]["sdx"]));
					shapeHeader.readFromStream(shpReader);
                    // set global box to the shapefile header box
					globalBox.X1 = shapeHeader.x1;
					globalBox.Y1 = shapeHeader.y1;
					globalBox.X2 = shapeHeader.x2;
					globalBox.Y2 = shapeHeader.y2;
					shxHeader.readFromStream(shxReader);
					spatialIndex.setBoundingBox(globalBox);

					newFeatureCount = this.TotalFeatureCount;

					// database handling
					this.SpatialConnection = connection;
					this.SpatialTable = table;

					this.spatialIndex.openIndex(sdxReader, globalBox);
			}
			catch (Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.OpenDB",ex,table);
				isOpen = false;
				return false;
			}

			return true;
		}

		private static bool isSafeTableName(string table)
		{
			if (table == null || table.Length == 0)
				return false;

			foreach (char ch in table)
			{
				// Allows letters, digits, '_', '.', '$' and brackets. Brackets allow quoted or
				// qualified names. Spaces, quotes and semicolons are rejected.
				if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.' && ch != '$' && ch != '[' && ch != ']')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Opens the existing spatial index. If that throws, it builds a new .sdx from all the
		/// features and then reopens it for reading. If the rebuild also fails, the error is only
		/// logged.
		/// </summary>
		private void tryOpenSDX(string sdx)
		{
			try
			{
				sdxReader = new BinaryReader(new FileStream(sdx, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				spatialIndex.openIndex(sdxReader, globalBox);
			}
			catch (Exception)
			{
				// create new index file
				try
				{
					sdxWriter = new BinaryWriter(new FileStream(sdx, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite));
					
					spatialIndex.createNewIndex(sdxWriter, globalBox);
					buildSpatialIndex();
					sdxWriter.Flush();
					sdxWriter.BaseStream.Flush();
					// The write stream is closed before the file is reopened for reading, so the
					// index is read back from the flushed file.
					sdxWriter.BaseStream.Close();

					// open a read stream so we can access the index while avoiding storing the write stream in 
					// memory after the close.
					sdxReader = new BinaryReader(new FileStream(sdx, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
					spatialIndex.openIndex(sdxReader, globalBox);
				}
				catch (Exception ex)
				{
                    GARLERALogger.LogError("ShapeVectorSource.tryOpenSDX",ex,sdx);
				}
			}
		}

		/// <summary>
		/// Errors raised while closing are ignored. The .sdx reader is not closed here.
		/// </summary>
		override public void Close()
		{
			this.isOpen = false;
			try
			{
				if (shpReader != null)
					shpReader.Close();

				if (shxReader != null)
					shxReader.Close();

				if (shpWriter != null)
					shpWriter.Close();

				if (shxWriter != null)
				{
					shxWriter.Flush();
					shxWriter.Close();
				}
			}
			catch (Exception)
			{
			}
		}//close

		/// <summary>
		/// .shx records are 8 bytes each and follow a 100-byte header, and ids start at 1. For
		/// example, id 3 is read from byte 116. The stored offset is in 16-bit words, so it is
		/// doubled to get bytes.
		/// </summary>
		private int getFeatureOffset(int id)
		{
			// Reopen runs on every lookup, so the readers are restored if the source had been
			// closed.
			Reopen();
			// Compute the location of the record in the SHX file
			shxReader.BaseStream.Seek(100 + (id - 1) * 8, SeekOrigin.Begin);
			shxRecord.readFromStream(shxReader);
			// multiply by 2 to get to the offset in bytes
			return shxRecord.Offset * 2;
		}

		private void allocShpBuf(int nb)
		{
			if (nb > shpBufSize)
			{
				shpBufSize = nb;
				shpBuf = new byte[nb];
			}
		}

		/// <summary>
		/// Reads the feature in the ESRI shapefile at the given index.
		/// </summary>
		override public Feature getFeature(int index, bool calcbox)
		{
			try
			{
				Feature feature = new Feature(3);

				// Set the IDs...
				feature.FeatureID = index + 1;
				feature.GeometryType = (Geometry.eGeometryTypes)shapeHeader.shapeType;
				int ofs = getFeatureOffset(index + 1);
				// The seek is relative to the current position and equals an absolute seek to ofs.
				shpReader.BaseStream.Seek(ofs - shpReader.BaseStream.Position, SeekOrigin.Current);

				recordHead.readFromStream(shpReader);
				Geometry geometry;
				// Shape type 1 (point) records hold a type int followed by a single X and Y. Every
				// other type is read as a multi-part record with a part index list.
				if (shapeHeader.shapeType == (int)Geometry.eGeometryTypes.gtPoint)
				{
					geometry = new Geometry(2, 1);
					geometry.geometryType = (Geometry.eGeometryTypes)shapeHeader.shapeType;

					int shapetype = shpReader.ReadInt32();
					double x = shpReader.ReadDouble();
					double y = shpReader.ReadDouble();
					
					geometry.AddCoordinate(x, y);

					// Add the part to the feature
					feature.Geometries.Add(geometry);

					// Now setup the feature's bounding box
					feature.BoundingBox.X1 = x;
					feature.BoundingBox.Y1 = y;
					feature.BoundingBox.X2 = x;
					feature.BoundingBox.Y2 = y;
				}
				else
				{
					// Get the multi-point data in a buffer...
					polyRec.readFromStream(shpReader);

					// Now create all the parts for this feature...
					for (int i = 1; i <= polyRec.PartCount; i++)
					{
						// Compute the number of points
						int np = (int)polyRec.partList[i] - (int)polyRec.partList[i - 1];
						geometry = new Geometry(2, np);
						geometry.geometryType = (Geometry.eGeometryTypes)shapeHeader.shapeType;
						// Read the points into the buffer...
						geometry.readShapeChunk(np, shpReader);
						// Add the part to the feature
						feature.Geometries.Add(geometry);
					}

					// Setup the bounding box for this feature...
					if (calcbox)
					{
						feature.BoundingBox.X1 = 9e+99;
						feature.BoundingBox.Y1 = 9e+99;
						feature.BoundingBox.X2 = -9e+99;
						feature.BoundingBox.Y2 = -9e+99;

						for (int i = 0; i < polyRec.PartCount; i++)
						{
							if (feature.BoundingBox.X1 > feature.Geometries.Items(i).BoundingBox.X1)
								feature.BoundingBox.X1 = feature.Geometries.Items(i).BoundingBox.X1;
							if (feature.BoundingBox.Y1 > feature.Geometries.Items(i).BoundingBox.Y1)
								feature.BoundingBox.Y1 = feature.Geometries.Items(i).BoundingBox.Y1;

							if (feature.BoundingBox.X2 < feature.Geometries.Items(i).BoundingBox.X2)
								feature.BoundingBox.X2 = feature.Geometries.Items(i).BoundingBox.X2;
							if (feature.BoundingBox.Y2 < feature.Geometries.Items(i).BoundingBox.Y2)
								feature.BoundingBox.Y2 = feature.Geometries.Items(i).BoundingBox.Y2;
						}
					}
				}
				return feature;
			}
			catch(Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.getFeature", ex, "");
				return null;
			}
		}

		/// <summary>
		/// Appends one record to the end of the .shp file and its index entry to the .shx file,
		/// then rewrites both headers with the grown extent and file length. The writers must
		/// already be open.
		/// </summary>
		override public bool appendFeature(Feature f)
		{
			// update the headers...
			calcNewBBox(ref f);
			shapeHeader.saveToStream(shpWriter);

			// Go to the end of the SHP file
			shpWriter.BaseStream.Seek(0, SeekOrigin.End);	
			newFeatureOffset = (int)shpWriter.BaseStream.Length;
			// A .shp stream that holds only its header is treated as starting at byte 100. The 104
			// presumably comes from a header write that left the stream longer than 100 bytes;
			// that reasoning is inferred.
			if (newFeatureOffset == 104) newFeatureOffset = 100; 
			shxRecord.Offset = newFeatureOffset / 2;
			// Go into the SHP file and save a note to update later...
			shpWriter.BaseStream.Seek(newFeatureOffset, SeekOrigin.Begin);

			// Go to the end of the SHP file
			shxWriter.BaseStream.Seek(0, SeekOrigin.End);

			// position us to the record in the SHP file...
			recordHead.recordNo = newFeatureCount + 1;
			// update the feature count
			newFeatureCount++;
			// reset the length
			newContentLength = 0;

			// The record header is written now with the old length and rewritten once the content
			// length is known.
			recordHead.saveToStream(shpWriter);
			try
			{
				switch (shapeHeader.shapeType)
				{
					case (int)Geometry.eGeometryTypes.gtPoint:		// point
						appendPoint(f);
						break;
					case (int)Geometry.eGeometryTypes.gtLine:		// polyline
						appendLinePoly(f);
						break;
					case 23:	// polyline M
						appendLinePoly(f);
						break;
					case (int)Geometry.eGeometryTypes.gtPolygon:		// polygon
						appendLinePoly(f);
						break;
					// Types 2 and 4 write no content, which leaves a record with only its header.
					case 2:
						break;
					case 4:
						break;
				}
					
				// update the record head and the content length
				recordHead.contentLength = newContentLength / 2;
					
				// write the header back
				// update the headers...
				shpWriter.BaseStream.Seek(newFeatureOffset, SeekOrigin.Begin);
				recordHead.saveToStream(shpWriter);

				shxRecord.contentLength = newContentLength / 2;

				// Index entries are written at their fixed slot, 100 plus 8 bytes per earlier
				// record, instead of being appended.
				shxWriter.BaseStream.Seek(100 + (newFeatureCount-1) * 8, SeekOrigin.Begin);
				shxRecord.saveToStream(shxWriter);
				
				shpWriter.Seek(0, SeekOrigin.Begin);
				shapeHeader.saveToStream(shpWriter);
				
				shxWriter.Seek(0, SeekOrigin.Begin);
				shxHeader.x1 = shapeHeader.x1;
				shxHeader.y1 = shapeHeader.y1;
				shxHeader.x2 = shapeHeader.x2;
				shxHeader.y2 = shapeHeader.y2;
				shxHeader.saveToStream(shxWriter);

				shpWriter.Flush();

				// adjust the file length
				int shpSize = (int)(shpWriter.BaseStream.Length / 2);
				shapeHeader.fileLength = shapeHeader.littleToBig(shpSize);
				shapeHeader.saveToStream(shpWriter);
				
				int shxSize = (int)(shxWriter.BaseStream.Length / 2);
				shxHeader.fileLength = shxHeader.littleToBig(shxSize);
				shxHeader.saveToStream(shxWriter);
				
				return true;
			}
			catch(Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.appendFeature", ex, "");
				return false;
			} 
		}

		/// <summary>
		/// Computes the feature's extent from all its coordinates and widens the file header's
		/// extent to include it.
		/// </summary>
		private void calcNewBBox(ref Feature feature)
		{
			feature.BoundingBox.X1 = 9e+99;
			feature.BoundingBox.Y1 = 9e+99;
			feature.BoundingBox.X2 = -9e+99;
			feature.BoundingBox.Y2 = -9e+99;

			for (int i = 0; i < feature.Geometries.Count; i++)
			{
				for (int j = 0; j < feature.Geometries.Items(i).CoordinateCount; j++)
				{
					if (feature.Geometries.Items(i).X(j) > feature.BoundingBox.X2)
						feature.BoundingBox.X2 = feature.Geometries.Items(i).X(j);
					if (feature.Geometries.Items(i).Y(j) > feature.BoundingBox.Y2)
						feature.BoundingBox.Y2 = feature.Geometries.Items(i).Y(j);

					if (feature.Geometries.Items(i).X(j) < feature.BoundingBox.X1)
						feature.BoundingBox.X1 = feature.Geometries.Items(i).X(j);
					if (feature.Geometries.Items(i).Y(j) < feature.BoundingBox.Y1)
						feature.BoundingBox.Y1 = feature.Geometries.Items(i).Y(j);
				}//points
			}//geoms

			// Adjust the file bounding box...
			if (shapeHeader.x1 > feature.BoundingBox.X1)
				shapeHeader.x1 = feature.BoundingBox.X1;
			if (shapeHeader.y1 > feature.BoundingBox.Y1)
				shapeHeader.y1 = feature.BoundingBox.Y1;

			if (shapeHeader.x2 < feature.BoundingBox.X2)
				shapeHeader.x2 = feature.BoundingBox.X2;
			if (shapeHeader.y2 < feature.BoundingBox.Y2)
				shapeHeader.y2 = feature.BoundingBox.Y2;
		}

		private void appendPoint(Feature f)
		{
			// A point record's content is a 4-byte type plus two 8-byte doubles, 20 bytes in
			// total.
			int shapeType = (int)Geometry.eGeometryTypes.gtPoint;
			shpWriter.Write(shapeType);
			newContentLength += 4;
			shpWriter.Write(f.Geometries.Items(0).X(0));
			shpWriter.Write(f.Geometries.Items(0).Y(0));

			if (shapeHeader.x1 > f.Geometries.Items(0).X(0))
				shapeHeader.x1 = f.Geometries.Items(0).X(0);
			if (shapeHeader.y1 > f.Geometries.Items(0).Y(0))
				shapeHeader.y1 = f.Geometries.Items(0).Y(0);

			if (shapeHeader.x2 < f.Geometries.Items(0).X(0))
				shapeHeader.x2 = f.Geometries.Items(0).X(0);
			if (shapeHeader.y2 < f.Geometries.Items(0).Y(0))
				shapeHeader.y2 = f.Geometries.Items(0).Y(0);
				
			newContentLength += 16;
		}

		/// <summary>
		/// Writes a multi-part record. Its content is: type (4), box (32), part count (4), one
		/// start index per part (4 each), point count (4), then 16 bytes per point. For example,
		/// one part with 3 points gives 4 + 32 + 4 + 4 + 4 + 48 = 96 bytes.
		/// </summary>
		private void appendLinePoly(Feature f)
		{
			// initialise the poly record
			polyRec.shapeType = this.shapeHeader.shapeType;
			// Update the content length with the shapetype
			newContentLength += 4;
			polyRec.x1 = f.BoundingBox.X1;
			polyRec.y1 = f.BoundingBox.Y1;
			polyRec.x2 = f.BoundingBox.X2;
			polyRec.y2 = f.BoundingBox.Y2;
			// Update the content length with our constants
			newContentLength += 32;
			polyRec.PartCount = f.Geometries.Count;
			int count = 0;
			for (int i = 1; i <= f.Geometries.Count; i++)
			{
				count = count + f.Geometries.Items(i - 1).CoordinateCount;
				// Slot i holds the running total of points through part i. This is the cumulative
				// layout that getFeature reads back when it computes each part's size.
				polyRec.partList[i] = count;
			}
			// Update the content length with our parts and points
			newContentLength += 4;
			newContentLength += (4 * f.Geometries.Count);
			// update the poly record
			polyRec.pointCount = f.PointCount;
			// update the content length
			newContentLength += 4;
			// Write the record back to the disk...
			polyRec.saveToStream(shpWriter);
			// now save all the points
			for (int i = 0; i < f.Geometries.Count; i++)
			{
				for (int j = 0; j < f.Geometries.Items(i).CoordinateCount; j++)
				{
					// save the coordinate chunk
					shpWriter.Write(f.Geometries.Items(i).Coordinates(j).X);
					shpWriter.Write(f.Geometries.Items(i).Coordinates(j).Y);
					// A Y value is set to 0 only after it has been written. It then only affects
					// the header extent and the caller's feature.
					if(f.Geometries.Items(i).Coordinates(j).X == 0)
					{
						f.Geometries.Items(i).Coordinates(j).Y = 0;
					}
					// adjust our bounding box...
					if (shapeHeader.x1 > f.Geometries.Items(i).Coordinates(j).X)
						shapeHeader.x1 = f.Geometries.Items(i).Coordinates(j).X;
					if (shapeHeader.y1 > f.Geometries.Items(i).Coordinates(j).Y)
						shapeHeader.y1 = f.Geometries.Items(i).Coordinates(j).Y;
					if (shapeHeader.x2 < f.Geometries.Items(i).Coordinates(j).X)
						shapeHeader.x2 = f.Geometries.Items(i).Coordinates(j).X;
					if (shapeHeader.y2 < f.Geometries.Items(i).Coordinates(j).Y)
						shapeHeader.y2 = f.Geometries.Items(i).Coordinates(j).Y;

					// Update the content length
					newContentLength += 16;
				}
			}	
		}

		public override GSRectangle BoundingBox
		{
			get
			{
				Reopen();
				return new GSRectangle(shapeHeader.x1, shapeHeader.y1, shapeHeader.x2, shapeHeader.y2);
			}
		}//BoundingBox

		override public int FeatureType()
		{
			Reopen();
			return shapeHeader.shapeType;
		}//FeatureType

		override public bool loadFromStream(System.IO.FileStream fs)
		{
			return false;
		}

		override public bool saveToStream(System.IO.FileStream fs)
		{
			return false;
		}

		override public void setupView(GSRectangle r)
		{
			Reopen();
			this.spatialIndex.buildVisibleFeatures(r);
			visibleFeatureIndex = 0;
		}

		/// <summary>
		/// Derived from the .shx length: (length - 100) / 8. For example, a 180-byte index holds 10
		/// features.
		/// </summary>
		override public int TotalFeatureCount
		{
			get
			{
                Reopen();
				int size = (int)shxReader.BaseStream.Length;
				// subtract the header
				size -= 100;
				// divide for the size of each feature
				size /= 8;

				return size;
			}
		}

		override public Feature getNextVisibleFeature()
		{
			if (visibleFeatureIndex >= this.spatialIndex.VisibleFeatureCount)
				return null;

			int id = spatialIndex.getVisibleFeature(visibleFeatureIndex);
			visibleFeatureIndex++;
			// Index ids start at 1, while getFeature takes an index starting at 0.
			return getFeature(id - 1, true);
		}

		/// <summary>
		/// Creates a new shapefile from a zipped shapefile. If shapefile does not already exist
		/// it will be created implicitly.
		/// </summary>
		public bool extractZippedShape(string zip, string shp)
		{
			try
			{
				FileStream zipStream = new FileStream(zip, FileMode.Open);
				BinaryReader br = new BinaryReader(zipStream);
				FileStream shpStream = new FileStream(shp, FileMode.Create);
				// Replaces only the last character of the path, so "a.shp" becomes "a.shx".
				string shx = shp.Substring(0, shp.Length - 1) + "x";
				FileStream shxStream = new FileStream(shx, FileMode.Create);

				// Extracts from zpg format
				int fileLength = br.ReadInt32();
				int shpSize = br.ReadInt32();
				// The stored size is checked against the bytes left in the file before any buffer
				// is allocated, so a corrupt size cannot trigger a huge allocation.
				if (shpSize < 0 || shpSize > zipStream.Length - zipStream.Position)
				{
					zipStream.Close();
					shpStream.Close();
					shxStream.Close();
					throw new InvalidDataException("Invalid SHP size in zipped shapefile: " + shpSize);
				}
				byte [] buf = new byte[shpSize];
				zipStream.Read(buf, 0, shpSize);
				shpStream.Write(buf, 0, shpSize);

				int shxSize = br.ReadInt32();
				if (shxSize < 0 || shxSize > zipStream.Length - zipStream.Position)
				{
					zipStream.Close();
					shpStream.Close();
					shxStream.Close();
					throw new InvalidDataException("Invalid SHX size in zipped shapefile: " + shxSize);
				}
				buf = new byte[shxSize];
				zipStream.Read(buf, 0, shxSize);
				shxStream.Write(buf, 0, shxSize);
				
				zipStream.Close();
				shpStream.Flush();
				shpStream.Close();
				shxStream.Flush();
				shxStream.Close();

				return true;
			}
			catch (Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.extractZippedShape",ex,shp);
				return false;
			}
		}

		/// <summary>
		/// Rewrites the coordinates in place. The header box sits at bytes 36 and 52, and every
		/// feature record is updated. Writes go through shpWriter, so it must already be open on
		/// this file.
		/// </summary>
		public bool projectShapeFile(string shapefile, AbstractProjection projection)
		{
			try
			{
				// convert the shapefile bounding box...
				projectCoordinates(shapeHeader.x1, shapeHeader.y1, 36, projection);
				projectCoordinates(shapeHeader.x2, shapeHeader.y2, 52, projection);

				// Project all the features in the shapefile
				for (int i = 1; i <= this.TotalFeatureCount; i++)
				{
					projectFeature(projection, i);
				}	
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("ShapeVectorSource.projectShapeFile", ex, shapefile);
				return false;
			}
		}

		/// <summary>
		/// Overwrites one X/Y pair at the given absolute byte offset with a fixed linear transform
		/// of it. The projection argument is not used.
		/// </summary>
		private bool projectCoordinates(double x, double y, int offset, AbstractProjection projection)
		{
			try
			{
				// Handles an individual coordinate pair.
				shpWriter.Seek(offset, SeekOrigin.Begin);

				// code to convert to area...
				double newX = (0.95093 * x) + (0.033216 * y);
				double newY = (0.0897015 * x) + (0.939077 * y); 

				shpWriter.Write(newX);
				shpWriter.Write(newY);
				return true;
			}
			catch(Exception ex)
			{
				AbstractGSBase.handleError("ShapeVectorSource.projectCoordinate", ex, "");
				return false;
			}
		}

		private bool projectFeature(AbstractProjection projection, int fid)
		{
			try
			{
				// read the record
				int ofs = getFeatureOffset(fid);
				shpReader.BaseStream.Seek(ofs - shpReader.BaseStream.Position, SeekOrigin.Current);
				recordHead.readFromStream(shpReader);

				// use special project for point files
				if (shapeHeader.shapeType == (int)Geometry.eGeometryTypes.gtPoint)
				{
					int shapetype = shpReader.ReadInt32();
					double x = shpReader.ReadDouble();
					double y = shpReader.ReadDouble();
					// pass it to the coordinate to do the projection...
					projectCoordinates(x, y, ofs + 12, projection);
				}
				else
				{
					// Read the old record...
					polyRec.readFromStream(shpReader);
					// project teh BBOX coordinates for this feature
					projectCoordinates(polyRec.x1, polyRec.y1, ofs + 12, projection);
					projectCoordinates(polyRec.x2, polyRec.y2, ofs + 28, projection);
					// now loop through all the coordinates in the feature and project them all...

					// loop through all the parts to project all the coordinates
					// this only works because the chunks are read contiguously!
					long coordinateOffset = shpReader.BaseStream.Position;
					for (int i = 1; i <= polyRec.PartCount; i++)
					{
						// Compute the number of points
						// Read the points into the buffer...
						int np = (int)polyRec.partList[i] - (int)polyRec.partList[i - 1];
						for (int j = 0; j < np; j++)
						{
							double x = shpReader.ReadDouble();
							double y = shpReader.ReadDouble();
							projectCoordinates(x, y, 
								(int)coordinateOffset, projection);
							coordinateOffset += 16;
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
                GARLERALogger.LogError("ShapeVectorSource.projectFeature", ex, "");
				return false;
			}
		}

	}
}
