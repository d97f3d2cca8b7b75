using System.IO.Ports;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Local;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Talralor.BleLibrary.Hci
{
    /// <summary>
    /// Opens a central on an HCI adapter. The log path names the central's bond manager, so each
    /// application folder keeps its own bonds.
    /// </summary>
    public static class CentralFactory
    {
        /// <param name="comport"> A com port interface to the HCI adapter (InterfaceComport). </param>
        public static ICentral GetCentral(IInterface comport, int baud, Parity parity, Handshake handshake, string logpath)
        {
            return new Central(comport, baud, parity, handshake, logpath);
        }

        public static ICentral GetCentral(InterfaceUsb usb, string logpath)
        {
            return new Central(usb.Device, logpath);
        }
    }
}
