/*
 * Holds exactly one of five alternative bond-request values: a GapAuth, a key-size byte, a
 * GapTkType, a GapcOob or a GapcNc. A private tag records which one applies. Each single-argument
 * constructor sets the tag and that value, and fills the other members with fixed defaults. Encode
 * switches on the tag and emits only that member, either one byte for the three scalar cases or
 * the nested object's own encoding. The byte-array constructor instead tries to read every
 * alternative from the same start offset and swallows any exception, so members that fail to parse
 * keep their defaults.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcBondReqData : IEncodable
    {
        /// <summary>
        /// Tag that selects which single member Encode writes. Only the value constructors set it.
        /// </summary>
        enum Type
        {
            AuthReq,
            KeySize,
            TkType,
            OobData,
            NcData,

        }

        private Type mType;
        private GapAuth mAuthReq;
        private byte mKeySize;
        private GapTkType mTkType;
        private GapcOob mOobData;
        private GapcNc mNcData;

        /// <summary>
        /// An alignment of 1 makes callers' round-up formula leave the offset unchanged before this
        /// value is read.
        /// </summary>
        public static int Alignment { get { return 1; } }
        public GapAuth AuthReq 
        {
            get
            {
                return mAuthReq;
            }

            private set
            {
                mAuthReq = value;
            }
        }

        public byte KeySize 
        {
            get
            {
                return mKeySize;
            }

            private set
            {
                mKeySize = value;
            }
        }

        public GapTkType TkType 
        {
            get
            {
                return mTkType;
            }

            private set
            {
                mTkType = value;
            }
        }

        public GapcOob OobData 
        {
            get
            {
                return mOobData;
            }

            private set
            {
                mOobData = value;
            }
        }

        public GapcNc NcData 
        {
            get
            {
                return mNcData;
            }

            private set
            {
                mNcData = value;
            }
        }

        /// <summary>
        /// Each value constructor uses the same fallbacks for the unused members:
        /// GAP_AUTH_REQ_NO_MITM_NO_BOND, key size 0, GAP_TK_OOB and null for the two objects.
        /// </summary>
        public GapcBondReqData(GapAuth authReq)
        {
            this.mType = Type.AuthReq;
            this.AuthReq = authReq;
            this.KeySize = 0;
            this.TkType = GapTkType.GAP_TK_OOB;
            this.OobData = null;
            this.NcData = null;
        }

        public GapcBondReqData(byte keySize)
        {
            this.mType = Type.KeySize;
            this.KeySize = keySize;
            this.AuthReq = GapAuth.GAP_AUTH_REQ_NO_MITM_NO_BOND;
            this.TkType = GapTkType.GAP_TK_OOB;
            this.OobData = null;
            this.NcData = null;
        }

        public GapcBondReqData(GapTkType tkType)
        {
            this.mType = Type.TkType;
            this.TkType = tkType;
            this.AuthReq = GapAuth.GAP_AUTH_REQ_NO_MITM_NO_BOND;
            this.KeySize = 0;
            this.OobData = null;
            this.NcData = null;
        }

        public GapcBondReqData(GapcOob oobData)
        {
            this.mType = Type.OobData;
            this.OobData = oobData;
            this.AuthReq = GapAuth.GAP_AUTH_REQ_NO_MITM_NO_BOND;
            this.KeySize = 0;
            this.TkType = GapTkType.GAP_TK_OOB;
            this.NcData = null;
        }

        public GapcBondReqData(GapcNc ncData)
        {
            this.mType = Type.NcData;
            this.NcData = ncData;
            this.AuthReq = GapAuth.GAP_AUTH_REQ_NO_MITM_NO_BOND;
            this.KeySize = 0;
            this.TkType = GapTkType.GAP_TK_OOB;
            this.OobData = null;
        }

        /// <summary>
        /// mType is not assigned here, so it keeps its default, AuthReq, and Encode on a decoded
        /// instance writes the AuthReq byte. The caller's offset is not moved, and the nested
        /// parsers work on a local copy whose advance is dropped.
        /// </summary>
        public GapcBondReqData(byte[] data, ref int offset)
        {
            
#pragma warning disable 168
            // The three scalar reads all take the same byte, cast to each type. For example, a
            // byte of 4 gives KeySize 4, and the same 4 is cast into AuthReq and TkType.
            try { this.AuthReq = (GapAuth)Utility.ReadUInt8(data, offset); }
            catch (Exception e) { }
            try { this.KeySize = Utility.ReadUInt8(data, offset); }
            catch (Exception e) { }
            try { this.TkType = (GapTkType)Utility.ReadUInt8(data, offset); }
            catch (Exception e) { }
            try { int src = offset; this.OobData = new GapcOob(data, ref src); }
            catch (Exception e) { }
            try { int src = offset; this.NcData = new GapcNc(data, ref src); }
            catch (Exception e) { }
#pragma warning restore 168
        }

        /// <summary>
        /// Only the member named by mType is emitted, and the other members are ignored even if
        /// set.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            DataBlock innerBlock = new DataBlock();
            switch (mType)
            {
                case Type.AuthReq:
                   innerBlock.Add((byte)AuthReq);
                   break;
                case Type.KeySize:
                   innerBlock.Add(KeySize);
                   break;
                case Type.TkType:
                   innerBlock.Add((byte)TkType);
                   break;
                case Type.OobData:
                   // The nested encoding replaces the empty inner block. If OobData is null here,
                   // the call throws NullReferenceException.
                   innerBlock = OobData.Encode();
                   break;
                case Type.NcData:
                   innerBlock = NcData.Encode();
                   break;
            }
            dataBlock.Add(innerBlock);
            for (int i = innerBlock.Count; i < 0; i++)
            {
                dataBlock.Add((byte)0);
            }

            return dataBlock;
        }
    }
}
