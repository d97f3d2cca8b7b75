/*
 * Holds one entry of a grouped attribute list: a start handle, an end-of-group handle and a value
 * byte array. AttReadByGroupTypeResponseEvent uses the internal constructor to parse each list
 * item from a received buffer. The public constructor builds an entry from given fields, and
 * ToString prints both handles as four-digit hex.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttGroupTypeAttributeData
   {
      public ushort AttributeHandle
      {
         get;
         private set;
      }

      public ushort EndGroupHandle
      {
         get;
         private set;
      }

      public byte[] Value
      {
         get;
         private set;
      }

      internal AttGroupTypeAttributeData(byte[] buffer, int index, int length)
      {
         AttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index);
         EndGroupHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index + 2);
         // length counts the two 2-byte handles, so an entry of length 6 leaves a 2-byte value; a
         // length below 4 gives a negative size and the allocation throws.
         Value = new byte[length - 4];
         Array.Copy(buffer, index + 4, Value, 0, Value.Length);
      }

      public AttGroupTypeAttributeData(ushort handle, ushort endGroupHandle, byte[] value)
      {
         AttributeHandle = handle;
         EndGroupHandle = endGroupHandle;
         Value = new byte[value.Length];
         // The value is copied into a new array, so later changes to the caller's array do not
         // reach Value.
         Array.Copy(value, 0, Value, 0, value.Length);
      }

      public override string ToString()
      {
         return String.Format("Handle:0x{0:X4}, Group End:0x{1:X4}, Value:0x{2}", AttributeHandle, EndGroupHandle, BinaryString.ToString(Value));
      }
   }
}
