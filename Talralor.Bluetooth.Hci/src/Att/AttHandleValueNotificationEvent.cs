/*
 * Parses a notification event into an attribute handle and the bytes after it, and GetEventInfo
 * prints both along with the connection handle.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
   public class AttHandleValueNotificationEvent : AttEvent
   {
      public ushort AttributeHandle
      {
         get;
         private set;
      }

      public byte[] Data
      {
         get;
         private set;
      }

      internal AttHandleValueNotificationEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int index, int length)
         : base(eventId, connectionHandle, buffer, index, length)
      {
         // The byte at index is skipped; the handle is the little-endian pair at index+1 and
         // index+2.
         AttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, index+1);
         // Data takes the rest of the range after those three bytes, so length 7 gives 4 data
         // bytes; a length under 3 gives a negative size and the allocation throws.
         Data = new byte[length - 3];
         Array.Copy(buffer, index + 3, Data, 0, Data.Length);
      }

      protected override string GetEventInfo()
      {
         StringBuilder sb = new StringBuilder(); 
         sb.Append(String.Format("Connection Handle:{0}, Handle:{1}, Data:0x{2}", ConnectionHandle, AttributeHandle, BinaryString.ToString(Data)));
         return sb.ToString();
      }
   }
}
