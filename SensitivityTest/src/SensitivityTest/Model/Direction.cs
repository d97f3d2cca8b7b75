namespace SensitivityTest.Model
{
    /// <summary>
    /// Direction of a test, seen from the device under test: Rx it receives, Tx it transmits, Both runs the two.
    /// </summary>
    public enum Direction
    {
        Rx,
        Tx,
        Both,
        RxTx = Both,
    }
}
