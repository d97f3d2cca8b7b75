/*
 * Reads a request that names one attribute handle, and GetEventInfo reports it with the connection
 * handle.
 */
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttReadRequestEvent : AttEvent
   {
      public ushort Handle
      {
         get;
         private set;
      }

      internal AttReadRequestEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // The handle is the little-endian pair at index+1 and index+2, after the unread byte at
         // index; the constructor does not read length.
         Handle = BufferAccess.ReadUInt16LittleEndian(buffer, index+1);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.AppendFormat("Handle:{0}", Handle);
         return sb.ToString();
      }
   }
}
