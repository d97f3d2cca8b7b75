/*
 * Builds a request that writes a value to an attribute handle. Encode writes the handle, the
 * length and then the ByteArray payload, in that order.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmAttSetValueReq : IEncodable
   {
      private UInt16 handle;
      public UInt16 Handle { get { return handle; } private set { handle = value; } }

      private UInt16 length;
      public UInt16 Length { get { return length; } private set { length = value; } }

      private ByteArray value;
      public ByteArray Value { get { return value; } private set { this.value = value; } }

      public GattmAttSetValueReq(UInt16 handle, UInt16 length, ByteArray value)
      {
         Handle = handle;
         Length = length;
         Value = value;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(Handle);
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(Length);
         // Pads what has been written so far up to a multiple of ByteArray.Alignment before the
         // payload. Length is stored as passed in and is not derived from Value here.
         while (b.Count % ByteArray.Alignment != 0) { b.Add((Byte)0); }
         b.Add(Value.Encode());
         return b;
      }
   }
}
