/*
 * Represents an event with no fields of its own: the constructor only forwards the buffer to
 * AttEvent, and GetEventInfo reports just the connection handle.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttWriteResponseEvent : AttEvent
   {
      internal AttWriteResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         return sb.ToString();
      }
   }
}
