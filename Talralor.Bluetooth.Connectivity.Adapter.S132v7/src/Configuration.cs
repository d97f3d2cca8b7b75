/*
 * Static read-write properties hold process-wide settings, so a change made anywhere applies to
 * every later reader.
 */
namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    public abstract class Configuration
    {
        public static bool LescDebugMode { get; set; } = false;

        public static ushort MaxAttMtu { get; set; } = 247;

        /// <summary>
        /// The defaults give a key-size range of 7 to 16.
        /// </summary>
        public static int MinKeySize { get; set; } = 7;

        public static int MaxKeySize { get; set; } = 16;

        protected Configuration()
        {
        }
    }
}
