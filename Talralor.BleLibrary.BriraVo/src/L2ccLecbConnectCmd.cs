/*
 * Holds the parameters of one connect command and serializes them into a DataBlock. Encode appends
 * the fields in a fixed order: the operation and packet id as single bytes, then five 16-bit
 * values. Before each field, a loop pads with zero bytes until the block's count is a multiple of
 * that field's alignment, 1 for bytes and 2 for 16-bit values.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbConnectCmd : IEncodable {
        #region Properties

        public L2ccOperation Operation {
            get; private set;
        }

        public Byte PktId {
            get; private set;
        }

        public UInt16 LePsm {
            get; private set;
        }

        public UInt16 LocalCid {
            get; private set;
        }

        public UInt16 LocalCredit {
            get; private set;
        }

        public UInt16 LocalMtu {
            get; private set;
        }

        public UInt16 LocalMps {
            get; private set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Stores the arguments unchanged; no range checks are made, so any value reaches Encode as
        /// given.
        /// </summary>
        public L2ccLecbConnectCmd(L2ccOperation operation, Byte pktId, UInt16 lePsm, UInt16 localCid, UInt16 localCredit, UInt16 localMtu, UInt16 localMps) {
            // Set properties
            this.Operation = operation;
            this.PktId = pktId;

            this.LePsm = lePsm;
            this.LocalCid = localCid;
            this.LocalCredit = localCredit;

            this.LocalMtu = localMtu;
            this.LocalMps = localMps;
        }

        #endregion


        #region Encodable Members

        /// <summary>
        /// Builds a new block on each call. The properties are only set in the constructor, so
        /// repeated calls encode the same property values.
        /// </summary>
        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            // Any count is a multiple of 1, so the padding loop above never adds a byte and the
            // operation is the first thing in the block.
            b.Add((Byte)this.Operation);

            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.PktId);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.LePsm);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.LocalCid);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.LocalCredit);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.LocalMtu);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.LocalMps);

            // Return
            return b;
        }

        #endregion

    }
}
