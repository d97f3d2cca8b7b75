using System.Diagnostics;

namespace Talralor.BleLibrary.Nordic.S140v7
{
    /// <summary>
    /// Settings of the Nordic S140v7 back end: the scan and connect settings are the S132v7 front
    /// end's, which runs this dongle's links.
    /// </summary>
    public abstract class BleConfiguration : Talralor.BleLibrary.Nordic.S132v7.BleConfiguration
    {
        /// <summary>
        /// Tries to send one packet on the RAW channel.
        /// </summary>
        [DebuggerHidden]
        public static int MaxRawPacketSent { get; set; }
    }
}
