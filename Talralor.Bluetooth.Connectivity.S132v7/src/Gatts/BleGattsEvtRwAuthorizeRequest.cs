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
            : this(eventId, data, offset, offset)
        {
        }

        private BleGattsEvtRwAuthorizeRequest(BleEventId eventId, byte[] data, int offset, int start)
            : base(eventId, data, ref offset)
        {
            int headerEnd = offset;
            // Any type other than read or write leaves both Read and Write null.
            Type = (BleGattsAuthorizeType)data[offset++];
            switch (Type)
            {
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_READ:
                    // The nested decoder reads the base header again, so it gets the header
                    // followed by the bytes after the type.
                    Read = new BleGattsEvtRead(eventId, HeaderThen(data, start, headerEnd, offset), 0);
                    break;
                case BleGattsAuthorizeType.BLE_GATTS_AUTHORIZE_TYPE_WRITE:
                    Write = new BleGattsEvtWrite(eventId, HeaderThen(data, start, headerEnd, offset), 0);
                    break;
            }
        }

        private static byte[] HeaderThen(byte[] data, int start, int headerEnd, int offset)
        {
            int headerLength = headerEnd - start;
            var result = new byte[headerLength + data.Length - offset];
            System.Array.Copy(data, start, result, 0, headerLength);
            System.Array.Copy(data, offset, result, headerLength, data.Length - offset);
            return result;
        }
    }
}
