/*
 * Builds a request that sets a service's permission byte, addressed by start handle. Encode writes
 * the 16-bit handle and then the byte, with no trailing padding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmSvcSetPermissionReq : IEncodable
   {
      private UInt16 startHdl;
      public UInt16 StartHdl { get { return startHdl; } private set { startHdl = value; } }

      private Byte perm;
      public Byte Perm { get { return perm; } private set { perm = value; } }

      public GattmSvcSetPermissionReq(UInt16 startHdl, Byte perm)
      {
         StartHdl = startHdl;
         Perm = perm;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(StartHdl);
         // Any count modulo 1 is 0, so this loop never pads.
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(Perm);
         return b;
      }
   }
}
