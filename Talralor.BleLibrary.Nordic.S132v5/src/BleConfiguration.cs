using System.Diagnostics;

namespace Talralor.BleLibrary.Nordic.S132v5
{
    /// <summary>
    /// Settings of the Nordic S132v5 back end. Intervals and windows are in units of 0.625 ms.
    /// </summary>
    public abstract class BleConfiguration
    {
        [DebuggerHidden]
        public static ushort SearchScanInterval { get; set; } = 0x00A0;

        [DebuggerHidden]
        public static ushort SearchScanWindow { get; set; } = 0x0040;

        [DebuggerHidden]
        public static ushort ConnectScanInterval { get; set; } = 0x0060;

        [DebuggerHidden]
        public static ushort ConnectScanWindow { get; set; } = 0x0060;
    }
}
