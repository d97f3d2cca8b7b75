/*
 * Decodes the reply to a service permission change: the start handle at the next even offset, then
 * a status byte. Offset is left one past the status.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmSvcSetPermissionRsp
   {
      private UInt16 startHdl;
      public UInt16 StartHdl { get { return startHdl; } private set { startHdl = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GattmSvcSetPermissionRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
