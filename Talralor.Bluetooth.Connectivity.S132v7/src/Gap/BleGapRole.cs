namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// INVALID is 0, so an unset or default role reads as invalid rather than as a real role.
    /// </summary>
    public enum BleGapRole
    {
        BLE_GAP_ROLE_INVALID,
        BLE_GAP_ROLE_PERIPH,
        BLE_GAP_ROLE_CENTRAL
    }
}
