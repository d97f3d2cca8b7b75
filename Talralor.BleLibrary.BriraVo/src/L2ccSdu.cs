/*
 * Represents an SDU with a channel id, a credit, a length and a ByteArray payload, and converts it
 * both to and from bytes. The decoding constructor and Encode use the same layout: three 16-bit
 * fields at even positions, then the payload aligned to ByteArray.Alignment. Encode also pads the
 * end of the block to L2ccSdu.Alignment.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccSdu : IEncodable {
        #region Properties

        public static Int32 Alignment {
            // The inner Max calls always yield 2, so Alignment is 2 unless ByteArray.Alignment is
            // larger, in which case it takes that value.
            get { return Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 2), ByteArray.Alignment); }
        }

        public UInt16 Cid {
            get; private set;
        }

        public UInt16 Credit {
            get; private set;
        }

        public UInt16 Length {
            get; private set;
        }

        public ByteArray Data {
            get; private set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Length is stored as given and is not compared with the payload.
        /// </summary>
        public L2ccSdu(UInt16 cid, UInt16 credit, UInt16 length, ByteArray data) {
            // Set properties
            this.Cid = cid;
            this.Credit= credit;
            this.Length = length;
            this.Data = data;
        }

        /// <summary>
        /// Reads from the caller's offset and advances it; the final offset is wherever the
        /// ByteArray constructor leaves it.
        /// </summary>
        public L2ccSdu(Byte[] data, ref Int32 offset) {
            offset = ((offset + 1) / 2) * 2; // Align
            this.Cid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.Credit = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + 1) / 2) * 2; // Align
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment; // Align
            this.Data = new ByteArray(data, ref offset);
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.Cid);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.Credit);

            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(this.Length);

            while (b.Count % ByteArray.Alignment != 0) b.Add((byte)0);
            // After the payload, zero bytes are added until the block's length is a multiple of
            // Alignment. For example, a count of 9 with Alignment 2 becomes 10.
            b.Add(this.Data.Encode());

            while (b.Count % L2ccSdu.Alignment != 0) b.Add((byte)0);

            // Return
            return b;

        }

        #endregion
    }
    
}
