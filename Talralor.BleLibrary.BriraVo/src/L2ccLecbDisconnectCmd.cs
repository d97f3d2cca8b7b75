/*
 * Holds a disconnect command's operation, packet id and peer channel id and serializes them in
 * that order into a new DataBlock. Before each field, zero bytes are added until the count is a
 * multiple of that field's alignment.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbDisconnectCmd : IEncodable {
        #region Properties

        public L2ccOperation Operation {
            get; private set;
        }

        public Byte PktId {
            get; private set;
        }

        public UInt16 PeerCid {
            get; private set;
        }

        #endregion


        #region Constructors

        public L2ccLecbDisconnectCmd(L2ccOperation operation, Byte pktId, UInt16 peerCid) {
            // Set properties
            this.Operation = operation;
            this.PktId = pktId;
            this.PeerCid = peerCid;
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add((Byte)this.Operation);

            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.PktId);

            while (b.Count % 2 != 0) b.Add((byte)0);
            // The 2-byte padding loop above keeps the 16-bit peer id at an even position in the
            // block.
            b.Add(this.PeerCid);

            // Return
            return b;
        }

        #endregion

    }

}
