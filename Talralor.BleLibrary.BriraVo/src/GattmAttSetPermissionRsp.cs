/*
 * Decodes the reply to a permission-set request: a 16-bit handle read at the next even offset,
 * then one status byte. Offset ends just past the status.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmAttSetPermissionRsp
   {
      private UInt16 handle;
      public UInt16 Handle { get { return handle; } private set { handle = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GattmAttSetPermissionRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         Handle = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
