namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Connection state of a remote peripheral.
    /// </summary>
    public enum State
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,

        // Spelling of the BlueGiga back end (003)
        Offline = Disconnected
    }
}
