/*
 * Decodes a temperature indication: an HtpTempMeas record at its Alignment boundary, then the
 * StableMeas byte read at whatever offset the nested constructor leaves.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcTempInd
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
        public HtpcTempInd(byte[] data, ref int offset)
        {
            // HtpTempMeas.Alignment is at least 4, so a start of 2 moves to 4 here.
            offset = (offset + HtpTempMeas.Alignment - 1) / HtpTempMeas.Alignment * HtpTempMeas.Alignment;
            TempMeas = new HtpTempMeas(data, ref offset);
            StableMeas = Utility.ReadUInt8(data, offset++);
        }
    }
}
