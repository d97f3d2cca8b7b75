using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.DotNETLibrary.Utility;
using System;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// L2CAP channel receive characteristics.
    /// </summary>
    public class BleL2capChRxParams : IEncodable
    {
        /// <summary>
        /// Local receive MTU size in bytes.
        /// </summary>
        public ushort RxMtu
        {
            get;
            set;
        }

        /// <summary>
        /// Local receive MPS in bytes.
        /// </summary>
        public ushort RxMps
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BleL2capChRxParams()
        {
            // The defaults of 23 bytes are the smallest MTU and MPS that an LE credit-based
            // channel allows.
            RxMtu = 23;
            RxMps = 23;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rxMtu">Local receive MTU size in bytes.</param>
        /// <param name="rxMps">Local receive MPS in bytes.</param>
        public BleL2capChRxParams(ushort rxMtu, ushort rxMps)
        {
            RxMtu = rxMtu;
            RxMps = rxMps;
        }

        /// <summary>
        /// Encodes the parameters into a C structure.
        /// </summary>
        /// <returns>C structure with parameters.</returns>
        public DataBlock Encode()
        {
            // The field order must match the C structure: MTU, then MPS, then a fixed ushort 124
            // and a 4-byte uint 1. Neither fixed value is exposed as a property.
            return new DataBlock()
            {
                RxMtu,
                RxMps,
                (ushort)124,
                1u
            };
        }

        ///<inheritdoc/>
        public override Boolean Equals(Object obj)
        {
            // The types must match exactly, so a subclass instance never equals this class.
            if (obj == null || obj.GetType() != typeof(BleL2capChRxParams))
                return false;
            BleL2capChRxParams other = (BleL2capChRxParams)obj;
            return (RxMtu == other.RxMtu && RxMps == other.RxMps);
        }

        ///<inheritdoc/>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal objects hash alike. For example, MTU 23
            // and MPS 23 give (13*7+23)*7+23 = 821.
            int hash = 13;
            hash = (hash * 7) + RxMtu;
            hash = (hash * 7) + RxMps;
            return hash;
        }

        ///<inheritdoc/>
        public override String ToString()
        {
            return String.Format($"MTU:{RxMtu} MPS:{RxMps}");
        }
    }
}
