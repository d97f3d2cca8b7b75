/*
 * Wraps an event that reports only its connection handle: the constructor passes the buffer to
 * AttEvent and reads nothing more, and GetEventInfo prints just that handle.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttHandleValueConfirmationEvent : AttEvent
   {
      internal AttHandleValueConfirmationEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder(); sb.Append(String.Format("Connection Handle:{0}", ConnectionHandle));
         return sb.ToString();
      }
   }
}
