using System.Diagnostics;

namespace Talralor.BleLibrary.BlueGiga
{
    /// <summary>
    /// Settings of the BlueGiga back end: scan window and interval for search and connect, the
    /// connection parameters asked for on connect, pairing and read options. Intervals and
    /// windows are in 0.625 ms units, connection intervals in 1.25 ms, the supervision timeout in
    /// 10 ms.
    /// </summary>
    public abstract class BleConfiguration
    {
        [DebuggerHidden]
        public static ushort SearchScanInterval { get; set; } = 0x004B;

        [DebuggerHidden]
        public static ushort SearchScanWindow { get; set; } = 0x0032;

        [DebuggerHidden]
        public static ushort ConnectScanInterval { get; set; } = 0x004B;

        [DebuggerHidden]
        public static ushort ConnectScanWindow { get; set; } = 0x0032;

        [DebuggerHidden]
        public static ushort ConnectMinInterval { get; set; } = 24;

        [DebuggerHidden]
        public static ushort ConnectMaxInterval { get; set; } = 40;

        [DebuggerHidden]
        public static ushort ConnectSlaveLatency { get; set; } = 0;

        [DebuggerHidden]
        public static ushort ConnectSupervisionTimeout { get; set; } = 400;

        /// <summary>
        /// Smallest encryption key size accepted when pairing (7 to 16 bytes).
        /// </summary>
        [DebuggerHidden]
        public static int MinKeySize { get; set; } = 7;

        /// <summary>
        /// Reads characteristics with the read long procedure instead of read by handle.
        /// </summary>
        [DebuggerHidden]
        public static bool UseLongRead { get; set; }

        /// <summary>
        /// An event handler that takes longer than this (ms) is logged.
        /// </summary>
        [DebuggerHidden]
        public static int EventDispatchDurationLimit { get; set; } = 100;
    }
}
