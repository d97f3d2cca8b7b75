namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Notification or indication parameters; the layout mirrors ble_gatts_hvx_params_t.
    /// </summary>
    public class BleGattsHvxParams : IEncodable
    {
        public ushort Handle { get; set; }
        public Gatt.BleGattHvx Type { get; set; }
        public ushort Offset { get; set; }
        public byte[] Value { get; set; }

        /// <summary>
        /// ble_gatts_hvx_params_t
        /// </summary>
        public DataBlock Encode()
        {
            // Value must not be null, because its length is read here; the flag bytes that follow
            // mark the length and data pointers as present.
            return new DataBlock
                       {
                           Handle,
                           (byte) Type,
                           Offset,
                           (byte) 1, // p_data is not null
                           (ushort) Value.Length,
                           (byte) 1, // *p_data
                           Value
                       };
        }
    }
}
