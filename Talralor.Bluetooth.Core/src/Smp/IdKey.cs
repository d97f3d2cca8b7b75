using System;
using System.Text;

namespace Talralor.Bluetooth.Core.Smp
{
    /// <summary>
    /// Pairs an identity address with an IRK. None of the constructors leaves either one null.
    /// </summary>
    public class IdKey
    {
        private BluetoothAddress _idAddrInfo;

        /// <summary>
        /// Identity address information (optional). If present, the Address Type and the Address shall be exchanged. 
        /// If not present, the Address Type and the Address values shall be set to zero. The identity address may be
        /// the public address or a random static device address. The Identity Address Type parameter indicates the 
        /// address type. The Address Type is used to indicate whether or not the public or random address type is 
        /// used. If Identity Address Type is zero (Public Device Address), then the Address parameter is a 
        /// 48-bit IEEE assigned public address. If Identity Address Type is 0x01 (Random Device Address), then the 
        /// Address parameter shall be the BD_ADDR that was distributed by the slave. Identity Address Type = 0x02 to 
        /// 0xFF = Reserved for future use.
        /// </summary>
        public BluetoothAddress IdAddrInfo
        {
            get { return _idAddrInfo; }
            private set { _idAddrInfo = value; }
        }

        private Irk _idInfo;

        /// <summary>
        /// Identity information (optional). The Identity Resolving Key (which is the IRK) for resolving random
        /// addresses. The Master shall generate a fresh IRK using the Random Address Change event. If the IRK is 
        /// zero, then the device uses its public address as the identity address. The bits of the Key shall be ordered 
        /// such that the key's least significant bit is in the least significant bit of the 128 bit Key field.
        /// </summary>
        public Irk IdInfo
        {
            get { return _idInfo; }
            private set { _idInfo = value; }
        }

        #region Constructors

        public IdKey()
        {
            // The default uses a public address with zero bytes and a zero IRK, matching the
            // not-present values in the summaries below.
            IdAddrInfo = new BluetoothAddress(BluetoothAddressType.Public, new byte[6], Endianness.LittleEndian);
            IdInfo = new Irk();
        }

        /// <summary>
        /// Builds a new address object and a new Irk instead of sharing the instances held by
        /// source.
        /// </summary>
        public IdKey(IdKey source)
        {
            IdAddrInfo = new BluetoothAddress(source.IdAddrInfo.Type, source.IdAddrInfo.GetAddress(Endianness.LittleEndian),
                Endianness.LittleEndian);
            IdInfo = new Irk(source.IdInfo);
        }

        /// <summary>
        /// Stores the given instances without copying them, so later changes made through the
        /// caller's references show here.
        /// </summary>
        public IdKey(BluetoothAddress idAddrInfo, Irk idInfo)
        {
            if (idAddrInfo == null)
            {
                throw new ArgumentNullException("idAddrInfo");
            }

            if (idInfo == null)
            {
                throw new ArgumentNullException("idInfo");
            }

            IdAddrInfo = idAddrInfo;
            IdInfo = idInfo;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Output looks like "Address:&lt;address&gt; IRK:0x&lt;hex&gt;". The space is added only
        /// when both parts are present.
        /// </summary>
        public override string ToString()
        {
            var string2 = new StringBuilder();
            if (IdAddrInfo != null)
            {
                string2.AppendFormat("Address:{0}", IdAddrInfo);
            }
            if (IdInfo != null)
            {
                if (string2.Length > 0)
                {
                    string2.Append(" ");
                }
                string2.AppendFormat("IRK:{0}", IdInfo);
            }
            return string2.ToString();
        }

        #endregion
    }
}
