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
        Unauthorized // iOS only
    }
}
