using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Nordic.S132v7.Local;

namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// Opens a central on a Nordic S132v7 connectivity dongle. The log path is the central's bond
    /// folder, so each application folder keeps its own bonds.
    /// </summary>
    public static class CentralFactory
    {
        /// <param name="port">COM port of the dongle.</param>
        /// <param name="logpath">Folder of the bond files.</param>
        public static ICentral GetCentral(string port, string logpath)
        {
            return new Central(port, logpath);
        }
    }
}
