namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Values are unit lengths in microseconds; a count times the unit gives the time, so 160 ×
    /// Unit_0_625ms is 100 ms.
    /// </summary>
    public enum Timeunit
    {
        /// <summary>
        /// 0,625 Milliseconds
        /// </summary>
        Unit_0_625ms = 625,

        /// <summary>
        /// 1,25 Milliseconds.
        /// </summary>
        Unit_1_25ms = 1250,

        /// <summary>
        /// 10 milliseconds.
        /// </summary>
        Unit_10ms = 10000
    }
}
