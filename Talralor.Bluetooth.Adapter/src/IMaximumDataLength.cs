namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// LE Maximum Data Length
    /// </summary>
    public interface IMaximumDataLength
    {
        /// <summary>
        /// Host/Local maximum supported Tx octets.
        /// (13, 27, 251).
        /// </summary>
        ushort MaxSupportedTxOctets { get; }

        /// <summary>
        /// Host/Local maximum supported Tx time (μs).
        /// (104, 328, 2 120).
        /// </summary>
        ushort MaxSupportedTxTime { get; }

        /// <summary>
        /// Host/Local maximum supported Rx octets.
        /// (13, 27, 251).
        /// </summary>
        ushort MaxSupportedRxOctets { get; }

        /// <summary>
        /// Host/Local maximum supported Rx time (μs).
        /// (104, 328, 2 120).
        /// </summary>
        ushort MaxSupportedRxTime { get; }
    }
}
