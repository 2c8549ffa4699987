/*
 * Keeps a 32 by 32 tile grid over a bounding box and an .sdx stream that lists, for each tile, the
 * features whose boxes overlap it. The stream holds a 4-byte record count, then 1024 four-byte
 * tile heads, then 8-byte records of feature ID and next record number from byte 4100. Each tile's
 * records form a chain that ends in -1. createNewIndex or openIndex must come first, because they
 * set the box and the writer or reader.
 */
using System;
using System.Collections;
using System.IO;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Summary description for SpatialIndex.
	/// </summary>
	public class SpatialIndex
	{
		protected GSRectangle boundingBox;
		protected ArrayList visibleTileArray;
		protected ArrayList offsetArray;
		protected ArrayList visibleFeatureArray;
		protected BinaryWriter sdxWriter;
		protected BinaryReader sdxReader;
		protected int tileOrder = 32;
		protected double xSize = 1;
		protected double ySize = 1;
		protected int tileFeatureCount = 0;
		protected string indexName = "";
		protected int visibleTileCount = 0;
		protected int visibleFeatureCount = 0;

		public SpatialIndex()
		{
			boundingBox = new GSRectangle();
			visibleTileArray = new ArrayList();
			visibleFeatureArray = new ArrayList();
			offsetArray = new ArrayList();
		}
		public bool openIndex(BinaryReader br, GSRectangle bbox)
		{
			try
			{
				sdxReader = br;
				setBoundingBox(bbox);
				tileFeatureCount = br.ReadInt32();
				offsetArray.Clear();
				for (int i=0; i<tileOrder*tileOrder;i++)
				{
					long headOffs = 4 + i*4; // 4 tile feature cnt, rows contain 4 byte offsets
					sdxReader.BaseStream.Seek(headOffs, SeekOrigin.Begin);
					offsetArray.Add(sdxReader.ReadInt32());
				}
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.openIndex", ex, "");
				return false;
			}
		}
		public bool createNewIndex(BinaryWriter bw, GSRectangle bbox)
		{
			try
			{
				sdxWriter = bw;
				tileFeatureCount = 0;
				sdxWriter.Write(tileFeatureCount); // write # of features
				setBoundingBox(bbox);
				offsetArray.Clear();
				// dump out a bunch of blank spaces for offsets:
				for (int i=0; i<tileOrder*tileOrder;i++)
				{
					int offs = -1; // read as null so we skip it.
					sdxWriter.Write(offs);
					offsetArray.Add(offs);
				}
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.createNewIndex", ex, "");
				return false;
			}
		}
		public void setBoundingBox(GSRectangle r)
		{
			boundingBox = r;
			// Tile sizes follow from the box; for example, X from 0 to 320 gives xSize 10. A box
			// of zero width or height gives a size of 0.
			xSize = (r.X2 - r.X1)/tileOrder;
			ySize = (r.Y2 - r.Y1)/tileOrder;
		}
		/// <summary>
		/// With a box of 0 to 320 both ways, (50, 75) gives column 5, row 7 and tile 7*32+5 = 229.
		/// Points outside the box give a row or column outside 0 to 31.
		/// </summary>
		public int calcTile(double x, double y)
		{
			double px = x - boundingBox.X1;
			double py = y - boundingBox.Y1;
			int iRow = (int)(py / ySize);
			int iCol = (int)(px / xSize);
			return iRow * tileOrder + iCol;
		}
		/// <summary>
		/// Inverse of calcTile: for the same box, tile 229 gives row 7 and column 5, so X 50 to 60
		/// and Y 70 to 80.
		/// </summary>
		public GSRectangle calcBlockRect(int index)
		{
			GSRectangle r = new GSRectangle();
			try
			{
				double row = Math.Floor((double)index/tileOrder);
				r.Y1 = row * ySize + boundingBox.Y1;
				r.Y2 = (row+1) * ySize + boundingBox.Y1;
				double col = Math.Floor(index - (row * tileOrder));
                r.X1 = col * xSize + boundingBox.X1;
                r.X2 = (col + 1) * xSize + boundingBox.X1;
			}
			catch(Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.calcBlockRect", ex, "");
			}
			return r;
		}
		public int VisibleFeatureCount
		{
			get
			{
				return visibleFeatureCount;
			}
		}
		public int getVisibleFeature(int index)
		{
			return (int)visibleFeatureArray[index];
		}
		/// <summary>
		/// The linear search keeps each ID once, since a feature spanning several tiles turns up in
		/// each of their chains.
		/// </summary>
		protected void addVisibleFeature(int fid)
		{
			for (int i = visibleFeatureCount - 1; i >= 0; i--)
				if ((int)visibleFeatureArray[i] == fid)
					return;
			visibleFeatureCount++;
			visibleFeatureArray.Add(fid);
		}
		protected void buildVisibleTiles(GSRectangle box)
		{
			try
			{
				visibleTileArray.Clear();
				visibleTileCount = 0;
				// Widens the box by a quarter of its width and height on every side, so X 0 to 100
				// becomes -25 to 125; the caller's rectangle is changed in place.
				double xDelta = (box.X2 - box.X1)/4;
				double yDelta = (box.Y2 - box.Y1)/4;
				box.X1 = box.X1 - xDelta;
				box.Y1 = box.Y1 - yDelta;
				box.X2 = box.X2 + xDelta;
				box.Y2 = box.Y2 + yDelta;
				for (int i = 0; i < tileOrder * tileOrder; i++)
				{
					GSRectangle r = calcBlockRect(i);
					if (r.Overlaps(box))
					{
						visibleTileArray.Add(i);
						visibleTileCount++;
					}
				}
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.buildVisibleTiles", ex, "");
			}
		}
		private void writeInt(long offs, int i)
		{
			sdxWriter.BaseStream.Seek(offs, SeekOrigin.Begin);
			sdxWriter.Write(i);
		}
		/// <summary>
		/// For each overlapping tile, a record holding the feature ID and the tile's old head is
		/// written at the end. The tile's head then becomes that record's 1-based number, so chains
		/// run newest first. The whole header is rewritten and flushed after every feature.
		/// </summary>
		public bool indexFeature(int fid, GSRectangle box)
		{
			try
			{
				for (int i = 0; i < tileOrder * tileOrder; i++)
				{
					GSRectangle r = calcBlockRect(i);
					if (box.Overlaps(r)) // yea, collision
					{
						tileFeatureCount++;
						int oldOffset = (int)offsetArray[i];
						offsetArray[i] = tileFeatureCount;
						// write new record:
						int rowOffs = 4100 + (tileFeatureCount - 1) * 8;
						sdxWriter.BaseStream.Seek(rowOffs, SeekOrigin.Begin);
						sdxWriter.Write(fid);
						sdxWriter.Write(oldOffset);
					}
				}
				// rewrite header:
				sdxWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				sdxWriter.Write(tileFeatureCount); // write # of features
				for (int i = 0; i < tileOrder * tileOrder; i++)
				{
					sdxWriter.Write((int)offsetArray[i]);
				}
				sdxWriter.BaseStream.Flush();
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.indexFeature", ex, "");
				return false;
			}
		}
		public bool buildVisibleFeatures(GSRectangle box)
		{
			try
			{
				visibleFeatureCount = 0;
				visibleFeatureArray.Clear();
				buildVisibleTiles(box);
				for (int i = 0; i < visibleTileCount; i++)
				{
					int tileID = (int)visibleTileArray[i];
					// Follows the tile's chain until the -1 that createNewIndex wrote.
					int offs = (int)offsetArray[tileID];
					while (offs != -1)
					{
						int rowOffs = 4100 + (offs - 1) * 8;
						sdxReader.BaseStream.Seek(rowOffs, SeekOrigin.Begin);
						int fid = sdxReader.ReadInt32();
						addVisibleFeature(fid);
						offs = sdxReader.ReadInt32();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SpatialIndex.buildVisibleFeatures", ex, "");
				return false;
			}
		}
	}
}
