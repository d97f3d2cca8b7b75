/*
 * Parses a request that gives a handle range and an attribute type UUID taken from the trailing
 * bytes. Unlike the group-type request, GetEventInfo prints the type as raw little-endian hex from
 * Uuid.GetData rather than through the Uuid's own string.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttReadByTypeRequestEvent : AttEvent
   {
      public ushort StartingHandle
      {
         get;
         private set;
      }

      public ushort EndingHandle
      {
         get;
         private set;
      }

      public Uuid AttributeType
      {
         get;
         private set;
      }

      internal AttReadByTypeRequestEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // The start and end handles are little-endian at index+1 and index+3, after the unread
         // byte at index.
         StartingHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index + 1);
         EndingHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index + 3);
         // The type width is length minus 5, so length 7 yields a 2-byte UUID and length 21 a
         // 16-byte one. A length under 5 gives a negative size and the allocation throws.
         byte[] bUuid = new byte[length - 5];
         Array.Copy(buffer, index + 5, bUuid, 0, bUuid.Length);
         AttributeType = new Uuid(bUuid, Endianness.Little);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("StartingHandle:{0}", StartingHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("EndingHandle:{0}", EndingHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Attribute Type:0x{0}", BinaryString.ToString(AttributeType.GetData(Endianness.Little)));
         return sb.ToString();
      }
   }
}
