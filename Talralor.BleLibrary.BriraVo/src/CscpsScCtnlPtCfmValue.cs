/*
 * Represents a union whose one payload is a byte SensorLoc, a 16-bit SuppSensorLoc or a 32-bit
 * CumulWheelRev. Each value constructor records the active member in a private discriminator and
 * zeroes the other two. Encode writes only that active member. The decoding constructor cannot
 * tell which member is meant, so it reads all three interpretations from the same bytes.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsScCtnlPtCfmValue : IEncodable
    {
        private enum cscpsValueDescriminator { SensorLoc, SuppSensorLoc, CumulWheelRev }
        public static int Alignment => 4;
        private cscpsValueDescriminator descriminator;
        public byte SensorLoc { get; private set; }
        public UInt16 SuppSensorLoc { get; private set; }
        public UInt32 CumulWheelRev { get; private set; }

        public CscpsScCtnlPtCfmValue(byte sensorLoc)
        {
            descriminator = cscpsValueDescriminator.SensorLoc;
            SensorLoc = sensorLoc;
            SuppSensorLoc = 0;
            CumulWheelRev = 0;
        }
        public CscpsScCtnlPtCfmValue(UInt16 suppSensorLoc)
        {
            descriminator = cscpsValueDescriminator.SuppSensorLoc;
            SuppSensorLoc = suppSensorLoc;
            SensorLoc = 0;
            CumulWheelRev = 0;
        }
        public CscpsScCtnlPtCfmValue(UInt32 cumulWheelRev)
        {
            descriminator = cscpsValueDescriminator.CumulWheelRev;
            CumulWheelRev = cumulWheelRev;
            SensorLoc = 0;
            SuppSensorLoc = 0;
        }
        /// <summary>
        /// Each read sits in its own try block. A read that throws, such as one past the end of
        /// data, leaves that field at 0, and the remaining reads still run.
        /// </summary>
        public CscpsScCtnlPtCfmValue(byte[] data, ref int offset)
        {
            try
            {
                SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch
            {

            }
            try
            {
                // The offset is rounded up to even here and to a multiple of four below.
                // CscpsScCtnlPtCfm already aligns the offset to 4, so both roundings land on the
                // same start position as SensorLoc.
                int o = ((offset + 1) / 2) * 2;
                SuppSensorLoc = Utility.ReadUInt16LittleEndian(data, o);
            }
            catch
            {

            }
            try
            {
                int o = ((offset + 3) / 4) * 4;
                CumulWheelRev = Utility.ReadUInt32LittleEndian(data, o);
            }
            catch
            {

            }
        }


        /// <summary>
        /// Only the member chosen by the value constructor is written, with no padding, so the
        /// output length depends on which member is active.
        /// </summary>
        public DataBlock Encode()
        {
            var output = new DataBlock();
            var unionoutput = new DataBlock();
            switch (descriminator)
            {
                case cscpsValueDescriminator.SensorLoc:
                    unionoutput.Add(SensorLoc);
                    break;
                case cscpsValueDescriminator.SuppSensorLoc:
                    unionoutput.Add(SuppSensorLoc);
                    break;
                case cscpsValueDescriminator.CumulWheelRev:
                    unionoutput.Add(CumulWheelRev);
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
