/*
 * Storage subclass for maps whose Read and Write both throw, so any attempt to read or write
 * through it ends in an exception.
 */
using System;

namespace valneza
{
  internal class MapStorage : AbstractStorageBase
  {
    public MapStorage()
    {
    }

    #region AbstractStorageBase Members

    public override bool Read(System.IO.BinaryReader br)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override bool Write(System.IO.BinaryWriter bw)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion
  }
}
