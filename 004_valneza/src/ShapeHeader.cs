/*
 * Holds the 100-byte header of an ESRI shapefile and reads or writes it at the start of a stream.
 * Both methods leave the stream at byte 100, where the records begin. They log errors and return
 * false instead of throwing.
 */
using System;
using System.IO;

namespace valneza
{
	/// <summary>
	/// Summary description for ShapeHeaderClass.
	/// </summary>
	internal class ShapeHeader : AbstractShapeBinaryClass
	{
		/// <summary>
		/// id and fileLength are kept as raw bytes, so they are copied unchanged rather than
		/// converted through BinaryWriter's little-endian integers.
		/// </summary>
		public byte[] id = new byte[4];  
		public int[] unused = new int[5]; 
		public byte[] fileLength = new byte[4];  
		public int versionNo = 1000; 
		public int shapeType =(int)Geometry.eGeometryTypes.gtPolygon; 
		/// <summary>
		/// The bounds start inverted, with the minimum at 9e99 and the maximum at -9e99, so the
		/// first real coordinate replaces them.
		/// </summary>
		public double x1 = 9e99;    
		public double y1 = 9e99;
		public double x2 = -9e99;   
		public double y2 = -9e99;
		public byte[] notused = new byte[32];

		public ShapeHeader()
		{
		}
		public bool saveToStream(BinaryWriter bw)
		{
			try
			{
				bw.BaseStream.Seek(0, SeekOrigin.Begin);
				bw.Write(id, 0, 4);
				for (int i = 0; i < 5; i++)
				{
					bw.Write(unused[i]);
				}
				bw.Write(fileLength, 0, 4);
				bw.Write(versionNo);
				bw.Write(shapeType);
				bw.Write(x1);
				bw.Write(y1);
				bw.Write(x2);
				bw.Write(y2);
				// The 32 zero bytes bring the header to 100 bytes: 4 + 20 + 4 + 4 + 4 + 32 + 32.
				byte bt = 0;
				for (int i = 0; i < 32; i++)
					bw.Write(bt);
				bw.BaseStream.Seek(100, SeekOrigin.Begin);
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("ShapeHeader.saveToStream", e, "");
				return false;
			}
		}

		public bool readFromStream(BinaryReader br)
		{
			try
			{
				br.BaseStream.Seek(0, SeekOrigin.Begin);
				id = br.ReadBytes(4);
				for (int  i = 0; i < 5; i++)
				{
					unused[i] = br.ReadInt32();
				}
				fileLength = br.ReadBytes(4);
				versionNo = br.ReadInt32();
				shapeType = br.ReadInt32();
				// The Z and M variants 13 and 23 map to line and 15 and 25 map to polygon; all
				// other type codes are kept as read.
				if(shapeType == 23 || shapeType == 13){
					shapeType = (int)Geometry.eGeometryTypes.gtLine;
				}
				else if(shapeType == 25 || shapeType == 15){
					shapeType = (int)Geometry.eGeometryTypes.gtPolygon;
				}
				x1 = br.ReadDouble();
				y1 = br.ReadDouble();
				x2 = br.ReadDouble();
				y2 = br.ReadDouble();
				// The trailing 32 bytes are skipped, not read.
				br.BaseStream.Seek(100, SeekOrigin.Begin);
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("ShapeHeader.readFromStream", e, "");
				return false;
			}
		}
	}
}
