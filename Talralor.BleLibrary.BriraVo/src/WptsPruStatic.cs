/*
 * Holds seven byte fields followed by four UInt16 fields and converts them between a byte array
 * and a DataBlock. The decoding constructor reads the fields in order and rounds the offset to
 * even before each UInt16, which it reads little-endian. Encode mirrors that order with zero
 * padding. Both yield 16 bytes: seven bytes, one pad, then UInt16s at 8, 10, 12 and 14. The
 * fields, the constructor parameters and the decode and encode steps must keep the same order.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsPruStatic : IEncodable
    {
        /// <summary>
        /// Folds 1 with each field's alignment in declaration order. The UInt16 fields raise the
        /// result to 2, which Encode uses for its final padding.
        /// </summary>
        public static int Alignment
        { 
            get 
            {
                const int byteAlignment = 1; // Alignment of a byte field
                const int uint16Alignment = 2; // Alignment of a UInt16 field
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), uint16Alignment), uint16Alignment), uint16Alignment), uint16Alignment);
            } 
        }

        private byte deltaR1ValuePresent;
        public byte DeltaR1ValuePresent { get { return deltaR1ValuePresent; } private set { deltaR1ValuePresent = value; } }

        private byte protocolRevision;
        public byte ProtocolRevision { get { return protocolRevision; } private set { protocolRevision = value; } }

        private byte pruCategory;
        public byte PruCategory { get { return pruCategory; } private set { pruCategory = value; } }

        private byte pruInformation;
        public byte PruInformation { get { return pruInformation; } private set { pruInformation = value; } }

        private byte hardwareRev;
        public byte HardwareRev { get { return hardwareRev; } private set { hardwareRev = value; } }

        private byte firmwareRev;
        public byte FirmwareRev { get { return firmwareRev; } private set { firmwareRev = value; } }

        private byte prectMax;
        public byte PrectMax { get { return prectMax; } private set { prectMax = value; } }

        private UInt16 vrectMinStatic;
        public UInt16 VrectMinStatic { get { return vrectMinStatic; } private set { vrectMinStatic = value; } }

        private UInt16 vrectHighStatic;
        public UInt16 VrectHighStatic { get { return vrectHighStatic; } private set { vrectHighStatic = value; } }

        private UInt16 vrectSet;
        public UInt16 VrectSet { get { return vrectSet; } private set { vrectSet = value; } }

        private UInt16 deltaR1Value;
        public UInt16 DeltaR1Value { get { return deltaR1Value; } private set { deltaR1Value = value; } }


        /// <summary>
        /// Stores the values unchanged. DeltaR1Value is kept whatever DeltaR1ValuePresent holds,
        /// since nothing here ties the two together.
        /// </summary>
        public WptsPruStatic
        (
            byte deltaR1ValuePresent
            , byte protocolRevision
            , byte pruCategory
            , byte pruInformation
            , byte hardwareRev
            , byte firmwareRev
            , byte prectMax
            , UInt16 vrectMinStatic
            , UInt16 vrectHighStatic
            , UInt16 vrectSet
            , UInt16 deltaR1Value
        )
        {
            this.DeltaR1ValuePresent = deltaR1ValuePresent;
            this.ProtocolRevision = protocolRevision;
            this.PruCategory = pruCategory;
            this.PruInformation = pruInformation;
            this.HardwareRev = hardwareRev;
            this.FirmwareRev = firmwareRev;
            this.PrectMax = prectMax;
            this.VrectMinStatic = vrectMinStatic;
            this.VrectHighStatic = vrectHighStatic;
            this.VrectSet = vrectSet;
            this.DeltaR1Value = deltaR1Value;
        }

        /// <summary>
        /// Reads from offset and leaves it just past DeltaR1Value. From offset 0, the seven bytes
        /// take positions 0 to 6, offset 7 rounds to 8, and the four UInt16s end at 16. Because
        /// rounding uses the absolute position, an odd starting offset drops the pad byte, and the
        /// layout then differs from Encode's.
        /// </summary>
        public WptsPruStatic(byte[] data, ref int offset) 
        {
            this.DeltaR1ValuePresent = Utility.ReadUInt8(data, offset++);
            this.ProtocolRevision = Utility.ReadUInt8(data, offset++);
            this.PruCategory = Utility.ReadUInt8(data, offset++);
            this.PruInformation = Utility.ReadUInt8(data, offset++);
            this.HardwareRev = Utility.ReadUInt8(data, offset++);
            this.FirmwareRev = Utility.ReadUInt8(data, offset++);
            this.PrectMax = Utility.ReadUInt8(data, offset++);
            // Starting from 0, offset is 7 after the byte fields, so this makes it 8 and skips one
            // pad byte. The later roundings leave the already even offsets unchanged.
            offset = ((offset + 1) / 2) * 2;
            this.VrectMinStatic = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.VrectHighStatic = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.VrectSet = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.DeltaR1Value = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
        }

        /// <summary>
        /// Writes the fields in declaration order, with padding counted from the start of the
        /// block. The final loop pads to Alignment, which adds nothing here because the count is
        /// already 16.
        /// </summary>
        public DataBlock Encode() 
        {

            DataBlock block = new DataBlock();
            // Padding to 1 never adds a byte, so the seven byte fields sit at positions 0 through
            // 6.
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.deltaR1ValuePresent);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.protocolRevision);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.pruCategory);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.pruInformation);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.hardwareRev);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.firmwareRev);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.prectMax);
            // Count is 7 here, so one zero byte moves VrectMinStatic to 8.
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectMinStatic);
            // The count stays even after each UInt16, so this loop and the next two add nothing.
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectHighStatic);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectSet);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.deltaR1Value);
            while ((block.Count % WptsPruStatic.Alignment) != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }
}
