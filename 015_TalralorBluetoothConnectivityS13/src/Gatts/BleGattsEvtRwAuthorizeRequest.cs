namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Authorization request for a read or a write; the type byte decides which of Read or Write is
    /// filled, and the other stays null.
    /// </summary>
    public class BleGattsEvtRwAuthorizeRequest : BleGattsEvt
    {
        public BleGattsAuthorizeType Type { get; set; }
        public BleGattsEvtRead Read { get; private set; }
        public BleGattsEvtWrite Write { get; private set; }

        public BleGattsEvtRwAuthorizeRequest(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            // Any type other than read or write leaves both Read and Write null.
            Type = (BleGattsAuthorizeType)data[offset++];
            switch (Type)
            {
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_READ:
                    // The nested decoder starts with the base header again at the byte after the
                    // type.
                    Read = new BleGattsEvtRead(eventId, data, offset);
                    break;
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_WRITE:
                    Write = new BleGattsEvtWrite(eventId, data, offset);
                    break;
            }
        }
    }
}
