using System.Diagnostics;

namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// Settings of the Nordic S132v7 back end. Scan intervals and windows are in units of
    /// 0.625 ms, connection intervals in units of 1.25 ms and the supervision timeout in units of
    /// 10 ms.
    /// </summary>
    public abstract class BleConfiguration
    {
        [DebuggerHidden]
        public static ushort SearchScanInterval { get; set; } = 0x00A0;

        [DebuggerHidden]
        public static ushort SearchScanWindow { get; set; } = 0x0040;

        [DebuggerHidden]
        public static bool SearchScanActive { get; set; } = true;

        [DebuggerHidden]
        public static bool SearchScanFilterDuplicates { get; set; }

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

        /// <summary>
        /// A new link is acknowledged (RSSI start) before it counts as connected.
        /// </summary>
        [DebuggerHidden]
        public static bool ConnectAcknowledge { get; set; } = true;

        /// <summary>
        /// Event handlers that run longer than this (in ms) are logged.
        /// </summary>
        [DebuggerHidden]
        public static int EventDispatchDurationLimit { get; set; } = 250;
    }
}
