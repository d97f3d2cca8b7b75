/*
 * Decodes the reply carrying a service's start handle, its permission byte and a status byte.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmSvcGetPermissionRsp
   {
      private UInt16 startHdl;
      public UInt16 StartHdl { get { return startHdl; } private set { startHdl = value; } }

      private Byte perm;
      public Byte Perm { get { return perm; } private set { perm = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GattmSvcGetPermissionRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         // The two single bytes follow the handle with no padding. From offset 0 they sit at 2 and
         // 3, and offset ends at 4.
         Perm = Utility.ReadUInt8(data, offset++);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
