using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Adapter
{
    // ##### SHORT DESCRIPTION ####
    // The DeviceRecord covers all (security/bond relevant) data that is needed to
    // securley reconnect to a already bonded remote device.
    // It covers Ltk, Ediv, Rand and the bounded remote address.
    // All data is created while the bonding procedure and added to the 
    // DeviceDatabase. The DeviceDatabase itself is queried when reconnecting to a 
    // remote device using the PeerAddress.
    // The following data are provided by this DeviceRecord:
    // - Ltk, Ediv, Rand
    // - bounded remote address
    public class DeviceRecord : IDeviceRecord
    {
        private BluetoothAddress _address;
        public BluetoothAddress Address
        {
            get
            {
                return _address;
            }
            protected set
            {
                _address = value;
            }
        }

        public virtual bool Mitm
        {
            get
            {
                return (LocalEncKey != null) && (LocalEncKey.EncInfo.Auth);
            }
        }

        public virtual bool Lesc
        {
            get
            {
                return (LocalEncKey != null) && (LocalEncKey.EncInfo.Lesc);
            }
        }

        public virtual int KeySize
        {
            get
            {
                if (LocalEncKey == null)
                {
                    return 0;
                }
                return LocalEncKey.EncInfo.LongTermKey.Length;
            }
        }

        /// <summary>
        /// DeviceName is never set by the database or the folder storage, and it is not stored in
        /// record files, so a loaded record shows "(no name)" until something else sets it.
        /// </summary>
        public virtual string Title
        {
            get
            {
                if (!string.IsNullOrEmpty(_deviceName))
                {
                    return _deviceName;
                }

                return "(no name)";
            }
        }

        public virtual string Details
        {
            get
            {
                return "Mitm:" + Mitm + " Lesc:" + Lesc + " Keysize:" + KeySize;
            }
        }

        private EncKey _localEncKey;
        public EncKey LocalEncKey
        {
            get
            {
                return _localEncKey;
            }
            protected set
            {
                _localEncKey = value;
            }
        }

        private EncKey _peerEncKey;
        public EncKey PeerEncKey
        {
            get
            {
                return _peerEncKey;
            }
            protected set
            {
                _peerEncKey = value;
            }
        }

        private IdKey _peerIdKey;
        public IdKey PeerIdKey
        {
            get
            {
                return _peerIdKey;
            }
            protected set
            {
                _peerIdKey = value;
            }
        }

        private string _recordFilePath;
        internal string RecordFilePath
        {
            get
            {
                return _recordFilePath;
            }
            set
            {
                _recordFilePath = value;
            }
        }

        private string _deviceName;
        internal string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }

        public DeviceRecord(BluetoothAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            this.Address = address;
            this.PeerIdKey = peerIdKey;
            this.PeerEncKey = peerEncKey;
            this.LocalEncKey = localEncKey;
        }

        /// <summary>
        /// Replaces all four values, including with null; Address is the connection address and may
        /// differ from the identity address that Search matches.
        /// </summary>
        public void Update(BluetoothAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            this.Address = address;
            this.PeerIdKey = peerIdKey;
            this.PeerEncKey = peerEncKey;
            this.LocalEncKey = localEncKey;
        }
    }
}
