/*
 * Holds HDLC link settings with these defaults: 8 sequence numbers, a window of 4, a 1000 ms
 * acknowledge timeout, 2 retries and 250-byte payloads.
 */
namespace ComLib.Protocol
{
    public class HdlcConfiguration
    {
        public byte SequenceNumberCount { get; set; } = 8;

        public byte TransmitWindowSize { get; set; } = 4;

        public int TransmitAcknowledgeTimeout { get; set; } = 1000;

        public int TransmitMaxRetryCount { get; set; } = 2;
        
        public int MaxDataLength { get; set; } = 250;
    }
}
