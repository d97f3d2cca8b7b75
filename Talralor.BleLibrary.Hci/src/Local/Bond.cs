using Talralor.BleLibrary.Local;
using Talralor.Bluetooth.Core.Smp;
using BleAddress = Talralor.BleLibrary.Remote.BluetoothAddress;

namespace Talralor.BleLibrary.Hci.Local
{
    /// <summary>
    /// The keys of one bonded peripheral: this side's and the peer's encryption keys and the
    /// peer's identity key.
    /// </summary>
    public class Bond : IBond
    {
        public bool Mitm => LocalEncKey != null && LocalEncKey.EncInfo.Auth;
        public bool Lesc => LocalEncKey != null && LocalEncKey.EncInfo.Lesc;
        public int KeySize => LocalEncKey != null ? LocalEncKey.EncInfo.LongTermKey.Length : 0;
        public string Title => Address.ToString();
        public string Details => string.Format("Mitm:{0} Lesc:{1} Keysize:{2}", Mitm, Lesc, KeySize);

        public BleAddress Address { get; }
        public EncKey LocalEncKey { get; }
        public EncKey PeerEncKey { get; }
        public IdKey PeerIdKey { get; }

        internal Bond(BleAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            Address = address;
            LocalEncKey = localEncKey;
            PeerEncKey = peerEncKey;
            PeerIdKey = peerIdKey;
        }
    }
}
