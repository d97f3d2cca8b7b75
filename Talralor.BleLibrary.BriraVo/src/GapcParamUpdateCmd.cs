/*
 * Encodes a parameter update command: an operation byte, a packet id byte, then six 16-bit values
 * for interval bounds, latency, timeout and event length bounds. Only encoding is provided.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Parameters structure.
    /// </summary>
    public class GapcParamUpdateCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }
        public byte PktId { get; private set; }
        public ushort IntvMin { get; private set; }
        public ushort IntvMax { get; private set; }
        public ushort Latency { get; private set; }
        public ushort TimeOut { get; private set; }
        public ushort CeLenMin { get; private set; }
        public ushort CeLenMax { get; private set; }


        public GapcParamUpdateCmd(GapcOperation operation, byte pktId, ushort intvMin, ushort intvMax, ushort latency, ushort timeOut, ushort ceLenMin, ushort ceLenMax)
        {
            Operation = operation;
 PktId = pktId;
 IntvMin = intvMin;
 IntvMax = intvMax;
 Latency = latency;
 TimeOut = timeOut;
 CeLenMin = ceLenMin;
 CeLenMax = ceLenMax;
        }


        /// <summary>
        /// Each even-alignment loop adds nothing here because every 16-bit field starts right after
        /// an even byte count, so the block is 2 + 6 * 2 = 14 bytes.
        /// </summary>
        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte)(int)Operation);
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(PktId);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(IntvMin);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(IntvMax);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(Latency);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(TimeOut);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(CeLenMin);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(CeLenMax);
            return b;
        }
    }
}
