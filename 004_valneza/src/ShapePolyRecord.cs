/*
 * Reads and writes the fixed part of a multi-part shape record: the type, the bounding box, the
 * part and point counts, and the index where each part starts, all as little-endian values.
 * partList holds partCount + 1 entries, and the last one equals pointCount, so part k spans
 * partList[k] up to partList[k+1].
 */
using System;
using System.IO;
using System.Collections;
using GarsaLix;

namespace valneza
{
	public class ShapePolyRecord : AbstractShapeBinaryClass
	{
		public int shapeType;
		public double x1,y1,x2,y2;
		int partCount;
		public int pointCount;
        public ArrayList partList;
		public ShapePolyRecord()
		{
			partList = new ArrayList();
		}
		public int PartCount
		{
			get
			{
				return partCount;
			}
			set
			{
				// Setting the count resets partList to partCount + 1 zeros, which keeps the extra
				// closing slot.
				partCount = value;
				partList.Clear();
				for(int i=0; i<=partCount; i++)
				{
					partList.Add(0);
				}
			}
		}	
		public bool readFromStream(BinaryReader br)
		{
			try
			{
				shapeType = br.ReadInt32();
				x1 = br.ReadDouble();
				y1 = br.ReadDouble();
				x2 = br.ReadDouble();
				y2 = br.ReadDouble();
				partCount = br.ReadInt32();
				pointCount = br.ReadInt32();

				partList.Clear();
				for(int i=0; i<partCount;i++)
				{
					partList.Add(br.ReadInt32());
				}
				// Appends pointCount as the closing entry; with parts starting at 0 and 5 and 12
				// points, partList is 0, 5, 12.
				partList.Add(pointCount);

				return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("ShapePolyRecord.readFromStream",err,"");
				return false;
			}
		}
		public bool saveToStream(BinaryWriter bw)
		{
			try
			{
				bw.Write(shapeType);
				bw.Write(x1);
				bw.Write(y1);
				bw.Write(x2);
				bw.Write(y2);
				bw.Write(partCount);
				bw.Write(pointCount);
				// Only the partCount start indices are written; the closing pointCount entry is
				// not part of the record.
				for(int i=0; i<partCount; i++)
				{
					bw.Write((int)partList[i]);
				}
				return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("ShapePolyRecord.saveToStream",err,"");
				return false;
			}
		}
	}
}
