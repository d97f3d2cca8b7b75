/*
 * Holds nine byte fields and moves them between a byte array and a DataBlock. Every field is one
 * byte, so Alignment is 1 and no padding is ever inserted. The decoding constructor and Encode
 * therefore share a plain 9-byte layout in declaration order. The decoder advances the caller's
 * offset by exactly 9 and works from any starting offset, odd or even.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsPtuStatic : IEncodable
    {
        /// <summary>
        /// Folds 1 with the alignment of each byte field. All of them are 1, so the result is 1 and
        /// the trailing loop in Encode adds nothing.
        /// </summary>
        public static int Alignment
        { 
            get 
            {
                const int byteAlignment = 1; // Alignment of a byte field
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment), byteAlignment);
            } 
        }

        private byte optionalFieldsValidity;
        public byte OptionalFieldsValidity { get { return optionalFieldsValidity; } private set { optionalFieldsValidity = value; } }

        private byte ptuPower;
        public byte PtuPower { get { return ptuPower; } private set { ptuPower = value; } }

        private byte ptuMaxSourceImpedance;
        public byte PtuMaxSourceImpedance { get { return ptuMaxSourceImpedance; } private set { ptuMaxSourceImpedance = value; } }

        private byte ptuMaxLoadResistance;
        public byte PtuMaxLoadResistance { get { return ptuMaxLoadResistance; } private set { ptuMaxLoadResistance = value; } }

        private byte ptuClass;
        public byte PtuClass { get { return ptuClass; } private set { ptuClass = value; } }

        private byte hardwareRev;
        public byte HardwareRev { get { return hardwareRev; } private set { hardwareRev = value; } }

        private byte firmwareRev;
        public byte FirmwareRev { get { return firmwareRev; } private set { firmwareRev = value; } }

        private byte protocolRev;
        public byte ProtocolRev { get { return protocolRev; } private set { protocolRev = value; } }

        private byte ptuNumDevicesSupported;
        public byte PtuNumDevicesSupported { get { return ptuNumDevicesSupported; } private set { ptuNumDevicesSupported = value; } }


        /// <summary>
        /// Stores each value exactly as passed; no range is checked.
        /// </summary>
        public WptsPtuStatic
        (
            byte optionalFieldsValidity
            , byte ptuPower
            , byte ptuMaxSourceImpedance
            , byte ptuMaxLoadResistance
            , byte ptuClass
            , byte hardwareRev
            , byte firmwareRev
            , byte protocolRev
            , byte ptuNumDevicesSupported
        )
        {
            this.OptionalFieldsValidity = optionalFieldsValidity;
            this.PtuPower = ptuPower;
            this.PtuMaxSourceImpedance = ptuMaxSourceImpedance;
            this.PtuMaxLoadResistance = ptuMaxLoadResistance;
            this.PtuClass = ptuClass;
            this.HardwareRev = hardwareRev;
            this.FirmwareRev = firmwareRev;
            this.ProtocolRev = protocolRev;
            this.PtuNumDevicesSupported = ptuNumDevicesSupported;
        }

        /// <summary>
        /// Reads one byte per field in declaration order and leaves offset 9 bytes further on.
        /// Starting at offset 4, for example, PtuNumDevicesSupported is read at 12 and offset ends
        /// at 13.
        /// </summary>
        public WptsPtuStatic(byte[] data, ref int offset) 
        {
            this.OptionalFieldsValidity = Utility.ReadUInt8(data, offset++);
            this.PtuPower = Utility.ReadUInt8(data, offset++);
            this.PtuMaxSourceImpedance = Utility.ReadUInt8(data, offset++);
            this.PtuMaxLoadResistance = Utility.ReadUInt8(data, offset++);
            this.PtuClass = Utility.ReadUInt8(data, offset++);
            this.HardwareRev = Utility.ReadUInt8(data, offset++);
            this.FirmwareRev = Utility.ReadUInt8(data, offset++);
            this.ProtocolRev = Utility.ReadUInt8(data, offset++);
            this.PtuNumDevicesSupported = Utility.ReadUInt8(data, offset++);
        }

        /// <summary>
        /// Writes the same nine bytes in the same order. Each padding loop tests a modulus of 1,
        /// which is always zero, so the block ends with exactly 9 bytes.
        /// </summary>
        public DataBlock Encode() 
        {

            DataBlock block = new DataBlock();
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.optionalFieldsValidity);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.ptuPower);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.ptuMaxSourceImpedance);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.ptuMaxLoadResistance);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.ptuClass);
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
            block.Add((byte)this.protocolRev);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.ptuNumDevicesSupported);
            // Alignment is 1 here, so no trailing bytes are added.
            while ((block.Count % WptsPtuStatic.Alignment) != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }
}
