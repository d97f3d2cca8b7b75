namespace Talralor.BleLibrary.Local
{
    /// <summary>
    /// Power and permission state of the local Bluetooth adapter.
    /// </summary>
    public enum BluetoothState
    {
        Off,
        TurningOn,
        On,
        TurningOff,
        NotSupported,
        Unknown,
        Unauthorized, // iOS only

        // Spellings of the same states used by other versions of the code
        Enabled = On,
        PoweredOn = On,
        Active = On,
        Disabled = Off,
        PoweredOff = Off,
        Unsupported = NotSupported,
        Other = Unknown
    }
}
