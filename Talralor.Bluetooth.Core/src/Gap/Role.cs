namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Local role of a connection, as the Role byte of the HCI LE Connection Complete event
    /// (0x00 central, 0x01 peripheral). Slave is the older name of Peripheral.
    /// </summary>
    public enum Role
    {
        Central = 0x00,
        Peripheral = 0x01,
        Slave = Peripheral
    }
}
