/*
 * Network node with an ID, a position and its link IDs, stored as int32 ID, two doubles, an int32
 * link count and then each link ID.
 */
using System;
using System.IO;
using System.Collections;

namespace valneza
{
	public class NetworkNode
	{
		#region fields
		public int ID=-1;
		public double X = 0;
		public double Y = 0;
		public double tempLabel = 9e+99;
		/// <summary>
		/// tempLabel, permLabel and prevNode are neither written nor read by the stream methods, so
		/// they keep their values across a load.
		/// </summary>
		public double permLabel = -1;
		public int prevNode = -1;
		private ArrayList linkList;
		#endregion 
		public NetworkNode()
		{
			linkList = new ArrayList();
		}
		#region Methods
		public void saveToStream(BinaryWriter bw)
		{
			bw.Write(ID);
			bw.Write(X);
			bw.Write(Y);
			bw.Write(linkList.Count);
			for(int i=0; i < linkList.Count; i++)
			{
				bw.Write((int)linkList[i]);
			}
		}

		public void loadFromStream(BinaryReader br)
		{
			ID = br.ReadInt32();
			X = br.ReadDouble();
			Y = br.ReadDouble();
			
			int cnt = br.ReadInt32();
			// Existing links are cleared first so a reload replaces them rather than appending.
			linkList.Clear();
			for(int i=0; i < cnt; i++)
			{
				addLinkID(br.ReadInt32());
			}
		}

		public void  clearLinks()
		{
			linkList.Clear();
		}

		public int LinkCount
		{
			get
			{
				return linkList.Count;
			}
		}

		public void  addLinkID(int link)
		{
			linkList.Add(link);
		}

		public int LinkIndex(int index)
		{
			return (int)linkList[index];
		}
		#endregion
	}
}
