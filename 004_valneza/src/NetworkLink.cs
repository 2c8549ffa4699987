/*
 * Holds one link between two network nodes, with a travel flag and a cost for each direction. It
 * saves the link as a fixed-layout binary record: ID, both node IDs, both flags, both costs,
 * MatchValue and LinkName in 128-character slots, then Length. Direction is not part of the
 * record.
 */
using System;

namespace valneza
{
	public class NetworkLink
	{
		public bool allowTravel12=true;
		public bool allowTravel21=true;
		public double Cost12=0;
		public double Cost21=0;
		public double Length=0;
		public int Node1ID=-1;
		public int Node2ID=-1;
		public int ID=-1;
		public int Direction=0;
		public string LinkName="";
		public string MatchValue="";
		public NetworkLink()
		{
		}
		/// <summary>
		/// Always writes 128 characters, cutting longer text and padding shorter text with '\0', so
		/// every record has the same layout.
		/// </summary>
		private void writeText(System.IO.BinaryWriter bw,string text)
		{
			try
			{
				if(text.Length>128)
				{
					bw.Write(text.ToCharArray(),0,128);
				}
				else
				{
					bw.Write(text.ToCharArray(),0,text.Length);
					for(int i=text.Length;i<128;i++)
					{
						bw.Write('\0');
					}
				}
			}
			catch(Exception)
			{
				// A text left short would shift every later field of the file, so the save fails.
				throw;
			}
		}
		public void saveToStream(System.IO.BinaryWriter bw)
		{
			bw.Write(ID);
			bw.Write(Node1ID);
			bw.Write(Node2ID);
			bw.Write(this.allowTravel12);
			bw.Write(this.allowTravel21);
			bw.Write(this.Cost12);
			bw.Write(this.Cost21);
			writeText(bw,MatchValue);
			writeText(bw,LinkName);
			bw.Write(Length);
		}
		/// <summary>
		/// Drops the '\0' padding, and if a read fails it returns "Error" instead of throwing.
		/// </summary>
		private string readText(System.IO.BinaryReader br)
		{
			try
			{
				System.Text.StringBuilder strb=new System.Text.StringBuilder();
				for(int i=0;i<128;i++)
				{
					char c=br.ReadChar();
					if(c!='\0')
						strb.Append(c);
				}
				return strb.ToString();
			}
			catch(Exception)
			{
				return "Error";
			}
		}
		public void loadFromStream(System.IO.BinaryReader br)
		{
			ID=br.ReadInt32();
			Node1ID=br.ReadInt32();
			Node2ID=br.ReadInt32();
			this.allowTravel12=br.ReadBoolean();
			this.allowTravel21=br.ReadBoolean();
			this.Cost12=br.ReadDouble();
			this.Cost21=br.ReadDouble();
			MatchValue=readText(br);
			LinkName=readText(br);
			Length=br.ReadDouble();		
		}
	}
}
