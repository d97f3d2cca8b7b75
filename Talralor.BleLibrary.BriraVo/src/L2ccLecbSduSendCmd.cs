/*
 * Holds a send-SDU command and encodes it as the operation byte, then a 16-bit Offset at an even
 * position, then the encoded SDU placed at a multiple of L2ccSdu.Alignment. The Offset property is
 * a field of the command and is unrelated to the running block count.
 */
using System;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbSduSendCmd : IEncodable {
        #region Properties

        public L2ccOperation Operation {
            get; private set;
        }

        public UInt16 Offset {
            get; private set;
        }

        public L2ccSdu Sdu {
            get; private set;
        }

        #endregion


        #region Constructors

        public L2ccLecbSduSendCmd(L2ccOperation operation, UInt16 offset, L2ccSdu sdu) {
            // Set properties
            this.Operation = operation;
            this.Offset = offset;
            this.Sdu = sdu;
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add((Byte)this.Operation);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.Offset);

            while (b.Count % L2ccSdu.Alignment != 0) b.Add((byte)0);
            // The SDU's own encoding already ends padded to L2ccSdu.Alignment, so nothing is
            // appended after it here.
            b.Add(this.Sdu.Encode());

            // Return
            return b;
        }

        #endregion

    }

}
