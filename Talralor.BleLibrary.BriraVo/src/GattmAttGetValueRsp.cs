/*
 * Decodes a response holding an attribute handle, a length, a status byte and a value from a
 * received byte buffer. It moves the caller's offset past everything it reads, so the next field
 * or message can be parsed from there.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmAttGetValueRsp
   {
      private UInt16 handle;
      public UInt16 Handle { get { return handle; } private set { handle = value; } }

      private UInt16 length;
      public UInt16 Length { get { return length; } private set { length = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      private ByteArray value;
      public ByteArray Value { get { return value; } private set { this.value = value; } }

      public GattmAttGetValueRsp(Byte[] data, ref Int32 offset)
      {
         // Rounds offset up to even before each 16-bit read, so 5 becomes 6 and 6 stays 6.
         // Starting from 5, the handle sits at 6, the length at 8 and the status at 10, leaving
         // offset at 11 before the value's alignment is applied.
         offset = ((offset + 1) / 2 * 2);
         Handle = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         offset = ((offset + 1) / 2 * 2);
         Length = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
         offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment);
         Value = new ByteArray(data, ref offset);
      }
   }
}
