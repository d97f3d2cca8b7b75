/*
 * Decodes a connect request indication of four 16-bit fields from a byte array. Before each read
 * the shared offset is aligned to an even position, and after it the offset advances by two.
 * Unlike the connect indication, there is no leading status byte.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbConnectReqInd {
        #region Properties

        public UInt16 LePsm {
            get; private set;
        }

        public UInt16 PeerCid {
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

        public L2ccLecbConnectReqInd(Byte[] data, ref Int32 offset) {
            // An odd starting offset such as 3 is rounded to 4 before the first read, so the byte
            // at 3 is skipped.
            offset = ((offset + 1) / 2) * 2; // Align
            this.LePsm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerMtu = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerMps = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        #endregion

    }

}
