/*
 * Reads and writes one .shx index record: two 4-byte big-endian integers, the offset and then the
 * content length, converted with the inherited byte-order helpers.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Summary description for SHXRecord.
	/// </summary>
	public class SHXRecord : AbstractShapeBinaryClass
	{
		public int contentLength;
		public int Offset;
		
		public SHXRecord()
		{}
		/// <summary>
		/// Offset is read first; saveToStream writes the fields in the same order.
		/// </summary>
		public bool readFromStream(BinaryReader br)
		{
			try
			{
				byte[] bbuf = br.ReadBytes(4);
				Offset = bigToLittle(bbuf);
				bbuf = br.ReadBytes(4);
				contentLength = bigToLittle(bbuf);
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SHXRecord.readFromStream", ex, "");
				return false;
			}
		}
		public bool saveToStream(BinaryWriter bw)
		{
			try
			{
				byte[] bbuf = littleToBig(Offset);
				bw.Write(bbuf, 0, 4);
				bbuf = littleToBig(contentLength);
				bw.Write(bbuf, 0, 4);
				return true;
			}
			catch (Exception ex)
			{
				GARLERALogger.LogError("SHXRecord.saveToStream", ex, "");
				return false;
			}
		}
	}
}
