/*
 * Six fixed-layout records are defined here, each held as read-only properties. Every IEncodable
 * type builds a DataBlock by appending its fields in declaration order, adding zero bytes first so
 * that each field starts at a multiple of its alignment. Every type except WptcReadCmd also has a
 * constructor that reads the same layout from a byte array at a ref offset and leaves the offset
 * just past what it consumed, so several records can be read one after another. WptcReadCmd can
 * only be encoded, and WptcValueInd can only be decoded; WptcValueInd hands most of its parsing to
 * WptcValueIndTag.
 */
using System;
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encodes to 20 bytes. OptionalFieldsValidity is at 0 and followed by one pad byte, four
    /// ushorts fill 2–9, Temperature is at 10 with a pad at 11, three ushorts fill 12–17, and
    /// PruAlert and TesterCommand sit at 18 and 19.
    /// </summary>
    public class WptcPruDynamic : IEncodable
    {
        /// <summary>
        /// This is the largest alignment of any field, which works out to 2, and Encode uses it to
        /// pad the end of the block.
        /// </summary>
        public static int Alignment {
            get {
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 2), 2), 2), 2), 1), 2), 2), 2), 1), 1);
            }
        }
        public byte OptionalFieldsValidity { get; private set; }
        public ushort Vrect { get; private set; }
        public ushort Irect { get; private set; }
        public ushort Vout { get; private set; }
        public ushort Iout { get; private set; }
        public byte Temperature { get; private set; }
        public ushort VrectMinDyn { get; private set; }
        public ushort VrectSetDyn { get; private set; }
        public ushort VrectMaxDyn { get; private set; }
        public byte PruAlert { get; private set; }
        public byte TesterCommand { get; private set; }
        
        /// <summary>
        /// Stores every value exactly as given, with no range or consistency checks.
        /// </summary>
        public WptcPruDynamic(byte optionalFieldsValidity, ushort vrect, ushort irect, ushort vout, ushort iout, byte temperature, ushort vrectMinDyn, ushort vrectSetDyn, ushort vrectMaxDyn, byte pruAlert, byte testerCommand) {
            OptionalFieldsValidity = optionalFieldsValidity;
            Vrect = vrect;
            Irect = irect;
            Vout = vout;
            Iout = iout;
            Temperature = temperature;
            VrectMinDyn = vrectMinDyn;
            VrectSetDyn = vrectSetDyn;
            VrectMaxDyn = vrectMaxDyn;
            PruAlert = pruAlert;
            TesterCommand = testerCommand;
        }
        
        /// <summary>
        /// The bytes at offset must follow the layout Encode writes. Each round-up works on the
        /// absolute position in data, so the two layouts agree only when the record starts at an
        /// even offset.
        /// </summary>
        public WptcPruDynamic(byte[] data, ref int offset) {
            OptionalFieldsValidity = Utility.ReadUInt8(data, offset++);
            // Rounds up to the next even offset, so 1 becomes 2 and 2 stays 2. This skips the pad
            // byte that follows the one-byte field.
            offset = (offset+1)/2 * 2;
            Vrect = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            Irect = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            Vout = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            Iout = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Iout ends on an even offset, so this single byte needs no rounding. The next
            // round-up then skips the pad byte at relative position 11.
            Temperature = Utility.ReadUInt8(data, offset++);
            offset = (offset+1)/2 * 2;
            VrectMinDyn = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            VrectSetDyn = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            VrectMaxDyn = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // These two bytes are read back to back. Reading ends 20 bytes past the start, and
            // because 20 is even, no trailing pad is left to skip.
            PruAlert = Utility.ReadUInt8(data, offset++);
            TesterCommand = Utility.ReadUInt8(data, offset++);
        }
        
        /// <summary>
        /// Each field is preceded by a loop that pads the block to that field's alignment. The
        /// loops assume the block starts empty, so positions are relative to the start of this
        /// record.
        /// </summary>
        public DataBlock Encode() {
            DataBlock b = new DataBlock();
            // Any count modulo 1 is 0, so every "% 1" loop like this one adds nothing. Single-byte
            // fields are never padded.
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(OptionalFieldsValidity);
            // The count is 1 here, so one zero byte is added to put Vrect at offset 2.
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(Vrect);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(Irect);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(Vout);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(Iout);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(Temperature);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectMinDyn);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectSetDyn);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectMaxDyn);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PruAlert);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(TesterCommand);
            // The count is already 20, which is a multiple of 2, so no trailing padding is added
            // in practice.
            while (b.Count % Alignment != 0) 
                b.Add((byte)0);
            return b;
        }
    }

    /// <summary>
    /// Two single bytes are followed by a BdAddr that is aligned to BdAddr.Alignment, and the whole
    /// block is padded to this type's Alignment.
    /// </summary>
    public class WptcPruModeTransition : IEncodable
    {
        /// <summary>
        /// Works out to the larger of 1 and BdAddr.Alignment.
        /// </summary>
        public static int Alignment {
            get {
                return Math.Max(Math.Max(Math.Max(1, 1), 1), BdAddr.Alignment);
            }
        }
        public byte Alert { get; private set; }
        public byte ModeTransition { get; private set; }
        public BdAddr Addr { get; private set; }
        
        public WptcPruModeTransition(byte alert, byte modeTransition, BdAddr addr) {
            Alert = alert;
            ModeTransition = modeTransition;
            Addr = addr;
        }
        
        public WptcPruModeTransition(byte[] data, ref int offset) {
            Alert = Utility.ReadUInt8(data, offset++);
            ModeTransition = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to a multiple of BdAddr.Alignment using (offset + A - 1) / A * A.
            // For example, with A = 4 an offset of 2 becomes 4, and with A = 1 the offset is
            // unchanged. The BdAddr constructor then advances offset past its own bytes.
            offset = (offset + BdAddr.Alignment - 1)/BdAddr.Alignment*BdAddr.Alignment;
            Addr = new BdAddr(data, ref offset);
        }
        
        public DataBlock Encode() {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(Alert);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(ModeTransition);
            // Zero bytes are added here until the nested address starts at a multiple of its
            // alignment within this block, matching the round-up in the decoding constructor.
            while (b.Count % BdAddr.Alignment != 0) 
                b.Add((byte)0);
            b.Add(Addr.Encode());
            // Pads the end of the block so its length is a multiple of the largest member
            // alignment.
            while (b.Count % Alignment != 0) 
                b.Add((byte)0);
            return b;
        }
    }

    /// <summary>
    /// Encodes to 16 bytes. Seven single bytes fill 0–6, one pad byte follows at 7, and four
    /// ushorts fill 8–15.
    /// </summary>
    public class WptcPruStatic : IEncodable
    {
        /// <summary>
        /// Evaluates to 2 because of the four ushort fields.
        /// </summary>
        public static int Alignment {
            get {
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1), 1), 1), 1), 2), 2), 2), 2);
            }
        }
        public byte DeltaR1ValuePresent { get; private set; }
        public byte ProtocolRevision { get; private set; }
        public byte PruCategory { get; private set; }
        public byte PruInformation { get; private set; }
        public byte HardwareRev { get; private set; }
        public byte FirmwareRev { get; private set; }
        public byte PrectMax { get; private set; }
        public ushort VrectMinStatic { get; private set; }
        public ushort VrectHighStatic { get; private set; }
        public ushort VrectSet { get; private set; }
        public ushort DeltaR1Value { get; private set; }
        /// <summary>
        /// Stores every value exactly as given. No field is checked against DeltaR1ValuePresent,
        /// and DeltaR1Value is encoded either way.
        /// </summary>
        public WptcPruStatic(byte deltaR1ValuePresent, byte protocolRevision, byte pruCategory, byte pruInformation, byte hardwareRev, byte firmwareRev, byte prectMax, ushort vrectMinStatic, ushort vrectHighStatic, ushort vrectSet, ushort deltaR1Value) {
            DeltaR1ValuePresent = deltaR1ValuePresent;
            ProtocolRevision = protocolRevision;
            PruCategory = pruCategory;
            PruInformation = pruInformation;
            HardwareRev = hardwareRev;
            FirmwareRev = firmwareRev;
            PrectMax = prectMax;
            VrectMinStatic = vrectMinStatic;
            VrectHighStatic = vrectHighStatic;
            VrectSet = vrectSet;
            DeltaR1Value = deltaR1Value;
        }
        
        public WptcPruStatic(byte[] data, ref int offset) {
            DeltaR1ValuePresent = Utility.ReadUInt8(data, offset++);
            ProtocolRevision = Utility.ReadUInt8(data, offset++);
            PruCategory = Utility.ReadUInt8(data, offset++);
            PruInformation = Utility.ReadUInt8(data, offset++);
            HardwareRev = Utility.ReadUInt8(data, offset++);
            FirmwareRev = Utility.ReadUInt8(data, offset++);
            PrectMax = Utility.ReadUInt8(data, offset++);
            // After the seven bytes the offset is 7, and this rounds it to 8 to skip the pad byte.
            // The round-ups that follow leave even offsets unchanged.
            offset = (offset+1)/2 * 2;
            VrectMinStatic = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            VrectHighStatic = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            VrectSet = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset+1)/2 * 2;
            DeltaR1Value = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
        
        public DataBlock Encode() {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(DeltaR1ValuePresent);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(ProtocolRevision);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PruCategory);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PruInformation);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(HardwareRev);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(FirmwareRev);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PrectMax);
            // This is the only place padding is added. The count 7 becomes 8 before
            // VrectMinStatic.
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectMinStatic);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectHighStatic);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(VrectSet);
            while (b.Count % 2 != 0) 
                b.Add((byte)0);
            b.Add(DeltaR1Value);
            // The block is 16 bytes, which is already even, so no trailing padding is added.
            while (b.Count % Alignment != 0) 
                b.Add((byte)0);
            return b;
        }
    }

    /// <summary>
    /// Nine single-byte fields are written and read in declaration order with no padding, so a
    /// record is always 9 bytes.
    /// </summary>
    public class WptcPtuStatic : IEncodable
    {
        /// <summary>
        /// Every field is one byte wide, so this is 1, and neither the per-field loops nor the
        /// trailing loop ever add a byte.
        /// </summary>
        public static int Alignment {
            get {
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1), 1), 1), 1), 1), 1);
            }
        }
        public byte OptionalFieldsValidity { get; private set; }
        public byte PtuPower { get; private set; }
        public byte PtuMaxSourceImpedance { get; private set; }
        public byte PtuMaxLoadResistance { get; private set; }
        public byte PtuClass { get; private set; }
        public byte HardwareRev { get; private set; }
        public byte FirmwareRev { get; private set; }
        public byte ProtocolRev { get; private set; }
        public byte PtuNumDevicesSupported { get; private set; }
        public WptcPtuStatic(byte optionalFieldsValidity, byte ptuPower, byte ptuMaxSourceImpedance, byte ptuMaxLoadResistance, byte ptuClass, byte hardwareRev, byte firmwareRev, byte protocolRev, byte ptuNumDevicesSupported) {
            OptionalFieldsValidity = optionalFieldsValidity;
            PtuPower = ptuPower;
            PtuMaxSourceImpedance = ptuMaxSourceImpedance;
            PtuMaxLoadResistance = ptuMaxLoadResistance;
            PtuClass = ptuClass;
            HardwareRev = hardwareRev;
            FirmwareRev = firmwareRev;
            ProtocolRev = protocolRev;
            PtuNumDevicesSupported = ptuNumDevicesSupported;
        }
        
        /// <summary>
        /// Advances offset by exactly 9, and no alignment round-up is needed because every field is
        /// one byte.
        /// </summary>
        public WptcPtuStatic(byte[] data, ref int offset) {
            OptionalFieldsValidity = Utility.ReadUInt8(data, offset++);
            PtuPower = Utility.ReadUInt8(data, offset++);
            PtuMaxSourceImpedance = Utility.ReadUInt8(data, offset++);
            PtuMaxLoadResistance = Utility.ReadUInt8(data, offset++);
            PtuClass = Utility.ReadUInt8(data, offset++);
            HardwareRev = Utility.ReadUInt8(data, offset++);
            FirmwareRev = Utility.ReadUInt8(data, offset++);
            ProtocolRev = Utility.ReadUInt8(data, offset++);
            PtuNumDevicesSupported = Utility.ReadUInt8(data, offset++);
        }
        
        public DataBlock Encode() {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(OptionalFieldsValidity);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PtuPower);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PtuMaxSourceImpedance);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PtuMaxLoadResistance);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PtuClass);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(HardwareRev);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(FirmwareRev);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(ProtocolRev);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(PtuNumDevicesSupported);
            while (b.Count % Alignment != 0) 
                b.Add((byte)0);
            return b;
        }
    }

    /// <summary>
    /// Encodes to two bytes, Operation then ReadCode. It has no decoding constructor and no
    /// trailing alignment pass.
    /// </summary>
    public class WptcReadCmd : IEncodable
    {
        public byte Operation { get; private set; }
        public byte ReadCode { get; private set; }
        public WptcReadCmd(byte operation, byte readCode) {
            Operation = operation;
            ReadCode = readCode;
        }
        
        public DataBlock Encode() {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(Operation);
            while (b.Count % 1 != 0) 
                b.Add((byte)0);
            b.Add(ReadCode);
            // The block is returned without any trailing padding, unlike the other Encode methods
            // here, so it is always 2 bytes long.
            return b;
        }
    }

    /// <summary>
    /// A decode-only record with one attribute byte followed by an aligned WptcValueIndTag. It does
    /// not implement IEncodable.
    /// </summary>
    public class WptcValueInd
    {
        public byte AttributeCode { get; private set; }
        public WptcValueIndTag Value { get; private set; }
        public WptcValueInd(byte[] data, ref int offset) {
            AttributeCode = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to a multiple of WptcValueIndTag.Alignment using the same formula
            // as the address alignment above. The tag's constructor then reads the value and
            // advances offset past it.
            offset = (offset + WptcValueIndTag.Alignment - 1)/WptcValueIndTag.Alignment*WptcValueIndTag.Alignment;
            Value = new WptcValueIndTag(data, ref offset);
        }
    }
}
