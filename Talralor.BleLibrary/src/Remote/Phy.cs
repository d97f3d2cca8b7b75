namespace Talralor.BleLibrary.Remote
{

    /// <summary>
    /// Radio physical layer choices of a connection.
    /// </summary>
    public enum Phy
    {
        OneMbps,
        TwoMbps,
        CodedS2,
        CodedS8,

        // Spellings of the same choices used by other versions of the code
        Le1M = OneMbps,
        Le1Mbps = OneMbps,
        Phy1M = OneMbps,
        Le1MPhyBit = OneMbps,
        Le2M = TwoMbps,
        Le2Mbps = TwoMbps,
        Phy2M = TwoMbps,
        Le2MPhyBit = TwoMbps,
        LeCodedS2 = CodedS2,
        PhyCodedS2 = CodedS2,
        // Coded without a coding option set is S8.
        LeCoded = CodedS8,
        LeCodedS8 = CodedS8,
        PhyCodedS8 = CodedS8,
        LeCodedPhyBit = CodedS8,
        // The Nordic back end's (031) "no PHY preference"
        PhyNone = -1
    }
}
