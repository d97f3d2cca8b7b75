/*
 * Builds a request for a service's permission, identified by its start handle. Encode writes only
 * that handle; an empty block already has an even count, so no padding comes first.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmSvcGetPermissionReq : IEncodable
   {
      private UInt16 startHdl;
      public UInt16 StartHdl { get { return startHdl; } private set { startHdl = value; } }

      public GattmSvcGetPermissionReq(UInt16 startHdl)
      {
         StartHdl = startHdl;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(StartHdl);
         return b;
      }
   }
}
