/*
 * Decodes an ATT find-information response into a list of handle and UUID entries. The format byte
 * after the opcode fixes the length of each entry. The constructor slices the bytes after the
 * format byte into that many AttFindInformationData objects, which GetEventInfo then prints in
 * order.
 */
using System;
using System.Collections.Generic;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Att
{
    /// <summary>
    /// ATT_FIND_INFORMATION_RSP
    /// Vol 3 Part F 3.4.3.2
    /// </summary>
    public class AttFindInformationResponseEvent : AttEvent
    {
        public List<AttFindInformationData> List { get; private set; }

        internal AttFindInformationResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle, buffer, offset, size)
        {
            List = new List<AttFindInformationData>();
            byte elementSize;
            // Format 0x01 selects 4-byte entries and 0x02 selects 18-byte entries. Any other value
            // throws before any entry is added.
            if (buffer[offset+1] == 0x01) {
                // Handle and 16-bit UUID
                elementSize = 4;
            } else if (buffer[offset+1] == 0x02) {
                // Handle and 128-bit UUID
                elementSize = 18;
            } else {
                throw new Exception("Unexpected format in FindInformationResponse");
            }

            // size counts the opcode and format bytes, so the entry count is (size - 2) /
            // elementSize and any trailing partial entry is dropped. For example, size 11 with
            // format 0x01 gives 9 / 4 = 2 entries, at offset+2 and offset+6.
            for (var i = 0; i < (size-2) / elementSize; i++)
            {
                List.Add(new AttFindInformationData(buffer, offset + 2 + (i * elementSize), elementSize));
            }
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            foreach (var li in List)
            {
                if (msg.Length > 0) msg.Append(", ");
                msg.AppendFormat("{0}", li);
            }                     
            return msg.ToString();
        }
    }
}
