/*
 * Decodes the fixed 8-byte local version information reply into properties. All parsing happens in
 * the constructor, which validates the buffer and then reads each field at a fixed position. The
 * private setters mean values never change after construction.
 */
using System;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class LocalVersionInformation : ILocalVersionInformation
    {
        HciVersion mHciVersion;
        public HciVersion HciVersion
        {
            get
            {
                return this.mHciVersion;
            }
            private set
            {
                mHciVersion = value;
            }
        }

        ushort mHciRevision;
        public ushort HciRevision
        {
            get
            {
                return this.mHciRevision;
            }
            private set
            {
                mHciRevision = value;
            }
        }

        LinkManagerVersion mLmpVersion;
        public LinkManagerVersion LmpVersion
        {
            get
            {
                return this.mLmpVersion;
            }
            private set
            {
                mLmpVersion = value;
            }
        }

        ushort mLmpSubversion;
        public ushort LmpSubversion
        {
            get
            {
                return this.mLmpSubversion;
            }
            private set
            {
                mLmpSubversion = value;
            }
        }

        ushort mManufacturerCode;
        public ushort ManufacturerCode
        {
            get
            {
                return this.mManufacturerCode;
            }
            private set
            {
                mManufacturerCode = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the LocalVersionInformation class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        internal LocalVersionInformation(Byte[] data)
        {
            // The checks come first, so a short or long buffer throws an argument exception rather
            // than an index error or a silently ignored tail.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length != 8)
            {
                throw new ArgumentException("Data is expected to be 8 bytes long", "data");
            }
            // Layout: byte 0 is the HCI version, bytes 1-2 the revision, byte 3 the LMP version,
            // bytes 4-5 the manufacturer code and bytes 6-7 the LMP subversion. Multi-byte fields
            // are little-endian, so bytes 0x34 0x12 at positions 1 and 2 give HciRevision 0x1234.
            this.HciVersion = (HciVersion) data[0];
            this.HciRevision = BufferAccess.ReadUInt16LittleEndian(data, 1);
            this.LmpVersion = (LinkManagerVersion)data[3];
            // The manufacturer code precedes the subversion in the buffer, although the properties
            // are declared the other way round.
            this.ManufacturerCode = BufferAccess.ReadUInt16LittleEndian(data, 4);
            this.LmpSubversion = BufferAccess.ReadUInt16LittleEndian(data, 6);
        }
    }
}
