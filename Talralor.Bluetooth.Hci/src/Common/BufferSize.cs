using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Buffer size settings.
    /// </summary>
    public class BufferSize : IBufferSize
    {
        /// <summary>
        /// Size of data packets sent from the host to the controller.
        /// </summary>
        public ushort AclDataPacketLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Size of data packets sent from the host to the controller.
        /// </summary>
        public byte SynchronousDataPacketLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Total number of packets that the controller can buffer.
        /// </summary>
        public ushort TotalNumAclDataPackets
        {
            get;
            private set;
        }

        /// <summary>
        /// Total number of packets that the controller can buffer.
        /// </summary>
        public ushort TotalNumSynchronousDataPackets
        {
            get;
            private set;
        }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="data">Data received from the controller</param>
        /// <exception cref="System.ArgumentNullException">Data is null</exception>
        /// <exception cref="System.ArgumentException">Data with unexpected length</exception>
        internal BufferSize(byte[] data)
        {
            if(data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // Three bytes give a 16-bit ACL length and an 8-bit ACL packet count, for example 1B
            // 00 04 means 27-byte packets and 4 packets; synchronous values are set to zero.
            if (data.Length == 3) //v4.0
            {
                AclDataPacketLength = BufferAccess.ReadUInt16LittleEndian(data, 0);
                SynchronousDataPacketLength = 0;
                TotalNumAclDataPackets = data[2];
                TotalNumSynchronousDataPackets = 0;
                return;
            }
            else if (data.Length == 7) //Spec version 4.1 or later
            {
                AclDataPacketLength = BufferAccess.ReadUInt16LittleEndian(data, 0);
                SynchronousDataPacketLength = (byte)data[2];
                TotalNumAclDataPackets = BufferAccess.ReadUInt16LittleEndian(data, 3);
                TotalNumSynchronousDataPackets = BufferAccess.ReadUInt16LittleEndian(data, 5);
                return;
            }
            // Any length other than 3 or 7 is rejected, including an empty array.
            throw new System.ArgumentException("Data with unexpected length", "data");
        }
    }
}
