/*
 * Encodes a temperature send request. The nested HtpTempMeas is encoded first on its Alignment
 * boundary, including its own trailing padding, and StableMeas is appended directly after it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptTempSendReq : IEncodable
    {
        private HtpTempMeas tempMeas;
        private byte stableMeas;
        public HtpTempMeas TempMeas
        {
            get { return tempMeas; }
            private set { tempMeas = value; }
        }
        public byte StableMeas
        {
            get { return stableMeas; }
            private set { stableMeas = value; }
        }
        public HtptTempSendReq(HtpTempMeas tempMeas, byte stableMeas)
        {
            TempMeas = tempMeas;
            StableMeas = stableMeas;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            // Because the nested Encode pads to HtpTempMeas.Alignment, StableMeas lands on a
            // multiple of it, e.g. position 16 after a 13-byte record padded with Alignment 4.
            while (b.Count % HtpTempMeas.Alignment != 0) { b.Add((byte)0); }
            b.Add(TempMeas.Encode());
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(StableMeas);
            return b;
        }
    }
}
