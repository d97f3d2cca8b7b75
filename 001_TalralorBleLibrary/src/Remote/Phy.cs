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
        CodedS8
    }
}
