/*
 * Decodes the reply to a value-set request: the handle at the next even offset, then a status
 * byte. The caller's offset ends one byte past the status.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmAttSetValueRsp
   {
      private UInt16 handle;
      public UInt16 Handle { get { return handle; } private set { handle = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GattmAttSetValueRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         Handle = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
