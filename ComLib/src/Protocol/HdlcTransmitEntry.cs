/*
 * Holds one I-frame payload with its fixed send sequence number, plus the send count and last send
 * time that the timeout handling updates.
 */
using System;

namespace ComLib.Protocol
{
    public class HdlcTransmitEntry
    {
        public int SendCount { get; set; }

        public DateTime SendTime { get; set; }
        
        public byte[] Data { get; }

        public byte SequenceNumber { get; }

        public HdlcTransmitEntry(byte[] data, byte sequenceNumber)
        {
            SendCount = 0;
            Data = data;
            SequenceNumber = sequenceNumber;
        }
    }
}
