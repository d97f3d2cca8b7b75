namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Security confirm event that carries nothing beyond the common event header.
    /// </summary>
    public class BleGattsEvtScConfirm : BleGattsEvt
    {
        public BleGattsEvtScConfirm(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
        }
    }
}
