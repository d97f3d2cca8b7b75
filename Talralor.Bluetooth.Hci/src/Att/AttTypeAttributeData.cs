/*
 * Holds one handle-and-value entry. AttReadByTypeResponseEvent uses the internal constructor for
 * each item, and the public constructor copies a given value. ToString prints the handle in
 * decimal and the value as hex.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttTypeAttributeData
   {
      public ushort AttributeHandle
      {
         get;
         private set;
      }

      public byte[] Value
      {
         get;
         private set;
      }

      internal AttTypeAttributeData(byte[] buffer, int index, int length)
      {
         AttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index);
         // length includes the 2-byte handle, so an entry of length 5 carries a 3-byte value and
         // length 2 gives an empty one.
         Value = new byte[length - 2];
         Array.Copy(buffer, index + 2, Value, 0, Value.Length);
      }

      public AttTypeAttributeData(ushort handle, byte[] value)
      {
         AttributeHandle = handle;
         // The value is copied into a new array, so later changes to the caller's array do not
         // reach Value; a null value throws at value.Length.
         Value = new byte[value.Length];
         Array.Copy(value, 0, Value, 0, value.Length);
      }

      public override string ToString()
      {
         return String.Format("Handle:{0}, Value:0x{1}", AttributeHandle, BinaryString.ToString(Value));
      }
   }
}
