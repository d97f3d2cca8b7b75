using System.Diagnostics;

namespace Talralor.BleLibrary.BriraVo
{
    /// <summary>
    /// Settings of the BriraVo back end: the device configuration sent to the dongle, the scan
    /// window and interval for search and connect, and the connection parameters asked for on
    /// connect. Intervals and windows are in 0.625 ms units, connection intervals in 1.25 ms, the
    /// supervision timeout in 10 ms and connection event lengths in 0.625 ms.
    /// </summary>
    public abstract class BleConfiguration
    {
        [DebuggerHidden]
        public static bool SupportLesc { get; set; } = true;

        [DebuggerHidden]
        public static ushort SuggestedMaxTxOctets { get; set; } = 251;

        [DebuggerHidden]
        public static ushort MaxAttMtu { get; set; } = 247;

        [DebuggerHidden]
        public static ushort SearchScanInterval { get; set; } = 0x00A0;

        [DebuggerHidden]
        public static ushort SearchScanWindow { get; set; } = 0x0050;

        [DebuggerHidden]
        public static bool FilterScanDuplicates { get; set; }

        [DebuggerHidden]
        public static ushort ConnectScanInterval { get; set; } = 0x0060;

        [DebuggerHidden]
        public static ushort ConnectScanWindow { get; set; } = 0x0060;

        [DebuggerHidden]
        public static ushort ConnectMinInterval { get; set; } = 0x0018;

        [DebuggerHidden]
        public static ushort ConnectMaxInterval { get; set; } = 0x0028;

        [DebuggerHidden]
        public static ushort ConnectSlaveLatency { get; set; }

        [DebuggerHidden]
        public static ushort ConnectSupervisionTimeout { get; set; } = 0x01F4;

        [DebuggerHidden]
        public static ushort MinConnectionEventLength { get; set; }

        [DebuggerHidden]
        public static ushort MaxConnectionEventLength { get; set; } = 0xFFFF;

        /// <summary>
        /// Event handlers that run longer than this (in ms) are logged.
        /// </summary>
        [DebuggerHidden]
        public static int EventDispatchDurationLimit { get; set; } = 250;
    }
}
