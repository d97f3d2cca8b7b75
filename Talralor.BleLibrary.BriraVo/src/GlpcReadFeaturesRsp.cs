/*
 * Decodes a read-features reply: a 16-bit features value at the next even offset, then a status
 * byte. Offset ends one past the status.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcReadFeaturesRsp
   {
      private UInt16 features;
      public UInt16 Features { get { return features; } private set { features = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GlpcReadFeaturesRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         Features = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
