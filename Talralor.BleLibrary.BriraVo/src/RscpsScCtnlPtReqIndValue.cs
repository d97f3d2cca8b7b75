/*
 * Holds the value in a control point request indication as either a cumulative uint or a sensor
 * location byte. RscpsScCtnlPtReqInd rounds its offset up to Alignment and then calls the parsing
 * constructor. That constructor tries both readings from the same start. Encode writes only the
 * member chosen at construction.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Received value
    /// </summary>
    public class RscpsScCtnlPtReqIndValue : IEncodable
    {

        /// <summary>
        /// Four bytes, the size of the uint member; the containing indication rounds its offset up
        /// to a multiple of this.
        /// </summary>
        public static int Alignment
        {
            get { return sizeof(uint); }
        }

        private enum RscpsScCtnlPtReqIndValueAssignment
        {
            CumulValue,
            SensorLoc
        }

        /// <summary>
        /// Left at its default, CumulValue, by the parsing constructor.
        /// </summary>
        private RscpsScCtnlPtReqIndValueAssignment _assignment;

        /// <summary>
        /// Cumulative Value
        /// </summary>
        public uint CumulValue { get; private set; }

        /// <summary>
        /// Sensor_Location
        /// </summary>
        public byte SensorLoc { get; private set; }

        public RscpsScCtnlPtReqIndValue(uint cumulValue)
        {
            _assignment = RscpsScCtnlPtReqIndValueAssignment.CumulValue;
            CumulValue = cumulValue;
            SensorLoc = 0;
        }

        public RscpsScCtnlPtReqIndValue(byte sensorLoc)
        {
            _assignment = RscpsScCtnlPtReqIndValueAssignment.SensorLoc;
            SensorLoc = sensorLoc;
            CumulValue = 0;
        }

        /// <summary>
        /// A failed read leaves that member at 0. The caller's offset is not advanced by either
        /// read.
        /// </summary>
        public RscpsScCtnlPtReqIndValue(byte[] data, ref int offset)
        {
            try
            {
                // Rounds up to a multiple of 4: offset 5 gives (5+3)/4*4 = 8, and offset 8 stays
                // 8.
                var aligned = (offset + sizeof(uint) - 1) / sizeof(uint) * sizeof(uint);
                CumulValue = Utility.ReadUInt32LittleEndian(data, aligned);
            }
            catch
            {
                // CumulValue is not in the message, which is fine
            }

            try
            {
                // Reads the byte at the unrounded offset, so it overlaps the first byte that
                // CumulValue reads when the offset is already aligned.
                SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch
            {
                // SensorLoc is not in the message, which is fine
            }
        }

        public DataBlock Encode()
        {
            var block = new DataBlock();
            var scCtnlPtReqIndValue = new DataBlock();
            // Selects which single member goes into the encoded value.
            switch (_assignment)
            {
                case RscpsScCtnlPtReqIndValueAssignment.CumulValue:
                    scCtnlPtReqIndValue.Add(CumulValue);
                    break;
                case RscpsScCtnlPtReqIndValueAssignment.SensorLoc:
                    scCtnlPtReqIndValue.Add(SensorLoc);
                    break;
                default:
                    break;
            }
            block.Add(scCtnlPtReqIndValue);
            return block;
        }

    }
}
