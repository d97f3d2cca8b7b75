/*
 * Settings bag for one DUT: protocol and specification for device creation, plus baud rate,
 * handshake and parity, which Service.Activate passes only for COM ports.
 */
using Talralor.Bluetooth.DirectTestMode;
using System.IO.Ports;

namespace SensitivityTest.Model
{
    public class InterfaceSettings
    {
        public Protocol Protocol { get; set; }
        public Specification Specification { get; set; }

        public int Baudrate { get; set; }

        public Handshake Handshake { get; set; }

        public Parity Parity { get; set; }
    }
}
