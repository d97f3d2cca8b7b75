/*
 * Splits a response into fixed-size handle-and-value entries, each parsed by AttTypeAttributeData,
 * and GetEventInfo prints each entry after the connection handle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttReadByTypeResponseEvent : AttEvent
   {
      public List<AttTypeAttributeData> List
      {
         get;
         private set;
      }

      internal AttReadByTypeResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         List = new List<AttTypeAttributeData>();
         // The entry size comes from the byte at index+1 and must be at least 2 to hold a handle.
         // Otherwise List stays empty and the division below never sees zero.
         byte listLength = buffer[index + 1];
         if (listLength >= 2)
         {
            // With length 11 and size 3, (11 - 2) / 3 = 3 entries start at index+2, index+5 and
            // index+8, each with a one-byte value; leftover bytes are skipped.
            for (int i = 0; i < (length - 2) / listLength; i++)
            {
               List.Add(new AttTypeAttributeData(buffer, index + 2 + i * listLength, listLength));
            }
         }
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
         foreach (var item in List)
         {
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("{0}", item);
         }
         return sb.ToString();
      }
   }
}
