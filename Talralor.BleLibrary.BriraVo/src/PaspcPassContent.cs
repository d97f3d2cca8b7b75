using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Composite of service, characteristics and descriptors placed in that order. Each part starts
    /// at its own alignment, and the whole is padded to the largest alignment among its parts.
    /// </summary>
    public class PaspcPassContent : IEncodable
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
                // This takes the largest alignment among the fields; the literal 1 keeps the
                // result at least 1.
                int alignment = System.Math.Max(System.Math.Max(System.Math.Max(1, PrfSvc.Alignment), Chars3Array.Alignment), Descs2Array.Alignment);
                return alignment;
            }
        }

        /// <summary>
        /// Svc (Alignment PrfSvc.Alignment)
        /// </summary>
        private PrfSvc _svc;

        /// <summary>
        /// Chars (Alignment Chars3Array.Alignment)
        /// </summary>
        private Chars3Array _chars;

        /// <summary>
        /// Descs (Alignment Descs2Array.Alignment)
        /// </summary>
        private Descs2Array _descs;

        /// <summary>
        /// Svc (Alignment PrfSvc.Alignment)
        /// </summary>
        public PrfSvc Svc
        {
            get
            {
                return _svc;
            }
            private set
            {
                _svc = value;
            }
        }
        /// <summary>
        /// Chars (Alignment Chars3Array.Alignment)
        /// </summary>
        public Chars3Array Chars
        {
            get
            {
                return _chars;
            }
            private set
            {
                _chars = value;
            }
        }
        /// <summary>
        /// Descs (Alignment Descs2Array.Alignment)
        /// </summary>
        public Descs2Array Descs
        {
            get
            {
                return _descs;
            }
            private set
            {
                _descs = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public PaspcPassContent(PrfSvc svc, Chars3Array chars, Descs2Array descs)
        {
            Svc = svc;
            Chars = chars;
            Descs = descs;
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public PaspcPassContent(byte[] data, ref int offset)
        {
            // Decoding applies the same rounding as the encoding loops, so a value round-trips as
            // long as it starts at an aligned offset.
            offset = ((offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment) * PrfSvc.Alignment;
            Svc = new PrfSvc(data, ref offset);
            offset = ((offset + Chars3Array.Alignment - 1) / Chars3Array.Alignment) * Chars3Array.Alignment;
            Chars = new Chars3Array(data, ref offset);
            offset = ((offset + Descs2Array.Alignment - 1) / Descs2Array.Alignment) * Descs2Array.Alignment;
            Descs = new Descs2Array(data, ref offset);
        }

        /// <summary>
        /// Encode this instance into a byte array.
        ///
        /// The array is padded to a multiple of the alignment with bytes of value zero.
        /// </summary>
        /// <return>The encoded instance.</return>
        public DataBlock Encode()
        {
            DataBlock _result = new DataBlock();
            // align Svc
            while (_result.Count % PrfSvc.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Svc, Chars and Descs must all be set; a null part throws when its Encode is called.
            _result.Add(Svc.Encode());
            // align Chars
            while (_result.Count % Chars3Array.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Chars.Encode());
            // align Descs
            while (_result.Count % Descs2Array.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Descs.Encode());
            // add padding at end
            while (_result.Count % Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            return _result;
        }
    }
}
