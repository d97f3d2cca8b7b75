namespace Talralor.Bluetooth.Core.Gatt
{
    /// <summary>
    /// How a GATT client writes a value: as an ATT Write Command (no response), an ATT Write Request
    /// (acknowledged), or as queued Prepare/Execute Write Requests for values longer than one
    /// request holds. The other names are the same values under the spellings callers use.
    /// </summary>
    public enum WriteType
    {
        WithoutResponse = 0,
        WithResponse = 1,
        Queued = 2,

        WriteCommand = WithoutResponse,
        WriteRequest = WithResponse,
        Request = WithResponse,
        QueuedWrite = Queued,
        WithResponseLongWrite = Queued,
        LongWrite = Queued,
        Long = Queued
    }
}
