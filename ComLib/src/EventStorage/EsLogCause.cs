namespace ComLib.EventStorage
{
    /// <summary>
    /// Each value records why a log entry was written. The numbering runs without gaps from 0x00 to
    /// 0x0E, and new causes go at the end.
    /// </summary>
    public enum EsLogCause
    {
        Synchronisation = 0x00,
        Startup = 0x01,
        PowerSource = 0x02,
        Restart = 0x03,
        Reset = 0x04,
        ConnectedBle = 0x05,
        DpMigration = 0x06,
        DpNewerVersion = 0x07,
        DpSet = 0x08,
        RtcSet = 0x09,
        Assert = 0x0A,
        Watchdog = 0x0B,
        FilterChanged = 0x0C,
        DoorChanged = 0x0D,
        EmergencyStop = 0x0E,
    }
}
