/*
 * Gives stored records an ID and next and previous offsets, both offsets starting at -1. Reading
 * and writing through BinaryReader and BinaryWriter are left to subclasses.
 */
using System.IO;

namespace valneza
{
	abstract public class AbstractStorageBase
	{
		protected int ID=0;
		protected int nextOffset=-1;
		protected int previousOffset=-1;

		public AbstractStorageBase()
		{}
		public int NextOffset
		{
			get{return nextOffset;}
			set{nextOffset=value;}
		}
		public int PreviousOffset
		{
			get{return previousOffset;}
			set{previousOffset=value;}
		}
		public abstract bool Read(BinaryReader br );
		public abstract bool Write(BinaryWriter bw);

	}
	class PartStorage:AbstractStorageBase
	{
		private PartStorage()
		{}

		public override bool Read(BinaryReader br )
		{
		   throw new System.Exception("The method or operation is not implemented.");
		}
		public override bool Write(BinaryWriter bw)
		{
		   throw new System.Exception("The method or operation is not implemented.");		
		}

	}
}
