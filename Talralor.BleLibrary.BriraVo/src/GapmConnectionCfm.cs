/*
 * Encodes a connection confirmation: a device address, an address-type byte, a padding byte, then
 * six 16-bit values for the interval range, latency, supervision timeout and event length range.
 * Each field is preceded by zero padding up to its alignment, so every 16-bit value starts on an
 * even offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmConnectionCfm : IEncodable
    {
        public BdAddr Addr { get; private set; }

        public byte AddrType { get; private set; }

        public byte Padding { get; private set; }

        public ushort ConIntvMin { get; private set; }

        public ushort ConIntvMax { get; private set; }

        public ushort ConLatency { get; private set; }

        public ushort SupervTo { get; private set; }

        public ushort CeLenMin { get; private set; }

        public ushort CeLenMax { get; private set; }
        
        public GapmConnectionCfm(BdAddr addr, byte addrType, byte padding, ushort conIntvMin, ushort conIntvMax, ushort conLatency, ushort supervTo, ushort ceLenMin, ushort ceLenMax)
        {
            this.Addr = addr;
            this.AddrType = addrType;
            this.Padding = padding;
            this.ConIntvMin = conIntvMin;
            this.ConIntvMax = conIntvMax;
            this.ConLatency = conLatency;
            this.SupervTo = supervTo;
            this.CeLenMin = ceLenMin;
            this.CeLenMax = ceLenMax;
        }
        
        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            // The buffer is still empty, so this loop adds nothing at the record start.
            while (res.Count % BdAddr.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.Addr.Encode());

            // A divisor of 1 means single-byte fields never get padding.
            while (res.Count % 1 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.AddrType);

            while (res.Count % 1 != 0)
            {
                res.Add((byte)0);
            }

            // This byte takes the caller's value; it is not forced to zero.
            res.Add(this.Padding);

            // If the address has an even number of bytes, the two single bytes keep the count even
            // and nothing is added; an odd address size gets one zero byte here.
            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ConIntvMin);

            // Each 16-bit value keeps an even count even, so this loop and the ones after it add
            // no bytes.
            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ConIntvMax);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ConLatency);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.SupervTo);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.CeLenMin);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.CeLenMax);

            return res;
        }
    }
}
