/*
 * Parses a response that carries an attribute handle, a value offset and part of an attribute
 * value. GetEventInfo lists these three fields after the connection handle, printing the partial
 * value as hex.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttPrepareWriteResponseEvent : AttEvent
   {
      public ushort AttributeHandle
      {
         get;
         private set;
      }

      public ushort ValueOffset
      {
         get;
         private set;
      }

      public byte[] PartAttributeValue
      {
         get;
         private set;
      }

      internal AttPrepareWriteResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // The fields follow one unread byte at index: the handle is at index+1 and the offset at
         // index+3, both little-endian.
         AttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index + 1);
         ValueOffset = BufferAccess.ReadUInt16LittleEndian(buffer, index + 3);
         // The partial value is whatever follows the five header bytes; for length 9 that is the 4
         // bytes from index+5 through index+8. A length under 5 gives a negative size and the
         // allocation throws.
         PartAttributeValue = new byte[length - 5];
         Array.Copy(buffer, index + 5, PartAttributeValue, 0, PartAttributeValue.Length);

      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         // Each field after the first gets a comma separator, because the builder already holds
         // the earlier text.
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Attribute Handle:{0}", AttributeHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Value Offset:{0}", ValueOffset);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Part Attribute Value:0x{0}", BinaryString.ToString(PartAttributeValue));
         return sb.ToString();
      }
   }
}
