/*
 * Reads and writes a shape record header, that is, the record number and the content length, each
 * stored as a big-endian 4-byte integer and converted with the base class's byte-reversal helpers.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
	public class ShapeRecordHeader : AbstractShapeBinaryClass
	{
		public int recordNo;
		public int contentLength;
		public ShapeRecordHeader()
		{
		}
		public bool readFromStream(BinaryReader br)
		{
			try
			{
				// If fewer than four bytes remain, the conversion throws and the method returns
				// false.
				byte[] b = br.ReadBytes(4);
				recordNo = bigToLittle(b);
				b = br.ReadBytes(4);
				contentLength = bigToLittle(b);
				return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("ShapeRecordHeader.readFromStream", err,"");
				return false;
			}
		}
		public bool saveToStream(BinaryWriter bw)
		{
			try
			{
				byte[] b = this.littleToBig(recordNo);
				bw.Write(b,0,4);
				b = littleToBig(contentLength);
				bw.Write(b,0,4);
                return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("ShapeRecordHeader.saveToStream", err,"");
				return false;
			}
		}
	}
}
