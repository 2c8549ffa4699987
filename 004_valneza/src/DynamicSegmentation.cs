/*
 * Cuts each line feature of a shapefile into pieces between the from and to chainages in its DBF,
 * ending the pieces on 10 m marks. Each piece is written as a two-point polyline to a MIF/MID
 * pair, with a road value and an attribute looked up by chainage in a segment DBF. The constructor
 * does all the work: it opens the shapefile and its DBF, creates the output files with a fixed
 * header, opens an ODBC connection, processes every feature and closes the writers. processFeature
 * moves the source DBF to the feature's record and loads the matching segment rows.
 * getCoordinateAtChainage interpolates each point, and writePolyToMid writes the MID row before
 * each MIF polyline. A piece whose start no segment row covers is left out of both files.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Globalization;

namespace valneza
{
	/// <summary>
	/// Summary description for DynamicSegmentation.
	/// </summary>
	public class DynamicSegmentation
	{
		private OdbcConnection odbcConn;
		private ShapeVectorSource sourceShape = new ShapeVectorSource();
		private ODBCAttrTable segmentDBF = new ODBCAttrTable();
		private ODBCAttrTable sourceDBF = new ODBCAttrTable();
		/// <summary>
		/// segmentTable, dataSet and odbcAdapter are replaced for each feature by openRoadTable and
		/// disposed at the end of processFeature.
		/// </summary>
		private DataTable segmentTable = null;
		private OdbcDataAdapter odbcAdapter = null;
		private DataSet dataSet = null;

		/// <summary>
		/// curRow is the segment row where gotoChainage starts its search. It is kept between
		/// calls, reset to 0 for each feature, and reset to 0 after a miss.
		/// </summary>
		private int curRow = 0;
		private string segmentDBFFile;
		private string fromChainageField;
		private string toChainageField;
		private string attributeField;
		private string sourceLinkField;
		private string segmentLinkField; 
		private TextWriter midWriter;
		private TextWriter mifWriter;

		public DynamicSegmentation(string sourceshape, string sourcelinkfield,
			string segmentdbf, string segmentlinkfield, string fromchainagefield,
			string tochainagefield, string attributefield, string targetmif)
		{
			sourceLinkField = sourcelinkfield;
			segmentLinkField = segmentlinkfield;
			attributeField = attributefield;
			fromChainageField = fromchainagefield;
			toChainageField = tochainagefield;

			sourceShape.OpenFile(sourceshape);
			segmentDBFFile = segmentdbf;
			createFiles(targetmif);

			// The DBF name is the shapefile name with its last four characters replaced by ".dbf"
			// and wrapped in quotes; "data/roads.shp" gives "\"roads.dbf\"".
			sourceDBF.Open("DSN=gs_dbf", "\"" + Path.GetFileName(sourceshape.Substring(0, sourceshape.Length-4)) + ".dbf\"");

			// This connection is opened once here, then closed and reopened at the end of each
			// processFeature.
			odbcConn = new OdbcConnection("DSN=gs_dbf");
			odbcConn.Open();

			processFeatures();

			midWriter.Close();
			mifWriter.Close();
		}

		private void createFiles(string targetmif)
		{
			// The MID file is deleted only when the MIF file exists.
			if (File.Exists(targetmif))
			{
				File.Delete(targetmif);
				File.Delete(targetmif.Substring(0, targetmif.Length - 4) + ".mid");
			}

			mifWriter = new StreamWriter(targetmif);
			// The MID path replaces the last four characters, so "out.mif" gives "out.mid".
			midWriter = new StreamWriter(targetmif.Substring(0, targetmif.Length - 4) + ".mid");		
		
			writeMIFHeader();
		}

		private void writeMIFHeader()
		{
			mifWriter.WriteLine("Version 300");
			mifWriter.WriteLine("Charset \"WindowsLatin1\"");
			mifWriter.WriteLine("Delimiter \",\"");
			mifWriter.WriteLine("CoordSys Earth Projection 8, 104, \"m\", 24, 0, 0.9992, 450000, 5000000 Bounds (-7792544.63839, -4993964.15694) (8692544.63839, 14993964.1569)");
			// The four declared columns must match the four comma-separated values that
			// writePolyToMid writes on each MID row.
			mifWriter.WriteLine("Columns 4");			
			mifWriter.WriteLine("ROAD Char(50)");
			mifWriter.WriteLine("FROMKM Float");
			mifWriter.WriteLine("TOKM Float");
			mifWriter.WriteLine("IRI Float");
			mifWriter.WriteLine("Data");
		}

		private void processFeatures()
		{
			for (int i = 0; i < sourceShape.TotalFeatureCount; i++)
			{				
				// The feature index is also used as the DBF record number in processFeature.
				Feature f = sourceShape.getFeature(i, true);
				processFeature(f, i);
			}
		}

		/// <summary>
		/// Negative values move away from zero: -5 gives -10.
		/// </summary>
		private double roundDownTo10(double n)
		{
			// Rounds down: 47 gives 40 and 25 gives 20.
			int ni = (int)Math.Floor(n/10.0);
			return ni*10;
		}

		private double roundUpTo10(double n)
		{
			int ni = (int)Math.Floor(n/10.0);
			// Rounds down before adding one step, giving the next mark above: 47 and 43 give 50,
			// 40 gives 50.
			return (ni+1)*10;
		}

		/// <summary>
		/// A null endpoint writes nothing. The MID row is written first, and the PLINE follows only
		/// if that succeeded, which keeps MIF objects and MID rows paired one to one.
		/// </summary>
		private void writePolyline(GSPoint p1, GSPoint p2, double ch, double toch)
		{
			if (p1 == null || p2 == null)
			{
				return;
			}

			if (!writePolyToMid(ch, toch)) // only write polyline if there is a corresponding record in the DBF
				return;

			mifWriter.WriteLine("PLINE 2");

			StringBuilder sb = new StringBuilder();
			sb.Append(p1.X.ToString(CultureInfo.InvariantCulture));
			sb.Append(" ");
			sb.Append(p1.Y.ToString(CultureInfo.InvariantCulture));

			mifWriter.WriteLine(sb.ToString());

		
			sb = new StringBuilder();
			sb.Append(p2.X.ToString(CultureInfo.InvariantCulture));
			sb.Append(" ");
			sb.Append(p2.Y.ToString(CultureInfo.InvariantCulture));

			mifWriter.WriteLine(sb.ToString());
		}

		private bool openRoadTable()
		{
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append( "\"" + Path.GetFileName(segmentDBFFile) + "\"" );
			sb.Append(" where " + segmentLinkField + "=?");

			this.odbcAdapter = new OdbcDataAdapter();
			this.odbcAdapter.SelectCommand = new OdbcCommand(sb.ToString(), odbcConn);
			// The lookup value is the source link field with "+" appended.
			this.odbcAdapter.SelectCommand.Parameters.AddWithValue("road", sourceDBF.getFieldValue(sourceLinkField) + "+");
			dataSet = new DataSet();
			// Filling a new DataSet gives the segment rows for this feature's link value, in the
			// order the provider returns them.
			this.odbcAdapter.Fill(dataSet);
			segmentTable = dataSet.Tables[0];

			if (segmentTable.Rows.Count > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns the first row from curRow onward whose from/to range includes ch in kilometres,
		/// with both ends inclusive. With rows 0–0.5 and 0.5–1.0, ch 500 matches row 0. Rows before
		/// curRow are not searched again.
		/// </summary>
		private int gotoChainage(double ch)
		{
			for (int i = curRow; i < segmentTable.Rows.Count; i++)
			{
				// Chainage here is in metres while the from and to chainage fields are in
				// kilometres, hence the division by 1000.
				if (Convert.ToDouble(segmentTable.Rows[i][fromChainageField]) <= ch/1000.0 &&
					Convert.ToDouble(segmentTable.Rows[i][toChainageField]) >= ch/1000.0)
				{
					curRow = i;
					return i;
				}					
			}
			curRow = 0;
			return -1;
		}

		/// <summary>
		/// A MID row is the quoted road value, the two chainages in kilometres, and the attribute,
		/// all formatted in the invariant culture.
		/// </summary>
		private bool writePolyToMid(double ch, double toch)
		{
			int r = gotoChainage(ch);

			if ( r >= 0 )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("\"");
				sb.Append(segmentTable.Rows[r][segmentLinkField]);
				sb.Append("\",");
				// FROMKM and TOKM are the piece's ends, e.g. ch 1230 to 1240 writes 1.23 and 1.24;
				// numbers take the invariant culture's decimal point, so no comma splits a column.
				sb.Append((ch/1000.0).ToString(CultureInfo.InvariantCulture));
				sb.Append(",");
				sb.Append((toch/1000.0).ToString(CultureInfo.InvariantCulture));
				sb.Append(",");
				sb.Append(Convert.ToString(segmentTable.Rows[r][attributeField], CultureInfo.InvariantCulture));
	
				midWriter.WriteLine(sb.ToString());
				return true;
			}
			else
				return false;
		}
		
		private void processFeature(Feature feature, int record)
		{
			// Each feature starts its segment search from the first row.
			curRow = 0;
			sourceDBF.gotoRecord(record);
			// With no matching segment rows, nothing is written for this feature.
			if(!openRoadTable())
			{ // released the resources if there is no segment table
				segmentTable.Dispose();
				dataSet.Dispose();
				odbcAdapter.Dispose();
				odbcConn.Close();
				return;
			}

			string linkid = sourceDBF.getFieldValue(this.sourceLinkField);
			// Chainages in kilometres become metres here, so 1.234 gives 1234.
			double frmchainage = sourceDBF.getDoubleValue("fromkm") * 1000;
			double tochainage =  sourceDBF.getDoubleValue("tokm") * 1000;
		
			// The first piece runs from the exact start to the next 10 m mark, for example 1234 to
			// 1240.
			GSPoint p1 = getCoordinateAtChainage(feature, frmchainage, frmchainage);
			double ch = roundUpTo10(frmchainage);
			GSPoint p2 = getCoordinateAtChainage(feature, frmchainage, ch);

			writePolyline(p1, p2, frmchainage, ch);

			// Walks in 10 m steps, each new piece starting where the last ended and labelled with
			// its start chainage, until the end chainage or a point past the line's length; the
			// last piece ends at the end chainage.
			while (ch < tochainage && p1 != null && p2 != null)
			{
				// The new piece starts from the coordinates of the previous end.
				p1.X = p2.X;
				p1.Y = p2.Y;
				// The end is clamped to the final chainage, so from ch 1250 with tochainage 1255
				// the piece ends at 1255.
				p2 = getCoordinateAtChainage(feature, frmchainage, Math.Min(ch + 10.0, tochainage));
				if (p2 != null && p1 != null)
				{
					writePolyline(p1, p2, ch, Math.Min(ch + 10.0, tochainage));
				}
				ch += 10.0;
			}
			
			// Per-feature objects are released, and the connection is closed and reopened for the
			// next feature.
			segmentTable.Dispose();
			dataSet.Dispose();
			odbcAdapter.Dispose();
			odbcConn.Close();
			odbcConn.Open();
		}

		/// <summary>
		/// Walks the segments of all geometries, adding up length from startchain, so the first
		/// vertex counts as being at startchain. It interpolates inside the segment where the total
		/// reaches the target. For startchain 1000, target 1005 and a 20 m first segment from (0,0)
		/// to (20,0), the fraction is 5/20 and the point is (5,0). The result is null past the
		/// line's end.
		/// </summary>
		private GSPoint getCoordinateAtChainage(Feature feature, double startchain, double chainage)
		{
			double n = startchain;
			double m = feature.Geometries.Items(0).calcLength();

			for (int g = 0; g < feature.Geometries.Count; g++)
			{
				Geometry gm = feature.Geometries.Items(g);
				for (int i = 0; i < gm.CoordinateCount - 1; i++)
				{
					double rdist = CoGo.calcJoin(gm.Coordinates(i).X, 
						gm.Coordinates(i).Y,
						gm.Coordinates(i+1).X,
						gm.Coordinates(i+1).Y);
					if (n + rdist >= chainage)
					{
						GSPoint p = new GSPoint();
						// A zero-length segment returns its start vertex and avoids dividing by
						// zero.
						if (rdist > 0.0)
						{
							p.X = gm.Coordinates(i).X + (gm.Coordinates(i+1).X-gm.Coordinates(i).X) * (chainage-n)/rdist;
							p.Y = gm.Coordinates(i).Y + (gm.Coordinates(i+1).Y-gm.Coordinates(i).Y) * (chainage-n)/rdist;
						}
						else
						{
							p.X = gm.Coordinates(i).X;
							p.Y = gm.Coordinates(i).Y;
						}
						return p;
					}
					n += rdist;					
				}
			}
			return null;
		}
	}
}
