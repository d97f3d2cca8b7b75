/*
 * Holds exactly one of four alternative device-info values, tagged by a private enum: a
 * GapDevName, a 16-bit appearance, a GapSlvPref or a one-byte value. Each value constructor sets
 * the tag and zeroes or nulls the other members. Encode writes only the tagged member and pads it
 * with zeros to at least 8 bytes. The byte-array constructor instead attempts every alternative at
 * the same start offset and ignores parse failures, leaving the tag at its default, Name.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcDevInfoVal : IEncodable
    {
        enum ValueType
        {
            Name,
            Appearance,
            SlvParams,
            CntAddrResol,

        }

        private ValueType mType;
        private GapDevName mName;
        private ushort mAppearance;
        private GapSlvPref mSlvParams;
        private byte mCntAddrResol;

        /// <summary>
        /// An alignment of 2 lets callers such as GapcGetDevInfoCfm round the offset up to an even
        /// value before reading this one.
        /// </summary>
        public static int Alignment { get { return 2; } }
        public GapDevName Name 
        {
            get
            {
                return mName;
            }

            private set
            {
                mName = value;
            }
        }

        public ushort Appearance 
        {
            get
            {
                return mAppearance;
            }

            private set
            {
                mAppearance = value;
            }
        }

        public GapSlvPref SlvParams 
        {
            get
            {
                return mSlvParams;
            }

            private set
            {
                mSlvParams = value;
            }
        }

        public byte CntAddrResol 
        {
            get
            {
                return mCntAddrResol;
            }

            private set
            {
                mCntAddrResol = value;
            }
        }

        public GapcDevInfoVal(GapDevName name)
        {
            this.mType = ValueType.Name;
            this.Name = name;
            this.Appearance = 0;
            this.SlvParams = null;
            this.CntAddrResol = 0;
        }

        public GapcDevInfoVal(ushort appearance)
        {
            this.mType = ValueType.Appearance;
            this.Appearance = appearance;
            this.Name = null;
            this.SlvParams = null;
            this.CntAddrResol = 0;
        }

        public GapcDevInfoVal(GapSlvPref slvParams)
        {
            this.mType = ValueType.SlvParams;
            this.SlvParams = slvParams;
            this.Name = null;
            this.Appearance = 0;
            this.CntAddrResol = 0;
        }

        public GapcDevInfoVal(byte cntAddrResol)
        {
            this.mType = ValueType.CntAddrResol;
            this.CntAddrResol = cntAddrResol;
            this.Name = null;
            this.Appearance = 0;
            this.SlvParams = null;
        }

        /// <summary>
        /// The caller's offset is not advanced. The nested parsers work on local copies, and a
        /// failed read just leaves that member at its default.
        /// </summary>
        public GapcDevInfoVal(byte[] data, ref int offset)
        {
            
#pragma warning disable 168
            try { int src = offset; this.Name = new GapDevName(data, ref src); }
            catch (Exception e) { }
            // Only Appearance is read at the offset rounded up to even, so 3 becomes 4. An offset
            // the caller has already aligned stays unchanged.
            try { int src = ((offset + 1) / 2) * 2; this.Appearance = Utility.ReadUInt16LittleEndian(data, src); }
            catch (Exception e) { }
            try { int src = offset; this.SlvParams = new GapSlvPref(data, ref src); }
            catch (Exception e) { }
            try { this.CntAddrResol = Utility.ReadUInt8(data, offset); }
            catch (Exception e) { }
#pragma warning restore 168
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            DataBlock innerBlock = new DataBlock();
            switch (mType)
            {
                case ValueType.Name:
                   // Name's own encoding replaces the empty inner block. If Name is null, this
                   // call throws NullReferenceException.
                   innerBlock = Name.Encode();
                   break;
                case ValueType.Appearance:
                   innerBlock.Add(Appearance);
                   break;
                case ValueType.SlvParams:
                   innerBlock = SlvParams.Encode();
                   break;
                case ValueType.CntAddrResol:
                   innerBlock.Add(CntAddrResol);
                   break;
            }
            dataBlock.Add(innerBlock);
            // Pads the encoding to at least 8 bytes. A one-byte CntAddrResol gets 7 zeros, while
            // an inner block of 8 or more bytes gets none.
            for (int i = innerBlock.Count; i < 8; i++)
            {
                dataBlock.Add((byte)0);
            }

            return dataBlock;
        }
    }
}
