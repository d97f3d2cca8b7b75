using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Implementation of the 32 bit UUID list advertising data type
    /// </summary>
    public sealed class AdvertiseInfoUuid32List : AdvertiseInfo
    {
        private IList<Uuid> _UuidList;

        public IList<Uuid> UuidList
        {
            get { return _UuidList; }
            private set { _UuidList = value; }
        }

        public AdvertiseInfoUuid32List(AdvertiseInfoType type, IList<Uuid> list)
            : base(type, prepareData(list))
        {
            // Copies the caller's list, so later changes to it do not change UuidList.
            UuidList = new List<Uuid>(list);
        }

        public AdvertiseInfoUuid32List(AdvertiseInfoType type, byte[] data)
            : base(type, data)
        {
            UuidList = new List<Uuid>();
            // Each UUID takes 4 bytes. Trailing bytes that do not fill a whole UUID are ignored.
            for (int i = 0; i < (data.Length / 4); i++)
            {
                byte[] d = new byte[4];
                Array.Copy(data, i * 4, d, 0, 4);
                // The payload is little-endian, but Uuid is built from big-endian bytes, so each
                // 4-byte group is reversed first.
                Array.Reverse(d); // Reverse from little to big endian
                UuidList.Add(new Uuid(d, Endianness.BigEndian));
            }
        }

        public AdvertiseInfoUuid32List(byte type, byte[] data)
            : this((AdvertiseInfoType)type, data)
        {
        }

        /// <summary>
        /// Check if this advertising data contains the given UUID
        /// </summary>
        /// <returns>True, if the UUID is part of this advertising data</returns>
        public bool Contains(byte[] uuid)
        {
            // Returns false instead of throwing when the bytes cannot form a Uuid.
            try
            {
                return Contains(new Uuid(uuid, Endianness.BigEndian));
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Check if this advertising data contains the given UUID
        /// </summary>
        /// <returns>True, if the UUID is part of this advertising data</returns>
        public bool Contains(string uuid)
        {
            // Returns false when the string cannot be parsed as a Uuid.
            try
            {
                return Contains(new Uuid(uuid));
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Check if this advertising data contains the given UUID
        /// </summary>
        /// <returns>True, if the UUID is part of this advertising data</returns>
        public bool Contains(Uuid uuid)
        {
            // Uses Uuid's == operator for the comparison.
            return UuidList.Any((Uuid u) => uuid == u);
        }

        /// <summary>
        /// Textual representation
        /// </summary>
        public override string DataText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < (Data.Length / 4); i++)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    // Printed as a number, so the little-endian bytes {0x78, 0x56, 0x34, 0x12}
                    // show as 0x12345678.
                    sb.AppendFormat("0x{0:X8}", DotNETLibrary.Utility.BufferAccess.ReadUInt32LittleEndian(Data, i * 4));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prepare the raw data for a 32 bit UUID list
        /// </summary>
        /// <returns>The raw data</returns>
        private static byte[] prepareData(IList<Uuid> list)
        {
            byte[] d = new byte[list.Count * 4];
            for (int i = 0; i < list.Count; i++)
            {
                // Throws for any UUID that is not 4 bytes long.
                if (list[i].Length != 4)
                    throw new Exception("UUID in this advertisement type must have 32 bit");
                Array.Copy(list[i].GetData(Endianness.LittleEndian), 0, d, i * 4, 4);
            }

            return d;
        }
    }
}
