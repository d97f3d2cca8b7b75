using System;
using System.IO.Ports;
using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// Builds the Direct Test Mode device on an interface. The interface gives the connection, the protocol the device
    /// spoken to over it: the HID RF tester (<see cref="Protocol.ChCd"/>), the two-wire UART test interface
    /// (<see cref="Protocol.ThreeWire"/>) or, for every other protocol, HCI.
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>
        /// A device on a HID interface.
        /// </summary>
        public static IDevice Create(Protocol protocol, InterfaceHid @interface, Specification specification)
        {
            return Create(protocol, new Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net.Connection(@interface), specification);
        }

        /// <summary>
        /// A controller on a USB interface: HCI over USB.
        /// </summary>
        public static IDevice Create(Protocol protocol, InterfaceUsb @interface, Specification specification)
        {
            var transport = new TransportUsb(@interface.Device);
            return new HciDevice(transport, transport);
        }

        /// <summary>
        /// A device on a COM port with its baud rate, handshake and parity (8 data bits, 1 stop bit).
        /// </summary>
        public static IDevice Create(Protocol protocol, InterfaceComport @interface, int baudrate, Handshake handshake, Parity parity, Specification specification)
        {
            return Create(protocol, new ConnectionNative(@interface, baudrate, 8, StopBits.One, parity, handshake), specification);
        }

        /// <summary>
        /// The device over a serial connection not yet opened; the device owns the connection.
        /// </summary>
        internal static IDevice Create(Protocol protocol, IConnection connection, Specification specification)
        {
            try
            {
                switch (protocol)
                {
                    case Protocol.ChCd:
                    {
                        connection.Open();
                        var transport = new TransportHdlc(connection);
                        return new TesterDevice(new Tester(transport), transport, connection);
                    }
                    case Protocol.ThreeWire:
                        connection.Open();
                        return new TwoWireUartDevice(connection);
                    default:
                    {
                        var transport = new TransportUart(connection);
                        return new HciDevice(transport, transport, connection);
                    }
                }
            }
            catch (Exception)
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
