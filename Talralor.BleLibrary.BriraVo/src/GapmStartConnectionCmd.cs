/*
 * Encodes a start-connection command: an air operation, eight 16-bit scan and connection
 * parameters, a peer count byte and an array of peer addresses. Each field is preceded by a loop
 * that pads with zero bytes until the length is a multiple of its alignment. The 16-bit fields use
 * 2 and the count uses 1. Values are written exactly as passed to the constructor.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmStartConnectionCmd : IEncodable
    {
        public GapmAirOperation Operation { get; private set; }
        public ushort ScanInterval { get; private set; }
        public ushort ScanWindow { get; private set; }
        public ushort ConIntvMin { get; private set; }
        public ushort ConIntvMax { get; private set; }
        public ushort ConLatency { get; private set; }
        public ushort SupervTo { get; private set; }
        public ushort CeLenMin { get; private set; }
        public ushort CeLenMax { get; private set; }
        public byte NbPeers { get; private set; }
        public GapBdaddrArray Peers { get; private set; }

        public GapmStartConnectionCmd(GapmAirOperation operation, ushort scanInterval, ushort scanWindow, ushort conIntvMin, ushort conIntvMax, ushort conLatency, ushort supervTo, ushort ceLenMin, ushort ceLenMax, byte nbPeers, GapBdaddrArray peers)
        {
            Operation = operation;
            ScanInterval = scanInterval;
            ScanWindow = scanWindow;
            ConIntvMin = conIntvMin;
            ConIntvMax = conIntvMax;
            ConLatency = conLatency;
            SupervTo = supervTo;
            CeLenMin = ceLenMin;
            CeLenMax = ceLenMax;
            NbPeers = nbPeers;
            Peers = peers;
        }

        public DataBlock Encode()
        {
            // Starting from an empty block, the first pad adds nothing. Later pads depend on how
            // many bytes the operation's encoding wrote; for example, a length of 5 gets one zero
            // byte before ScanInterval.
            var b = new DataBlock();
            while (b.Count % GapmAirOperation.Alignment != 0) b.Add((byte) 0);

            b.Add(Operation.Encode());
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(ScanInterval);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(ScanWindow);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(ConIntvMin);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(ConIntvMax);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(ConLatency);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(SupervTo);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(CeLenMin);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(CeLenMax);
            while (b.Count % 1 != 0) b.Add((byte) 0);

            // NbPeers is written as given. Nothing here derives it from Peers, so the caller keeps
            // the count and the array in step.
            b.Add(NbPeers);
            while (b.Count % GapBdaddrArray.Alignment != 0) b.Add((byte) 0);

            b.Add(Peers.Encode());
            return b;
        }
    }
}
