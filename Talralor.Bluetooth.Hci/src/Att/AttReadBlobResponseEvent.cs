/*
 * Copies every byte after the first one in the received range into Data, and GetEventInfo prints
 * it as hex after the connection handle.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttReadBlobResponseEvent : AttEvent
   {
      public byte[] Data
      {
         get;
         private set;
      }

      internal AttReadBlobResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // Length 5 copies 4 bytes starting at index+1; a length of 0 gives a negative size and
         // the allocation throws.
         Data = new byte[length - 1];
         Array.Copy(buffer, index + 1, Data, 0, Data.Length);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         if (sb.Length > 0) sb.Append(", ");
         sb.Append("Data:0x" + BinaryString.ToString(Data));
         return sb.ToString();
      }
   }
}
