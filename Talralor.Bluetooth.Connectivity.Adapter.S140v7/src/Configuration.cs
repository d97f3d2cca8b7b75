/*
 * Process-wide static settings with defaults; any assignment changes the value every later reader
 * sees.
 */
namespace Talralor.Bluetooth.Connectivity.Adapter.S140v7
{
    public abstract class Configuration
    {
        public static bool LescDebugMode { set; get; } = false;

        public static ushort MaxAttMtu { set; get; } = 247;

        /// <summary>
        /// Key size bounds default to 7 and 16.
        /// </summary>
        public static int MinKeySize { set; get; } = 7;

        public static int MaxKeySize { set; get; } = 16;
    }
}
