/*
 * A storage subclass with a private constructor, whose Read and Write overrides both throw an
 * exception without reading or writing any data.
 */
using System;
using System.IO;

namespace valneza
{
	internal class FeatureStorage : AbstractStorageBase
	{
		private FeatureStorage()
		{
		}

        public override bool Read(BinaryReader br)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Write(BinaryWriter bw)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
