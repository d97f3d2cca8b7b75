namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Channel_Selection_Algorithm of the HCI LE Channel Selection Algorithm event.
    /// </summary>
    public enum ChannelSelectionAlgorithm
    {
        Algorithm1 = 0x00,
        Algorithm2 = 0x01
    }
}
