
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Union type: exactly one variant is meant to be valid, chosen by _instanceType when encoding.
    /// When decoding, both variants are filled and the caller picks the one that matches the op
    /// code.
    /// </summary>
    public class LansLnCtnlPtCfmValue : IEncodable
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
                // Alignment is fixed at 2 for the ushort variant and does not take
                // LanpRouteName.Alignment into account.
                int alignment = 2;
                return alignment;
            }
        }

        /// <summary>
        /// Instance type.
        /// </summary>
        private LansLnCtnlPtCfmValue.InstanceType _instanceType;

        /// <summary>
        /// NumberOfRoutesOrMaskLspeedContent (Alignment 2)
        /// </summary>
        private ushort _numberOfRoutesOrMaskLspeedContent;

        /// <summary>
        /// Route (Alignment LanpRouteName.Alignment)
        /// </summary>
        private LanpRouteName _route;

        /// <summary>
        /// NumberOfRoutesOrMaskLspeedContent (Alignment 2)
        /// </summary>
        public ushort NumberOfRoutesOrMaskLspeedContent
        {
            get
            {
                return _numberOfRoutesOrMaskLspeedContent;
            }
            private set
            {
                _numberOfRoutesOrMaskLspeedContent = value;
            }
        }
        /// <summary>
        /// Route (Alignment LanpRouteName.Alignment)
        /// </summary>
        public LanpRouteName Route
        {
            get
            {
                return _route;
            }
            private set
            {
                _route = value;
            }
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtCfmValue(ushort numberOfRoutesOrMaskLspeedContent)
        {
            // The type tag decides what Encode writes. The unused variant is reset to 0 or null.
            _instanceType = LansLnCtnlPtCfmValue.InstanceType.NumberOfRoutesOrMaskLspeedContent;
            NumberOfRoutesOrMaskLspeedContent = numberOfRoutesOrMaskLspeedContent;
            Route = null;
        }

        /// <summary>
        /// Construct a new "Union" instance.
        /// </summary>
        public LansLnCtnlPtCfmValue(LanpRouteName route)
        {
            _instanceType = LansLnCtnlPtCfmValue.InstanceType.Route;
            Route = route;
            NumberOfRoutesOrMaskLspeedContent = 0;
        }

        /// <summary>
        /// Construct an "Union" instance and attempt to fill it with the contents
        /// of a byte array as each of its variants.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LansLnCtnlPtCfmValue(byte[] data, ref int offset)
        {
            try
            {
                // The ushort is read at offset rounded up to even, using a local copy, so offset
                // itself is left unchanged.
                int _o = ((offset + 2 - 1) / 2) * 2;
                NumberOfRoutesOrMaskLspeedContent = Utility.ReadUInt16LittleEndian(data, _o);
            }
            catch
            {
            }
            try
            {
                // The Route variant is decoded from the same start position as the ushort; the two
                // variants overlap in the buffer.
                int _o = offset;
                Route = new LanpRouteName(data, ref _o);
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
            switch (_instanceType)
            {
                case LansLnCtnlPtCfmValue.InstanceType.NumberOfRoutesOrMaskLspeedContent:
                    _instance.Add(NumberOfRoutesOrMaskLspeedContent);
                    break;
                case LansLnCtnlPtCfmValue.InstanceType.Route:
                    // Encode needs Route to be set for this variant; a null Route throws here.
                    _instance = Route.Encode();
                    break;
            }
            // No leading alignment or trailing padding is added here; the containing message is
            // expected to supply them.
            _result.Add(_instance);
            return _result;
        }

        private enum InstanceType
        {
            NumberOfRoutesOrMaskLspeedContent = 0,
            Route = 1,
        }

    }
}
