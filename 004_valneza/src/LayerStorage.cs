/*
 * Binary storage type for layers whose Read and Write overrides both throw an exception on every
 * call.
 */
using System;
using System.IO;

namespace valneza
{
   internal class LayerStorage : AbstractStorageBase
   {
      public LayerStorage()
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
