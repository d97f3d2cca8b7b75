using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Implementation of the 16 bit UUID list advertising data type
    /// </summary>
    public sealed class AdvertiseInfoUuid16List : AdvertiseInfo
    {
        private IList<Uuid> _UuidList;

        public IList<Uuid> UuidList
        {
            get { return _UuidList; }
            private set { _UuidList = value; }
        }

        public AdvertiseInfoUuid16List(AdvertiseInfoType type, IList<Uuid> list)
            : base(type, prepareData(list))
        {
            // Copies the caller's list, so later changes to it do not change UuidList.
            UuidList = new List<Uuid>(list);
        }

        public AdvertiseInfoUuid16List(AdvertiseInfoType type, byte[] data)
            : base(type, data)
        {
            UuidList = new List<Uuid>();
            // Each UUID takes 2 bytes. An odd trailing byte is ignored.
            for (int i = 0; i < (data.Length / 2); i++)
            {
                byte[] d = new byte[2];
                Array.Copy(data, i * 2, d, 0, 2);
                // The payload is little-endian. Reversing, for example, {0x0D, 0x18} gives the
                // big-endian bytes {0x18, 0x0D}.
                Array.Reverse(d); // Reverse from little to big endian
                UuidList.Add(new Uuid(d, Endianness.BigEndian));
            }
        }

        public AdvertiseInfoUuid16List(byte type, byte[] data)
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
                for (int i = 0; i < (Data.Length / 2); i++)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    // Printed as a number, so the little-endian bytes {0x0D, 0x18} show as 0x180D.
                    sb.AppendFormat("0x{0:X4}", DotNETLibrary.Utility.BufferAccess.ReadUInt16LittleEndian(Data, i * 2));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prepare the raw data for a 16 bit UUID list
        /// </summary>
        /// <returns>The raw data</returns>
        private static byte[] prepareData(IList<Uuid> list)
        {
            byte[] d = new byte[list.Count * 2];
            for (int i = 0; i < list.Count; i++)
            {
                // Throws for any UUID that is not 2 bytes long.
                if (list[i].Length != 2)
                    throw new Exception("UUID in this advertisement type must have 16 bit");
                Array.Copy(list[i].GetData(Endianness.LittleEndian), 0, d, i * 2, 2);
            }

            return d;
        }
    }
}
