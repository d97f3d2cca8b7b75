/*
 * Decodes a connect indication from a byte array starting at the caller's offset: a status byte,
 * then six 16-bit fields, each read at an even position. The offset is passed by reference and
 * left just past the last field, so a caller can keep decoding from there.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbConnectInd {
        #region Properties

        public Byte Status {
            get; private set;
        }

        public UInt16 LePsm {
            get; private set;
        }

        public UInt16 LocalCid {
            get; private set;
        }

        public UInt16 PeerCid {
            get; private set;
        }

        public UInt16 PeerCredit {
            get; private set;
        }

        public UInt16 PeerMtu {
            get; private set;
        }

        public UInt16 PeerMps {
            get; private set;
        }

        #endregion


        #region Constructors

        public L2ccLecbConnectInd(Byte[] data, ref Int32 offset) {
            // Retutn value
            this.Status = Utility.ReadUInt8(data, offset++);

            // Rounds the offset up to the next even number. After the status byte at 0 the offset
            // is 1, and (1 + 1) / 2 * 2 gives 2; an offset that is already even stays unchanged.
            offset = ((offset + 1) / 2) * 2; // Align
            this.LePsm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.LocalCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerCredit = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerMtu = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerMps = Utility.ReadUInt16LittleEndian(data, offset);
            // Starting from offset 0, the six fields occupy bytes 2 to 13 and the offset ends at
            // 14.
            offset += 2;
        }

        #endregion

    }

}
