using Talralor.BleLibrary.Local;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Talralor.BleLibrary.BriraVo
{
    /// <summary>
    /// Opens the central of the BriraVo back end on a dongle's serial port.
    /// </summary>
    public static class CentralFactory
    {
        /// <summary>
        /// Opens the dongle on the port; bonds are kept in the folder (in memory only when it does
        /// not exist).
        /// </summary>
        /// <param name="port">Serial port of the dongle (e.g. "COM13" or "/dev/ttyUSB0").</param>
        /// <param name="logpath">Folder of the bond files.</param>
        public static ICentral GetCentral(string port, string logpath)
        {
            return new Local.Central(port, logpath);
        }

        /// <summary>
        /// Opens the central on a connection to the dongle that is already open.
        /// </summary>
        internal static ICentral GetCentral(IConnection connection, string logpath)
        {
            return new Local.Central(new Driver.Dongle(connection), logpath);
        }
    }
}
