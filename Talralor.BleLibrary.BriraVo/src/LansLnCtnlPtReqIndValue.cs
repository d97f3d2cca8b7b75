
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Union type with four overlapping variants that share the same start. Alignment is 4, the
    /// widest variant. When decoding, every variant is filled from the same bytes, and the caller
    /// chooses which one to use by op code.
    /// </summary>
    public class LansLnCtnlPtReqIndValue : IEncodable
    {
        /// <summary>
        /// The alignment of a generated instance.
        ///
        /// The alignment corresponds to the maximum alignment of the fields.
        /// </summary>
        public static int Alignment
        {
            get
            {
                int alignment = 4;
                return alignment;
            }
        }

        /// <summary>
        /// Instance type.
        /// </summary>
        private LansLnCtnlPtReqIndValue.InstanceType _instanceType;

        /// <summary>
        /// CumulVal (Alignment 4)
        /// </summary>
        private uint _cumulVal;

        /// <summary>
        /// MaskContentOrRouteNumber (Alignment 2)
        /// </summary>
        private ushort _maskContentOrRouteNumber;

        /// <summary>
        /// ControlValueOrFixRate (Alignment 1)
        /// </summary>
        private byte _controlValueOrFixRate;

        /// <summary>
        /// Elevation (Alignment 4)
        /// </summary>
        private int _elevation;

        /// <summary>
        /// CumulVal (Alignment 4)
        /// </summary>
        public uint CumulVal
        {
            get
            {
                return _cumulVal;
            }
            private set
            {
                _cumulVal = value;
            }
        }
        /// <summary>
        /// MaskContentOrRouteNumber (Alignment 2)
        /// </summary>
        public ushort MaskContentOrRouteNumber
        {
            get
            {
                return _maskContentOrRouteNumber;
            }
            private set
            {
                _maskContentOrRouteNumber = value;
            }
        }
        /// <summary>
        /// ControlValueOrFixRate (Alignment 1)
        /// </summary>
        public byte ControlValueOrFixRate
        {
            get
            {
                return _controlValueOrFixRate;
            }
            private set
            {
                _controlValueOrFixRate = value;
            }
        }
        /// <summary>
        /// Elevation (Alignment 4)
        /// </summary>
        public int Elevation
        {
            get
            {
                return _elevation;
            }
            private set
            {
                _elevation = value;
            }
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtReqIndValue(uint cumulVal)
        {
            // Each constructor sets the tag and zeroes the other variants, so properties that are
            // not selected read as 0.
            _instanceType = LansLnCtnlPtReqIndValue.InstanceType.CumulVal;
            CumulVal = cumulVal;
            MaskContentOrRouteNumber = 0;
            ControlValueOrFixRate = 0;
            Elevation = 0;
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtReqIndValue(ushort maskContentOrRouteNumber)
        {
            _instanceType = LansLnCtnlPtReqIndValue.InstanceType.MaskContentOrRouteNumber;
            MaskContentOrRouteNumber = maskContentOrRouteNumber;
            CumulVal = 0;
            ControlValueOrFixRate = 0;
            Elevation = 0;
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtReqIndValue(byte controlValueOrFixRate)
        {
            _instanceType = LansLnCtnlPtReqIndValue.InstanceType.ControlValueOrFixRate;
            ControlValueOrFixRate = controlValueOrFixRate;
            CumulVal = 0;
            MaskContentOrRouteNumber = 0;
            Elevation = 0;
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtReqIndValue(int elevation)
        {
            _instanceType = LansLnCtnlPtReqIndValue.InstanceType.Elevation;
            Elevation = elevation;
            CumulVal = 0;
            MaskContentOrRouteNumber = 0;
            ControlValueOrFixRate = 0;
        }

        /// <summary>
        /// Construct an "Union" instance and attempt to fill it with the contents
        /// of a byte array as each of its variants.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LansLnCtnlPtReqIndValue(byte[] data, ref int offset)
        {
            try
            {
                // Each variant rounds the shared start up to its own alignment in a local copy.
                // For example, for start 5, the uint and int variants read at 8, the ushort at 6
                // and the byte at 5.
                int _o = ((offset + 4 - 1) / 4) * 4;
                CumulVal = Utility.ReadUInt32LittleEndian(data, _o);
            }
            catch
            {
            }
            try
            {
                int _o = ((offset + 2 - 1) / 2) * 2;
                MaskContentOrRouteNumber = Utility.ReadUInt16LittleEndian(data, _o);
            }
            catch
            {
            }
            try
            {
                int _o = offset;
                ControlValueOrFixRate = Utility.ReadUInt8(data, _o);
            }
            catch
            {
            }
            try
            {
                int _o = ((offset + 4 - 1) / 4) * 4;
                // Elevation reads the same 4 bytes as CumulVal, interpreted as signed.
                Elevation = Utility.ReadInt32LittleEndian(data, _o);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Encode this instance into a byte array.
        /// </summary>
        /// <return>The encoded instance.</return>
        public DataBlock Encode()
        {
            DataBlock _result = new DataBlock();
            DataBlock _instance = new DataBlock();
            // Only the tagged variant is written. The byte encodes to 1 byte, the ushort to 2 and
            // the uint or int to 4, with no padding up to Alignment.
            switch (_instanceType)
            {
                case LansLnCtnlPtReqIndValue.InstanceType.CumulVal:
                    _instance.Add(CumulVal);
                    break;
                case LansLnCtnlPtReqIndValue.InstanceType.MaskContentOrRouteNumber:
                    _instance.Add(MaskContentOrRouteNumber);
                    break;
                case LansLnCtnlPtReqIndValue.InstanceType.ControlValueOrFixRate:
                    _instance.Add(ControlValueOrFixRate);
                    break;
                case LansLnCtnlPtReqIndValue.InstanceType.Elevation:
                    _instance.Add(Elevation);
                    break;
            }
            _result.Add(_instance);
            return _result;
        }

        private enum InstanceType
        {
            CumulVal = 0,
            MaskContentOrRouteNumber = 1,
            ControlValueOrFixRate = 2,
            Elevation = 3,
        }

    }
}
