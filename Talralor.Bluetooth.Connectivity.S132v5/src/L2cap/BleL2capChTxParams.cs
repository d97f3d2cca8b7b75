using Talralor.DotNETLibrary.Utility;
using System.Linq;
using System;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// L2CAP channel transmit characteristics.
    /// </summary>
    public class BleL2capChTxParams : IEncodable
    {
        /// <summary>
        /// Local transmit MTU size in bytes.
        /// </summary>
        public ushort TxMtu
        {
            get;
            set;
        }

        /// <summary>
        /// Peer MPS in bytes.
        /// </summary>
        public ushort PeerMps
        {
            get;
            set;
        }

        /// <summary>
        /// Peer receive MTU size in bytes.
        /// </summary>
        public ushort TxMps
        {
            get;
            set;
        }

        /// <summary>
        /// Initial transmit credits given to peer.
        /// </summary>
        public ushort Credits
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="buffer">the buffer from which to read the TX params.</param>
        /// <param name="offset">the offset where on the buffer the TX params start.</param>
        public BleL2capChTxParams(Byte[] buffer, ref int offset)
        {
            // Reads four consecutive little-endian ushorts at relative offsets 0, 2, 4 and 6:
            // TxMtu, PeerMps, TxMps and Credits. The buffer must hold at least offset + 8 bytes.
            TxMtu = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            PeerMps = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
            TxMps = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
            Credits = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);

            // Advances the caller's offset past the 8-byte block so that reading continues right
            // after it.
            offset += 8;
        }

        ///<inheritdoc/>
        public DataBlock Encode()
        {
            // Written in the same order the constructor reads them: TxMtu, PeerMps, TxMps,
            // Credits.
            return new DataBlock()
            {
                TxMtu,
                PeerMps,
                TxMps,
                Credits
            };
        }

        /// <inheritdoc/>
        public override String ToString()
        {
            return String.Format($"TX MTU:{TxMtu} TX MPS:{TxMps} Peer MPS:{PeerMps} Credits:{Credits}");
        }
    }
}
