/*
 * Holds the value in a control point confirmation as either a sensor location byte or a
 * supported-locations ushort, and records which one was set. RscpsScCtnlPtCfm rounds its offset up
 * to Alignment and then calls the parsing constructor. That constructor reads both members from
 * the same start. Encode writes only the member the instance was built with.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response value
    /// </summary>
    public class RscpsScCtnlPtCfmValue : IEncodable
    {

        /// <summary>
        /// Two bytes, the size of the wider member; callers round their offset up to this before
        /// parsing.
        /// </summary>
        public static int Alignment
        {
            get { return sizeof(ushort); }
        }

        private enum RscpsScCtnlPtCfmValueAssignment
        {
            SensorLoc,
            SuppSensorLoc
        }

        /// <summary>
        /// The parsing constructor never sets this, so parsed instances keep the default, the first
        /// member SensorLoc.
        /// </summary>
        RscpsScCtnlPtCfmValueAssignment _assignment;

        /// <summary>
        /// Sensor_Location
        /// </summary>
        public byte SensorLoc { get; private set; }

        /// <summary>
        /// Supported Sensor Locations list. [0-3] are valid. [4-15] are reserved.
        /// </summary>
        public ushort SuppSensorLoc { get; private set; }

        public RscpsScCtnlPtCfmValue(byte sensorLoc)
        {
            _assignment = RscpsScCtnlPtCfmValueAssignment.SensorLoc;
            SensorLoc = sensorLoc;
            SuppSensorLoc = 0;
        }

        public RscpsScCtnlPtCfmValue(ushort suppSensorLoc)
        {
            _assignment = RscpsScCtnlPtCfmValueAssignment.SuppSensorLoc;
            SuppSensorLoc = suppSensorLoc;
            SensorLoc = 0;
        }

        /// <summary>
        /// Each read is guarded on its own, so a buffer that is too short leaves that member at 0.
        /// Neither read moves the caller's offset.
        /// </summary>
        public RscpsScCtnlPtCfmValue(byte[] data, ref int offset)
        {
            try
            {
                SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch
            {
                // SensorLoc is not in the message, which is fine
            }

            try
            {
                // Rounds up to an even index: offset 3 gives (3+1)/2*2 = 4, and offset 4 stays 4.
                var aligned = (offset + sizeof(ushort) - 1) / sizeof(ushort) * sizeof(ushort);
                SuppSensorLoc = Utility.ReadUInt16LittleEndian(data, aligned);
            }
            catch
            {
                // SuppSensorLoc is not in the message, which is fine
            }
        }

        public DataBlock Encode()
        {
            var block = new DataBlock();
            var scCtnlPtCfmValue = new DataBlock();
            // Only the member chosen by _assignment is written, and it is wrapped in its own block
            // before being appended.
            switch (_assignment)
            {
                case RscpsScCtnlPtCfmValueAssignment.SensorLoc:
                    scCtnlPtCfmValue.Add(SensorLoc);
                    break;
                case RscpsScCtnlPtCfmValueAssignment.SuppSensorLoc:
                    scCtnlPtCfmValue.Add(SuppSensorLoc);
                    break;
                default:
                    break;
            }
            block.Add(scCtnlPtCfmValue);
            return block;
        }

    }
}
