namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Off is 0, so a default or zero-filled value reads as Off.
    /// </summary>
    public enum BleGapPrivacyModes
    {
        Off,
        DevicePrivacy,
        NetworkPrivacy
    }
}
