namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// LE physical layer. The value of 1M, 2M and Coded is the bit number of that PHY in the
    /// TX_PHYS/RX_PHYS preference masks of the HCI LE Set PHY command (bit 0 LE 1M, bit 1 LE 2M,
    /// bit 2 LE Coded), which HostController.PhyUpdate shifts by. None (not known yet) and Any
    /// (no preference) have no bit of their own. The other names are the spellings callers use.
    /// </summary>
    public enum Phy
    {
        None = -1,
        Any = -2,
        OneMbps = 0,
        TwoMbps = 1,
        Coded = 2,

        PhyNone = None,
        Le1M = OneMbps,
        Phy1M = OneMbps,
        Phy1Mbps = OneMbps,
        _1M = OneMbps,
        Le2M = TwoMbps,
        Phy2M = TwoMbps,
        Phy2Mbps = TwoMbps,
        _2M = TwoMbps,
        LeCoded = Coded,
        PhyCoded = Coded
    }
}
