using System.IO;
using System.Text;

namespace valneza
{
	public abstract class AbstractShapeBinaryClass
	{
		public AbstractShapeBinaryClass()
		{
		}
		/// <summary>
		/// Decodes a big-endian 32-bit integer. BinaryReader reads little-endian, so the bytes are
		/// reversed first: 00 00 00 0A gives 10. Needs at least 4 bytes.
		/// </summary>
		public int bigToLittle(byte[] b)
		{
			byte[] bv = new byte[4];
			
			//reverse the byte order
			for(int i=3; i>=0; i--)
			{
				bv[3-i] = b[i];
			}
			MemoryStream ms = new MemoryStream(bv);
			BinaryReader br = new BinaryReader(ms,System.Text.Encoding.ASCII);
			ms.Seek(0, SeekOrigin.Begin);
			
			return br.ReadInt32();
		}
		/// <summary>
		/// Inverse of bigToLittle: 10 becomes 00 00 00 0A.
		/// </summary>
		public byte[] littleToBig(int l)
		{
			byte[] bv = new byte[4];
			//create a memory stream
			MemoryStream ms = new MemoryStream();
			//the BinaryWriter is used for conversion only, so have it write to memory
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(l);
			
			BinaryReader br = new BinaryReader(ms);
			br.BaseStream.Seek(0, SeekOrigin.Begin);
			for(int i=0; i<4; i++)
			{
				bv[3-i] = br.ReadByte();
			}
			return bv;
		}
	}
}
