/*
 * Builds the request that sets permissions for one attribute handle. Encode writes the handle and
 * then two 16-bit permission words into a DataBlock, in that order.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmAttSetPermissionReq : IEncodable
   {
      private UInt16 handle;
      public UInt16 Handle { get { return handle; } private set { handle = value; } }

      private UInt16 perm;
      public UInt16 Perm { get { return perm; } private set { perm = value; } }

      private UInt16 extPerm;
      public UInt16 ExtPerm { get { return extPerm; } private set { extPerm = value; } }

      public GattmAttSetPermissionReq(UInt16 handle, UInt16 perm, UInt16 extPerm)
      {
         Handle = handle;
         Perm = perm;
         ExtPerm = extPerm;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         // Each 16-bit field is preceded by zero padding up to an even count. The three words
         // follow one another at even positions, so these loops add no bytes.
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(Handle);
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(Perm);
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(ExtPerm);
         return b;
      }
   }
}
