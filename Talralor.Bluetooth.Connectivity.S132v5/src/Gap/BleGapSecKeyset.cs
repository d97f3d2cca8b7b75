namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// The keys of one side: encryption key, identity key, signing key and LESC public key, each
    /// preceded by a presence byte (1 present, 0 absent).
    /// </summary>
    public class BleGapSecKeys : IEncodable
    {
        public BleGapEncKey EncKey { get; set; }
        public BleGapIdKey IdKey { get; set; }
        public BleGapSignInfo SignKey { get; set; }
        public BleGapLescP256Pk Pk { get; set; }

        public BleGapSecKeys()
        {
        }

        public BleGapSecKeys(byte[] data, ref int offset)
        {
            if (data[offset++] == 1)
            {
                EncKey = new BleGapEncKey(data, ref offset);
            }
            if (data[offset++] == 1)
            {
                IdKey = new BleGapIdKey(data, ref offset);
            }
            if (data[offset++] == 1)
            {
                SignKey = new BleGapSignInfo(data, ref offset);
            }
            if (data[offset++] == 1)
            {
                Pk = new BleGapLescP256Pk(data, ref offset);
            }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            block.AddConditional(EncKey);
            block.AddConditional(IdKey);
            block.AddConditional(SignKey);
            block.AddConditional(Pk);
            return block;
        }
    }

    /// <summary>
    /// Own keys, then the peer's keys; the softdevice fills the peer's during bonding and reports
    /// them in BLE_GAP_EVT_AUTH_STATUS.
    /// </summary>
    public class BleGapSecKeyset : IEncodable
    {
        public BleGapSecKeys KeysOwn { get; set; }
        public BleGapSecKeys KeysPeer { get; set; }

        public BleGapSecKeyset()
        {
            KeysOwn = new BleGapSecKeys();
            KeysPeer = new BleGapSecKeys();
        }

        public BleGapSecKeyset(byte[] data, ref int offset)
        {
            KeysOwn = new BleGapSecKeys(data, ref offset);
            KeysPeer = new BleGapSecKeys(data, ref offset);
        }

        public DataBlock Encode()
        {
            return new DataBlock { KeysOwn, KeysPeer };
        }
    }
}
