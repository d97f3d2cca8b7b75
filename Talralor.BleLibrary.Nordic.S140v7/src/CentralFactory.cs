using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Nordic.S140v7.Local;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Talralor.BleLibrary.Nordic.S140v7
{
    /// <summary>
    /// Opens a central on a Nordic S140v7 connectivity dongle. The log path is the central's bond
    /// folder, so each application folder keeps its own bonds.
    /// </summary>
    public static class CentralFactory
    {
        /// <param name="port">COM port of the dongle.</param>
        public static ICentral GetCentral(string port, string logpath)
        {
            return new Central(port, logpath);
        }

        /// <param name="iface">A COM port (InterfaceComport) or the HID tester (InterfaceHid).</param>
        public static ICentral GetCentral(IInterface iface, string logpath)
        {
            return new Central(iface, logpath);
        }
    }
}
