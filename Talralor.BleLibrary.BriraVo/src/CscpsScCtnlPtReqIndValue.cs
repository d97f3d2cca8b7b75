/*
 * Represents a union that holds either a 32-bit CumulValue or a byte SensorLoc. The value
 * constructors set a private discriminator, and Encode uses it to write only the active member.
 * The decoding constructor fills both members from the same bytes.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsScCtnlPtReqIndValue : IEncodable
    {
        private enum cscpsReqIndValueDescriminator { CumulValue, SensorLoc }
        public static int Alignment => 4;
        private cscpsReqIndValueDescriminator descriminator;
        public UInt32 CumulValue { get; private set; }
        public byte SensorLoc { get; private set; }

        public CscpsScCtnlPtReqIndValue(UInt32 cumulValue)
        {
            descriminator = cscpsReqIndValueDescriminator.CumulValue;
            CumulValue = cumulValue;
            SensorLoc = 0;
        }
        public CscpsScCtnlPtReqIndValue(byte sensorLoc)
        {
            descriminator = cscpsReqIndValueDescriminator.SensorLoc;
            SensorLoc = sensorLoc;
            CumulValue = 0;
        }
        /// <summary>
        /// When the offset is already a multiple of 4, as CscpsScCtnlPtReqInd arranges, both reads
        /// start at the same position. A read that throws is swallowed and leaves its field at 0.
        /// </summary>
        public CscpsScCtnlPtReqIndValue(byte[] data, ref int offset)
        {
            try
            {
                int o = ((offset + 3) / 4) * 4;
                CumulValue = Utility.ReadUInt32LittleEndian(data, o);
            }
            catch
            {

            }
            try
            {
                SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch
            {

            }
        }


        /// <summary>
        /// The output holds just the active member with no padding, so its length varies with the
        /// member chosen at construction.
        /// </summary>
        public DataBlock Encode()
        {
            var output = new DataBlock();
            var unionoutput = new DataBlock();
            switch (descriminator)
            {
                case cscpsReqIndValueDescriminator.CumulValue:
                    unionoutput.Add(CumulValue);
                    break;
                case cscpsReqIndValueDescriminator.SensorLoc:
                    unionoutput.Add(SensorLoc);
                    break;
                default:
                    break;
            }

            output.Add(unionoutput);
            while (unionoutput.Count < 0)
            {
                output.Add((Byte)0);
            }
            return output;
        }
    }
}
