/*
 * Parses a write request into a target handle and the payload bytes. GetEventInfo prints the
 * connection handle, the handle and the payload as hex.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttWriteRequestEvent : AttEvent
   {
      public ushort Handle
      {
         get;
         private set;
      }

      public byte[] Data
      {
         get;
         private set;
      }

      internal AttWriteRequestEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // The handle is the little-endian pair at index+1 and index+2, after the unread byte at
         // index.
         Handle = BufferAccess.ReadUInt16LittleEndian(buffer, index+1);
         // The payload is every byte past the first three; for example, length 6 gives 3 bytes
         // from index+3. A length under 3 gives a negative size and the allocation throws.
         Data = new byte[length - 3];
         Array.Copy(buffer, index+3, Data, 0, Data.Length);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Handle:{0}", Handle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Data:0x{0}", BinaryString.ToString(Data));
         return sb.ToString();
      }
   }
}
