using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Implementation of the 128 bit UUID list advertising data type
    /// </summary>
    public sealed class AdvertiseInfoUuid128List : AdvertiseInfo
    {
        private IList<Uuid> _UuidList;

        public IList<Uuid> UuidList
        {
            get { return _UuidList; }
            private set { _UuidList = value; }
        }

        public AdvertiseInfoUuid128List(AdvertiseInfoType type, IList<Uuid> list)
            : base(type, prepareData(list))
        {
            // Copies the caller's list, so later changes to it do not change UuidList.
            UuidList = new List<Uuid>(list);
        }

        public AdvertiseInfoUuid128List(AdvertiseInfoType type, byte[] data)
            : base(type, data)
        {
            UuidList = new List<Uuid>();
            // Each UUID takes 16 bytes. Trailing bytes that do not fill a whole UUID are ignored.
            for (int i = 0; i < (data.Length / 16); i++)
            {
                byte[] d = new byte[16];
                Array.Copy(data, i * 16, d, 0, 16);
                // The payload is little-endian, but Uuid is built from big-endian bytes, so each
                // 16-byte group is reversed first.
                Array.Reverse(d); // Reverse from little to big endian
                UuidList.Add(new Uuid(d, Endianness.BigEndian));
            }
        }

        public AdvertiseInfoUuid128List(byte type, byte[] data)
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
            // Uses Uuid's == operator, so UUIDs of different sizes only match if that operator
            // treats them as equal.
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
                for (int i = 0; i < (Data.Length / 16); i++)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    // Bytes are printed in payload order, which is little-endian.
                    sb.AppendFormat("0x{0}", DotNETLibrary.Utility.BinaryString.ToString(Data, i * 16, 16));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prepare the raw data for a 128 bit UUID list
        /// </summary>
        /// <returns>The raw data</returns>
        private static byte[] prepareData(IList<Uuid> list)
        {
            byte[] d = new byte[list.Count * 16];
            for (int i = 0; i < list.Count; i++)
            {
                // Throws for any UUID that is not 16 bytes long. Nothing is built in that case.
                if (list[i].Length != 16)
                    throw new Exception("UUID in this advertisement type must have 128 bit");
                Array.Copy(list[i].GetData(Endianness.LittleEndian), 0, d, i * 16, 16);
            }

            return d;
        }
    }
}
