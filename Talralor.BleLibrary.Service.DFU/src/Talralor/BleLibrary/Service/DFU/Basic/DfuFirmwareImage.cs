/*
 * Parses Intel HEX text into one contiguous firmware image. Each text line becomes a
 * checksum-verified HexRecord. ParseBoundaries scans the records for the lowest and highest data
 * address, and ParseData then copies each record into a 0xFF-filled buffer at its offset from that
 * start. Both passes rebuild the upper address bits from extended address records in the same way,
 * so they agree on where each record lands. The resulting start address then decides the image
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Service.DFU.Basic
{

    public class DfuFirmwareImage

    {

        private DfuFirmwareImageType _type;

        private byte[] _data;

        private uint _address;

        private uint _size;



        public DfuFirmwareImageType Type

        {

            get => _type;

            private set => _type = value;

        }



        public byte[] Data

        {

            get => _data;

            private set => _data = value;

        }



        public uint Address

        {

            get => _address;

            private set => _address = value;

        }



        public uint Size

        {

            get => _size;

            private set => _size = value;

        }



        public DfuFirmwareImage(byte[] data)

        {

            // Splitting on both \r and \n with empty entries removed accepts LF and CRLF endings
            // and drops blank lines, so every line that reaches HexRecord has at least one
            // character.
            var lines = Encoding.UTF8.GetString(data, 0, data.Length)

                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)

                .Select(line => new HexRecord(line))

                .ToList();



            // ParseBoundaries must come first, because ParseData sizes its buffer from Size and
            // places records relative to Address.
            ParseBoundaries(lines);

            ParseData(lines);



            // The image type follows from the start address: 0 gives Softdevice, 0x00000001
            // through 0x00030000 inclusive gives Application, and anything higher gives
            // Bootloader; for example, an image starting at 0x00031000 is a Bootloader.
            if (Address == 0x00000000)

            {

                Type = DfuFirmwareImageType.Softdevice;

            }

            else if (Address <= 0x00030000)

            {

                Type = DfuFirmwareImageType.Application;

            }

            else

            {

                Type = DfuFirmwareImageType.Bootloader;

            }

        }



        private void ParseBoundaries(IEnumerable<HexRecord> lines)

        {

            uint min = uint.MaxValue;

            uint max = 0;



            uint extendedSegmentAddress = 0;

            foreach (var line in lines)

            {

                switch (line.Type)

                {

                    case HexRecord.RecordType.Data2:

                        // A record's absolute range is the base plus its 16-bit offset; a 16-byte
                        // record at offset 0x0100 under base 0x00010000 spans 0x00010100 to
                        // 0x0001010F.
                        var startAddress = extendedSegmentAddress + line.Offset;

                        var endAddress = (uint)(startAddress + line.DataLength - 1);

                        // Records ending above 0x0007FFFF are left out of the bounds, and
                        // ParseData then skips them because they fall outside the computed range.
                        if (endAddress <= 0x0007FFFF)

                        {

                            min = Math.Min(min, startAddress);

                            max = Math.Max(max, endAddress);

                        }

                        break;

                    // Both kinds of extended record set the same base; HexRecord has already
                    // scaled the value, so here it is only stored.
                    case HexRecord.RecordType.ExtendedSegmentAddress:

                        extendedSegmentAddress = line.Address2;

                        break;

                    case HexRecord.RecordType.ExtendedLinearAddress:

                        extendedSegmentAddress = line.Address2;

                        break;

                    case HexRecord.RecordType.EndOfFile:
                    case HexRecord.RecordType.StartSegmentAddress:
                    case HexRecord.RecordType.StartLinearAddress:

                        break;

                    default:

                        throw new ArgumentOutOfRangeException();

                }

            }



            Address = min;

            // Size counts both end bytes: records covering 0x1000–0x100F and 0x1020–0x102F give
            // Address 0x1000 and Size 0x30, which includes the 16-byte gap.
            Size = max - min + 1;

        }



        private void ParseData(IEnumerable<HexRecord> lines)

        {

            uint extendedSegmentAddress = 0;



            // Because of this prefill, any address in the range that no record covers reads as
            // 0xFF.
            Data = new byte[Size];

            for (var i = 0; i < Size; i++)

            {

                Data[i] = 0xFF;

            }



            foreach (var line in lines)

            {

                switch (line.Type)

                {

                    case HexRecord.RecordType.Data2:

                        var startAddress = extendedSegmentAddress + line.Offset;

                        var endAddress = (uint)(startAddress + line.DataLength - 1);

                        // This keeps only records lying wholly between Address and the highest
                        // address ParseBoundaries found, which are the same records it counted.
                        if (startAddress >= Address && endAddress < Address + Size)

                        {

                            Array.Copy(line.Data, 0, Data, (int)(startAddress - Address), line.DataLength);

                        }

                        break;

                    case HexRecord.RecordType.ExtendedSegmentAddress:

                        extendedSegmentAddress = line.Address2;

                        break;

                    case HexRecord.RecordType.ExtendedLinearAddress:

                        extendedSegmentAddress = line.Address2;

                        break;

                    case HexRecord.RecordType.EndOfFile:
                    case HexRecord.RecordType.StartSegmentAddress:
                    case HexRecord.RecordType.StartLinearAddress:

                        break;

                    default:

                        throw new ArgumentOutOfRangeException();

                }

            }

        }



        /// <summary>
        /// One parsed Intel HEX line: the constructor checks the leading colon, the length and the
        /// checksum, then reads the length, big-endian offset and record type. It keeps the payload
        /// for data records and a scaled base for extended address records.
        /// </summary>
        internal sealed class HexRecord

        {

            internal int DataLength { get; private set; }

            internal RecordType Type { get; private set; }

            internal ushort Offset { get; private set; }

            internal uint Address2 { get; private set; }

            internal byte[] Data { get; private set; }



            internal HexRecord(string line)

            {

                if (line[0] != ':')

                {

                    throw new Exception("line start != ':'");

                }



                // The code below reads bytes[0] as the data length, bytes 1–2 as the offset,
                // bytes[3] as the record type, the bytes from index 4 as the payload and the last
                // byte as the checksum, so five bytes is the shortest record accepted.
                var bytes = BinaryString.GetBytes(line);

                if (bytes.Length < 5)

                {

                    throw new Exception("line is too short");

                }



                byte checksum = 0;

                for (var i = 0; i < bytes.Length - 1; i++)

                {

                    checksum += bytes[i];

                }

                // The checksum is the two's complement of the low byte of the sum of all other
                // bytes: for 02 00 00 04 00 01 the sum is 0x07, inverted 0xF8, plus one 0xF9,
                // which must equal the final byte.
                checksum = (byte)((checksum ^ 0xFF) + 1);

                if (checksum != bytes[bytes.Length - 1])

                {

                    throw new Exception("invalid checksum");

                }



                DataLength = bytes[0];

                Offset = BufferAccess.ReadUInt16BigEndian(bytes, 1);



                switch (bytes[3])

                {

                    case 0:

                        Type = RecordType.Data2;

                        Data = new byte[DataLength];

                        for (var i = 0; i < DataLength; i++)

                        {

                            Data[i] = bytes[4 + i];

                        }

                        break;

                    case 1:

                        Type = RecordType.EndOfFile;

                        break;

                    case 2:

                        Type = RecordType.ExtendedSegmentAddress;

                        // The segment base is the 16-bit value times 16, so 0x1000 gives
                        // 0x00010000.
                        Address2 = BufferAccess.ReadUInt16BigEndian(bytes, 4) * 16u;

                        break;

                    case 3:

                        Type = RecordType.StartSegmentAddress;

                        break;

                    case 4:

                        Type = RecordType.ExtendedLinearAddress;

                        // The linear base is the 16-bit value shifted into the upper half, so
                        // 0x0001 gives 0x00010000.
                        Address2 = (uint)BufferAccess.ReadUInt16BigEndian(bytes, 4) << 16;

                        break;

                    case 5:

                        Type = RecordType.StartLinearAddress;

                        break;

                    default:

                        throw new Exception("Unknown record type");

                }

            }



            internal enum RecordType

            {

                Data2 = 0,

                EndOfFile = 1,

                ExtendedSegmentAddress = 2,

                StartSegmentAddress = 3,

                ExtendedLinearAddress = 4,

                StartLinearAddress = 5

            }

        }

    }

}
