/*
 * Holds a UUID as bytes in most-significant-first order, 2, 4 or 16 bytes long, or 6 when parsed
 * from a 12-digit or colon-separated string. The constructors normalise byte arrays, integers and
 * several text layouts into that order, and GetData hands out copies in either byte order.
 * Equality, hashing and the lower-case string form all derive from the stored bytes, and
 * ConvertTo128BitBluetoothUuid widens short UUIDs using the Bluetooth base value.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Core
{
    public sealed class Uuid
    {
        private byte[] _data;

        private byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// 2, 4 or 16, or 6 for the address-like string forms.
        /// </summary>
        public int Length
        {
            get { return Data.Length; }
        }

        #region Constructors

        /// <summary>
        /// Reverses little-endian input so the stored order is always most significant first; for
        /// example, {0x0d, 0x18} given as little-endian is stored as {0x18, 0x0d} and prints
        /// "180d".
        /// </summary>
        public Uuid(byte[] uuid, Endianness endianness = Endianness.BigEndian)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException("uuid");
            }

            if (uuid.Length != 2 && uuid.Length != 4 && uuid.Length != 16)
            {
                throw new ArgumentException("UUID must be an array of 2, 4 or 16 bytes", "uuid");
            }

            Data = new byte[uuid.Length];
            Array.Copy(uuid, Data, uuid.Length);

            if (endianness == Endianness.LittleEndian)
            {
                // Replaces the copy made above with a reversed copy of the input.
                Data = uuid.Reverse().ToArray();
            }
        }

        public Uuid(ushort uuid)
        {
            Data = new byte[2];
            BufferAccess.WriteUInt16BigEndian(uuid, Data, 0);
        }

        public Uuid(uint uuid)
        {
            Data = new byte[4];
            BufferAccess.WriteUInt32BigEndian(uuid, Data, 0);
        }

        public Uuid(ulong uuid)
        {
            Data = new byte[16];
            BufferAccess.WriteUInt64BigEndian(uuid, Data, 0);
        }

        /// <summary>
        /// Tries each text layout in turn and keeps the first whose byte count matches. The checks
        /// on the parsed length guard against text that BinaryString.GetBytes does not turn into
        /// the expected number of bytes. Input that matches no layout throws ArgumentException.
        /// </summary>
        public Uuid(string uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException("uuid");
            }

            // The full base form of a 16-bit SIG UUID is reduced to its four hex digits, so it is
            // stored as 2 bytes. For example, "0000180d-0000-1000-8000-00805f9b34fb" becomes
            // "180d". Hex digits match in either case, so the upper-case form reduces the same way.
            Regex bluetoothUuid1Regex = new Regex(@"0000([0-9a-fA-F]{4})-0000-1000-8000-00805f9b34fb", RegexOptions.IgnoreCase);
            // The pattern is not anchored, so it matches anywhere in the string and only the
            // captured four digits are kept.
            Match bluetoothUuid1Match = bluetoothUuid1Regex.Match(uuid);
            if (bluetoothUuid1Match.Success)
            {
                uuid = bluetoothUuid1Match.Groups[1].Value;
            }

            if (uuid.Length == 4)
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 2)
                {
                    Data = data;
                    return;
                }
            }

            if (uuid.Length == 8)
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 4)
                {
                    Data = data;
                    return;
                }
            }

            // Microsoft Display Format      eaf34806-5495-44e3-8dc5-21afbb80d9b1
            if (uuid.Length == 36 && uuid[8] == '-' && uuid[13] == '-' && uuid[18] == '-' && uuid[23] == '-')
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 16)
                {
                    Data = data;
                    return;
                }
            }

            // Bluetooth Display Format      b1d980bbaf21-c58d-e344-9554-0648f3ea
            if (uuid.Length == 36 && uuid[12] == '-' && uuid[17] == '-' && uuid[22] == '-' && uuid[27] == '-')
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 16)
                {
                    // Reversing puts this layout into the stored order: the example above,
                    // reversed byte by byte, gives eaf34806-5495-44e3-8dc5-21afbb80d9b1, the same
                    // bytes as the Microsoft example.
                    Array.Reverse(data);
                    Data = data;
                    return;
                }
            }

            if (uuid.Length == 32)
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 16)
                {
                    Data = data;
                    return;
                }
            }

            // 12 hex digits, like the colon-separated layout below, give a 6-byte value that
            // ToStringLower prints with colons.
            if (uuid.Length == 12)
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 6)
                {
                    Data = data;
                    return;
                }
            }

            if (uuid.Length == 17 && uuid[2] == ':' && uuid[5] == ':' && uuid[8] == ':' && uuid[11] == ':' &&
                uuid[14] == ':')
            {
                byte[] data = BinaryString.GetBytes(uuid);
                if (data.Length == 6)
                {
                    Data = data;
                    return;
                }
            }

            throw new ArgumentException("Format of UUID not supported");
        }

        #endregion

        #region Functions

        /// <summary>
        /// Only a 2-byte UUID qualifies, so the same value widened to 16 bytes returns false;
        /// 0x180d lies in 0x1800–0x18FF and returns true.
        /// </summary>
        public bool IsSigShortService()
        {
            if (Data.Length != 2)
            {
                return false;
            }

            UInt16 val = BufferAccess.ReadUInt16BigEndian(Data, 0);
            if (val >= 0x1800 && val <= 0x18ff)
            {
                return true;
            }

            return false;
        }

        public bool IsSigShortDeclaration()
        {
            if (Data.Length != 2)
            {
                return false;
            }

            UInt16 val = BufferAccess.ReadUInt16BigEndian(Data, 0);
            if (val >= 0x2800 && val <= 0x28ff)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, 0x2902 lies in 0x2900–0x29FF, so it returns true here and false from the
        /// two checks above, whose ranges do not overlap this one.
        /// </summary>
        public bool IsSigShortDescriptor()
        {
            if (Data.Length != 2)
            {
                return false;
            }

            UInt16 val = BufferAccess.ReadUInt16BigEndian(Data, 0);
            if (val >= 0x2900 && val <= 0x29ff)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Auxiliary Functions

        /// <summary>
        /// Always returns a fresh array, so callers cannot change the stored bytes; little-endian
        /// output is the stored order reversed.
        /// </summary>
        public byte[] GetData(Endianness endianness)
        {
            byte[] copyData = new byte[Length];
            if (endianness == Endianness.BigEndian)
            {
                Array.Copy(Data, copyData, copyData.Length);
            }
            else
            {
                Array.Copy(Data.Reverse().ToArray(), copyData, copyData.Length);
            }
            return copyData;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Compares lower-case string forms, which differ whenever the byte lengths differ, so 180d
        /// is not equal to its 128-bit widening. A string argument is parsed with the string
        /// constructor, and any exception from parsing yields false. For example, a 2-byte Uuid for
        /// 180d equals "0000180d-0000-1000-8000-00805f9b34fb" because the base form reduces to
        /// 180d.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(obj, this))
            {
                return true;
            }

            if (obj.GetType() == typeof (Uuid))
            {
                return ToString() == ((Uuid) obj).ToString();
            }
            else if (obj is string)
            {
                try
                {
                    return ToString() == new Uuid((string) obj).ToString();
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Combines the bytes as hash*397 XOR byte; {0x18, 0x0d} gives 24, then 24*397 = 9528, and
        /// 9528 XOR 13 = 9525. Instances that are equal under Equals have identical string forms
        /// and therefore identical bytes, so their hashes match.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            foreach (byte bin in Data)
            {
                hashCode = (hashCode*397) ^ bin;
            }
            return hashCode;
        }

        public override string ToString()
        {
            return ToStringLower();
        }

        public string ToStringUpper()
        {
            return ToStringLower().ToUpper();
        }

        /// <summary>
        /// Lengths other than 2, 4 and 6 are formatted as 16 bytes in the dashed 8-4-4-4-12 layout.
        /// </summary>
        public string ToStringLower()
        {
            if (Data.Length == 2)
            {
                return string.Format("{0:x2}{1:x2}", Data[0], Data[1]);
            }
            if (Data.Length == 4)
            {
                return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", Data[0], Data[1], Data[2], Data[3]);
            }
            if (Data.Length == 6)
            {
                return string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}", Data[0], Data[1], Data[2], Data[3],
                    Data[4], Data[5]);
            }

            return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}-{4:x2}{5:x2}-{6:x2}{7:x2}-{8:x2}{9:x2}-{10:x2}{11:x2}{12:x2}{13:x2}{14:x2}{15:x2}",
                Data[0], Data[1], Data[2], Data[3], Data[4], Data[5], Data[6], Data[7], Data[8], Data[9], Data[10],
                Data[11], Data[12], Data[13], Data[14], Data[15]);
        }

        #endregion

        #region Static Functions

        /// <summary>
        /// Copies 16-byte input; otherwise writes the short value over the Bluetooth base. Two
        /// bytes go to offsets 2–3, so 180d becomes 0000180d-0000-1000-8000-00805f9b34fb, and four
        /// bytes replace offsets 0–3. A 6-byte UUID throws.
        /// </summary>
        public static Uuid ConvertTo128BitBluetoothUuid(Uuid uuid)
        {
            if (uuid.Data.Length == 16)
            {
                return new Uuid(uuid.Data, Endianness.BigEndian);
            }
            if (uuid.Data.Length == 2)
            {
                byte[] finalUuid = BinaryString.GetBytes("0000000000001000800000805f9b34fb");
                Array.Copy(uuid.Data, 0, finalUuid, 2, 2);
                return new Uuid(finalUuid, Endianness.BigEndian);
            }
            if (uuid.Data.Length == 4)
            {
                byte[] finalUuid = BinaryString.GetBytes("0000000000001000800000805f9b34fb");
                Array.Copy(uuid.Data, 0, finalUuid, 0, 4);
                return new Uuid(finalUuid, Endianness.BigEndian);
            }

            throw new Exception("Given UUID can't be converted to a Bluetooth 128-Bit UUID");
        }

        #endregion

        #region Operators

        /// <summary>
        /// Handles reference equality and nulls before calling Equals, so two null operands compare
        /// equal and a single null operand compares unequal.
        /// </summary>
        public static bool operator ==(Uuid a, Uuid b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(Uuid a, Uuid b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Only a 2-byte UUID converts, read most significant byte first; any other length throws
        /// FormatException.
        /// </summary>
        public static explicit operator ushort(Uuid uuid)
        {
            if (uuid.Data.Length != 2)
            {
                throw new FormatException("UUID must be a 16Bit UUID");
            }

            return BufferAccess.ReadUInt16BigEndian(uuid.Data, 0);
        }

        public static explicit operator Uuid(ushort val)
        {
            return new Uuid(val);
        }

        #endregion
    }
}
