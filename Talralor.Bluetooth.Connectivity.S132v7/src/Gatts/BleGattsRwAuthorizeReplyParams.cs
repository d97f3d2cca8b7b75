namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Authorization reply; only the block that matches Type is encoded after the type byte.
    /// </summary>
    public class BleGattsRwAuthorizeReplyParams : IEncodable
    {
        public BleGattsAuthorizeType Type { get; set; }
        public BleGattsAuthorizeParams Read { get; set; }
        public BleGattsAuthorizeParams Write { get; set; }

        public DataBlock Encode()
        {
            var params0 = new DataBlock();
            params0.Add((byte)Type);
            // Any other type sends just the type byte.
            switch (Type)
            {
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_READ:
                    params0.Add(Read);
                    break;
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_WRITE:
                    params0.Add(Write);
                    break;
            }
            return params0;
        }
    }
}
