/*
 * Storage class with only a private constructor, so nothing outside it can create one; Read and
 * Write throw Exception.
 */
using System;
using System.IO;


namespace valneza
{
	class PointStorage : AbstractStorageBase
	{
		private PointStorage()
		{
		}
		
		#region abstractmembers
		public override bool Read(BinaryReader br)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override bool Write(BinaryWriter bw)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	}
}
