/*
 * Decodes a connection-request indication made of four little-endian 16-bit values, two single
 * bytes and then a BdAddr. Before each 16-bit field the offset is rounded up to an even position,
 * and before the address it is rounded up to BdAddr's alignment. The shared offset ends past
 * everything read, so the caller can continue after the address.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcConnectionReqInd
    {
        private ushort mConhdl;
        private ushort mConInterval;
        private ushort mConLatency;
        private ushort mSupTo;
        private byte mClkAccuracy;
        private byte mPeerAddrType;
        private BdAddr mPeerAddr;

        public ushort Conhdl 
        {
            get
            {
                return mConhdl;
            }

            private set
            {
                mConhdl = value;
            }
        }

        public ushort ConInterval 
        {
            get
            {
                return mConInterval;
            }

            private set
            {
                mConInterval = value;
            }
        }

        public ushort ConLatency 
        {
            get
            {
                return mConLatency;
            }

            private set
            {
                mConLatency = value;
            }
        }

        public ushort SupTo 
        {
            get
            {
                return mSupTo;
            }

            private set
            {
                mSupTo = value;
            }
        }

        public byte ClkAccuracy 
        {
            get
            {
                return mClkAccuracy;
            }

            private set
            {
                mClkAccuracy = value;
            }
        }

        public byte PeerAddrType 
        {
            get
            {
                return mPeerAddrType;
            }

            private set
            {
                mPeerAddrType = value;
            }
        }

        public BdAddr PeerAddr 
        {
            get
            {
                return mPeerAddr;
            }

            private set
            {
                mPeerAddr = value;
            }
        }

        public GapcConnectionReqInd(byte[] data, ref int offset)
        {
            // Rounds up to an even offset: 3 becomes 4 and 4 stays 4. Starting at 1, Conhdl is
            // read from bytes 2–3, ConInterval from 4–5, ConLatency from 6–7 and SupTo from 8–9.
            offset = ((offset + 1) / 2) * 2;
            this.Conhdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // After a 2-byte read the offset is already even, so this round-up and the later ones
            // leave it unchanged.
            offset = ((offset + 1) / 2) * 2;
            this.ConInterval = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = ((offset + 1) / 2) * 2;
            this.ConLatency = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = ((offset + 1) / 2) * 2;
            this.SupTo = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // These two bytes need no alignment. In the trace starting at 1, they sit at offsets
            // 10 and 11, leaving offset 12 before the address is aligned.
            this.ClkAccuracy = Utility.ReadUInt8(data, offset++);
            this.PeerAddrType = Utility.ReadUInt8(data, offset++);
            offset = ((offset + BdAddr.Alignment - 1) / BdAddr.Alignment) * BdAddr.Alignment;
            this.PeerAddr = new BdAddr(data, ref offset);
        }
    }
}
