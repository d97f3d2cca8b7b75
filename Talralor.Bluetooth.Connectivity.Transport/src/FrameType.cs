namespace Talralor.Bluetooth.Connectivity.Transport
{
    /// <summary>
    /// Kind of a transport frame; TransportHdlc carries Softdevice frames on SAPI 0 and Tester
    /// frames on SAPI 2. The S132 drivers call the softdevice kind Data (014 sends it as
    /// default(FrameType)) and the tester calls its kind CommandAcknowledged, so these are
    /// equal-valued names of the same two kinds.
    /// </summary>
    public enum FrameType
    {
        Softdevice = 0,
        Data = Softdevice,
        Tester = 1,
        CommandAcknowledged = Tester,
    }
}
