/*
 * Builds the outgoing connection-confirm message from seven values: two GapSecKey and sign-counter
 * pairs, an auth value and two one-byte fields. The class has no decoding path. Encode lays the
 * fields out in declaration order and inserts zero bytes so that each key starts on GapSecKey's
 * alignment and each uint counter starts on a 4-byte boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcConnectionCfm : IEncodable
    {
        private GapSecKey mLcsrk;
        private uint mLsignCounter;
        private GapSecKey mRcsrk;
        private uint mRsignCounter;
        private GapAuth mAuth;
        private byte mSvcChangedIndEnable;
        private byte mLtkPresent;

        public GapSecKey Lcsrk 
        {
            get
            {
                return mLcsrk;
            }

            private set
            {
                mLcsrk = value;
            }
        }

        public uint LsignCounter 
        {
            get
            {
                return mLsignCounter;
            }

            private set
            {
                mLsignCounter = value;
            }
        }

        public GapSecKey Rcsrk 
        {
            get
            {
                return mRcsrk;
            }

            private set
            {
                mRcsrk = value;
            }
        }

        public uint RsignCounter 
        {
            get
            {
                return mRsignCounter;
            }

            private set
            {
                mRsignCounter = value;
            }
        }

        public GapAuth Auth 
        {
            get
            {
                return mAuth;
            }

            private set
            {
                mAuth = value;
            }
        }

        public byte SvcChangedIndEnable 
        {
            get
            {
                return mSvcChangedIndEnable;
            }

            private set
            {
                mSvcChangedIndEnable = value;
            }
        }

        public byte LtkPresent 
        {
            get
            {
                return mLtkPresent;
            }

            private set
            {
                mLtkPresent = value;
            }
        }

        /// <summary>
        /// The arguments are stored as given. A null key is not rejected here and only fails later,
        /// when Encode calls its Encode method.
        /// </summary>
        public GapcConnectionCfm(GapSecKey lcsrk, uint lsignCounter, GapSecKey rcsrk, uint rsignCounter, GapAuth auth, byte svcChangedIndEnable, byte ltkPresent)
        {
            this.Lcsrk = lcsrk;
            this.LsignCounter = lsignCounter;
            this.Rcsrk = rcsrk;
            this.RsignCounter = rsignCounter;
            this.Auth = auth;
            this.SvcChangedIndEnable = svcChangedIndEnable;
            this.LtkPresent = ltkPresent;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            // Count starts at 0, and 0 is a multiple of any alignment, so no padding comes before
            // the first key.
            while (block.Count % GapSecKey.Alignment != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.Lcsrk.Encode());
            // Pads to a 4-byte boundary before the counter. A 17-byte block gets three zeros to
            // reach 20, while a length already divisible by 4 gets none.
            while (block.Count % 4 != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.LsignCounter);
            // Realigns for the second key after the first counter, in the same way as before the
            // first key.
            while (block.Count % GapSecKey.Alignment != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.Rcsrk.Encode());
            while (block.Count % 4 != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.RsignCounter);
            // Auth, SvcChangedIndEnable and LtkPresent follow as single bytes. The % 1 loops
            // between them never add padding, so the three bytes sit back to back after
            // RsignCounter.
            block.Add((byte)this.Auth);
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.SvcChangedIndEnable);
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.LtkPresent);
            return block;
        }
    }
}
