/*
 * Holds eleven byte and UInt16 fields and converts them between a byte array and a DataBlock. The
 * byte-array constructor reads the fields in declaration order, rounding the offset up to an even
 * value before each UInt16 and reading it little-endian. Encode writes the same fields in the same
 * order, adding zero bytes so that each UInt16 starts at an even count. Both paths use a 20-byte
 * layout: a byte, one pad, four UInt16s, a byte, one pad, three UInt16s, then two bytes. The order
 * in the fields, the constructor parameters, the decoder and Encode must stay the same for the
 * layouts to agree.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsPruDynamic : IEncodable
    {
        /// <summary>
        /// Widest alignment among the fields, used to pad the end of Encode. The nested Math.Max
        /// chain folds 1 with each field's alignment in declaration order, and the UInt16 fields
        /// make the result 2.
        /// </summary>
        public static int Alignment
        { 
            get 
            {
                const int byteAlignment = 1; // Alignment of a byte field
                const int uint16Alignment = 2; // Alignment of a UInt16 field
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, byteAlignment), uint16Alignment), uint16Alignment), uint16Alignment), uint16Alignment), byteAlignment), uint16Alignment), uint16Alignment), uint16Alignment), byteAlignment), byteAlignment);
            } 
        }

        private byte optionalFieldsValidity;
        public byte OptionalFieldsValidity { get { return optionalFieldsValidity; } private set { optionalFieldsValidity = value; } }

        private UInt16 vrect;
        public UInt16 Vrect { get { return vrect; } private set { vrect = value; } }

        private UInt16 irect;
        public UInt16 Irect { get { return irect; } private set { irect = value; } }

        private UInt16 vout;
        public UInt16 Vout { get { return vout; } private set { vout = value; } }

        private UInt16 iout;
        public UInt16 Iout { get { return iout; } private set { iout = value; } }

        private byte temperature;
        public byte Temperature { get { return temperature; } private set { temperature = value; } }

        private UInt16 vrectMinDyn;
        public UInt16 VrectMinDyn { get { return vrectMinDyn; } private set { vrectMinDyn = value; } }

        private UInt16 vrectSetDyn;
        public UInt16 VrectSetDyn { get { return vrectSetDyn; } private set { vrectSetDyn = value; } }

        private UInt16 vrectMaxDyn;
        public UInt16 VrectMaxDyn { get { return vrectMaxDyn; } private set { vrectMaxDyn = value; } }

        private byte pruAlert;
        public byte PruAlert { get { return pruAlert; } private set { pruAlert = value; } }

        private byte testerCommand;
        public byte TesterCommand { get { return testerCommand; } private set { testerCommand = value; } }


        /// <summary>
        /// Stores each value exactly as passed; no range is checked.
        /// </summary>
        public WptsPruDynamic
        (
            byte optionalFieldsValidity
            , UInt16 vrect
            , UInt16 irect
            , UInt16 vout
            , UInt16 iout
            , byte temperature
            , UInt16 vrectMinDyn
            , UInt16 vrectSetDyn
            , UInt16 vrectMaxDyn
            , byte pruAlert
            , byte testerCommand
        )
        {
            this.OptionalFieldsValidity = optionalFieldsValidity;
            this.Vrect = vrect;
            this.Irect = irect;
            this.Vout = vout;
            this.Iout = iout;
            this.Temperature = temperature;
            this.VrectMinDyn = vrectMinDyn;
            this.VrectSetDyn = vrectSetDyn;
            this.VrectMaxDyn = vrectMaxDyn;
            this.PruAlert = pruAlert;
            this.TesterCommand = testerCommand;
        }

        /// <summary>
        /// Decodes from offset and leaves offset just past TesterCommand, so the caller can read
        /// what follows. The even rounding works on the absolute position in data, so the result
        /// matches Encode's layout only when decoding starts at an even offset. From offset 0,
        /// Vrect is read at 2, Temperature at 10, VrectMinDyn at 12 and TesterCommand at 19, and
        /// offset ends at 20.
        /// </summary>
        public WptsPruDynamic(byte[] data, ref int offset) 
        {
            this.OptionalFieldsValidity = Utility.ReadUInt8(data, offset++);
            // Rounds up to the next even offset, which skips the pad byte: 1 becomes 2, and an
            // offset that is already even, such as 4, stays 4.
            offset = ((offset + 1) / 2) * 2;
            this.Vrect = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.Irect = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.Vout = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.Iout = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            this.Temperature = Utility.ReadUInt8(data, offset++);
            offset = ((offset + 1) / 2) * 2;
            this.VrectMinDyn = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.VrectSetDyn = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2;
            this.VrectMaxDyn = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            // The two closing byte fields are read with no rounding, because byte fields need no
            // alignment.
            this.PruAlert = Utility.ReadUInt8(data, offset++);
            this.TesterCommand = Utility.ReadUInt8(data, offset++);
        }

        /// <summary>
        /// Pads relative to the start of this block, not to any outer buffer, and finishes by
        /// padding the total to a multiple of Alignment. With these fields the count is already 20
        /// at that point, so no trailing bytes are added.
        /// </summary>
        public DataBlock Encode() 
        {

            DataBlock block = new DataBlock();
            // A modulus of 1 is always zero, so loops like this one before byte fields never add
            // padding.
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.optionalFieldsValidity);
            // Count is 1 here, so one zero byte is added and Vrect starts at 2.
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrect);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.irect);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vout);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.iout);
            // Temperature lands at 10 with no padding, because the four UInt16s end on an even
            // count.
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.temperature);
            // Count is 11 after Temperature, so one pad byte puts VrectMinDyn at 12.
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectMinDyn);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectSetDyn);
            while ((block.Count % 2) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((UInt16)this.vrectMaxDyn);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.pruAlert);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.testerCommand);
            while ((block.Count % WptsPruDynamic.Alignment) != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }
}
