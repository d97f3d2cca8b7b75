using Talralor.DotNETLibrary.Utility;
using System;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Implementation of the manufacturer specific data advertising data type
    /// </summary>
    public sealed class AdvertiseInfoManufacturerSpecificData : AdvertiseInfo
    {
        /// <summary>
        /// Payload layout is a 2-byte little-endian company identifier followed by the company
        /// data.
        /// </summary>
        private UInt16 _CompanyIdentifier;
        private byte[] _CompanyData;

        /// <summary>
        /// The company identifier for the manufacturer specific data type
        /// </summary>
        public UInt16 CompanyIdentifier
        {
            get { return _CompanyIdentifier; }
            private set { _CompanyIdentifier = value; }
        }

        /// <summary>
        /// The company data for the manufacturer specific data type
        /// </summary>
        public byte[] CompanyData
        {
            get { return _CompanyData; }
            private set { _CompanyData = value; }
        }

        public AdvertiseInfoManufacturerSpecificData(AdvertiseInfoType type, byte[] data)
            : base(type, data)
        {
            // A payload shorter than 2 bytes cannot hold the identifier. The ArgumentException is
            // caught and logged by the AdvertiseInfoList decoder.
            if (data == null || data.Length < 2)
                throw new ArgumentException("Data for manufacturer specific data advertisement info must have a length of at least 2");

            CompanyIdentifier = BufferAccess.ReadUInt16LittleEndian(Data, 0);
            // The company data is everything after the identifier. It may be empty.
            CompanyData = new byte[data.Length - 2];
            Array.Copy(data, 2, CompanyData, 0, data.Length - 2);
        }

        public AdvertiseInfoManufacturerSpecificData(AdvertiseInfoType type, UInt16 companyIdentifier, byte[] companyData)
            : base(type, prepareData(companyIdentifier, companyData))
        {
            CompanyIdentifier = companyIdentifier;
            // Stores a copy, so later changes to the caller's array do not change CompanyData.
            CompanyData = new byte[companyData.Length];
            Array.Copy(companyData, 0, CompanyData, 0, companyData.Length);
        }

        public AdvertiseInfoManufacturerSpecificData(byte type, byte[] data)
            : this((AdvertiseInfoType)type, data)
        {
        }

        /// <summary>
        /// Textual representation of the data contents
        /// </summary>
        public override string DataText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Company Identifier: 0x{0:X4}", CompanyIdentifier);
                sb.Append(", ");
                // An empty company data array is shown as "-".
                sb.AppendFormat("Data: 0x{0}", CompanyData.Length > 0 ? BinaryString.ToString(CompanyData) : "-");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prepare the raw data consisting of the company identifier and the company data
        /// </summary>
        /// <returns>The raw data</returns>
        private static byte[] prepareData(UInt16 companyIdentifier, byte[] companyData)
        {
            // Example: identifier 0x1234 with data {0xAA} gives {0x34, 0x12, 0xAA}.
            byte[] data = new byte[2 + companyData.Length];
            BufferAccess.WriteUInt16LittleEndian(companyIdentifier, data, 0);
            Array.Copy(companyData, 0, data, 2, companyData.Length);
            return data;
        }
    }
}
