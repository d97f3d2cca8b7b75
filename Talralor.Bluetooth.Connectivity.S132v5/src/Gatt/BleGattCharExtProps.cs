using System;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    /// <summary>
    /// Contains all extended properties of the characteristic.
    /// </summary>
    public class BleGattCharExtProps : IEncodable
    {
        /// <summary>
        /// Attribute reliably written.
        /// </summary>
        public bool ReliableWrite
        {
            get;
            set;
        }

        /// <summary>
        /// Writing auxiliary information.
        /// </summary>
        public bool WriteAux
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BleGattCharExtProps()
        {
            ReliableWrite = false;
            WriteAux = false;
        }

        /// <summary>
        /// Encodes the extended properties into a C structure.
        /// </summary>
        /// <returns>the data block with the C structure.</returns>
        public DataBlock Encode()
        {
            // Bit 0 holds ReliableWrite and bit 1 holds WriteAux. With both set the byte is 0x03,
            // and with neither it is 0x00.
            byte b = 0x00;
            if (ReliableWrite)
                b = (byte)(b | 0x01);
            if (WriteAux)
                b = (byte)(b | 0x02);
            // The C structure is a single byte, so the block always holds exactly one element.
            return new DataBlock()
            {
                b
            };
        }
    }
}
