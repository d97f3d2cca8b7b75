/*
 * Reads a request that names an attribute handle and a byte offset into its value, and
 * GetEventInfo reports both with the connection handle.
 */
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttReadBlobRequestEvent : AttEvent
   {
      public ushort Handle
      {
         get;
         private set;
      }

      public ushort Offset
      {
         get;
         private set;
      }

      internal AttReadBlobRequestEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // Handle and Offset are little-endian pairs at index+1 and index+3, after the unread byte
         // at index. The constructor does not read length, so any later bytes in the range are
         // ignored.
         Handle = BufferAccess.ReadUInt16LittleEndian(buffer, index + 1);
         Offset = BufferAccess.ReadUInt16LittleEndian(buffer, index + 3);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Handle:{0}", Handle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Offset:{0}", Offset);
         return sb.ToString();
      }
   }
}
