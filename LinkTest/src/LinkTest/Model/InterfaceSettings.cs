using System.IO.Ports;

namespace LinkTest.Model
{
    /// <summary>
    /// Settings of one interface: the dongle on it, the serial link (COM ports of the Hci stack)
    /// and the RF tester setup (S140v7 hardware with a tester).
    /// </summary>
    public class InterfaceSettings
    {
        public DongleType DongleType { get; set; }

        public int Baudrate { get; set; }

        public Parity Parity { get; set; }

        public Handshake Handshake { get; set; }

        public bool Cooling { get; set; }

        /// <summary>
        /// A <see cref="Talralor.Bluetooth.Connectivity.Testing.RfMode"/> value.
        /// </summary>
        public int RfMode { get; set; }

        public int RfAttenuation { get; set; }
    }
}
