/*
 * Decodes an encrypt confirmation made of a one-byte found flag, a GapSecKey aligned to that
 * type's boundary, and a one-byte key size. The shared offset ends past all three.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcEncryptCfm
    {
        private byte mFound;
        private GapSecKey mLtk;
        private byte mKeySize;

        public byte Found 
        {
            get
            {
                return mFound;
            }

            private set
            {
                mFound = value;
            }
        }

        public GapSecKey Ltk 
        {
            get
            {
                return mLtk;
            }

            private set
            {
                mLtk = value;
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

        public GapcEncryptCfm(byte[] data, ref int offset)
        {
            this.Found = Utility.ReadUInt8(data, offset++);
            offset = ((offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment) * GapSecKey.Alignment;
            // The GapSecKey parser moves offset past the key, so KeySize is read from the first
            // byte after it, with no alignment.
            this.Ltk = new GapSecKey(data, ref offset);
            this.KeySize = Utility.ReadUInt8(data, offset++);
        }
    }
}
