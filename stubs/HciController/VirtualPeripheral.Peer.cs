// Stand-in for the simulated remote peripheral (see VirtualPeripheral.cs): the host of that
// peripheral, which runs on its L2CAP channels a GATT server and client (ATT, channel 0x0004),
// LE signalling with credit-based channels (0x0005) and a Security Manager responder (0x0006),
// and which asks for its preferred connection parameters once connected.
namespace HciController
{
    public sealed partial class VirtualPeripheral
    {
        public VirtualPeripheral()
        {
            Gatt = new PeerGatt(this);
            Signaling = new PeerSignaling(this);
            Security = new PeerSecurity(this);
            Channels[PeerGatt.Channel] = Gatt.Receive;
            Channels[PeerSignaling.Channel] = Signaling.Receive;
            Channels[PeerSecurity.Channel] = Security.Receive;
        }

        /// <summary>
        /// The ATT bearer: the peripheral's GATT server and its GATT client.
        /// </summary>
        public PeerGatt Gatt { get; }

        /// <summary>
        /// LE signalling and the LE credit-based channels.
        /// </summary>
        public PeerSignaling Signaling { get; }

        /// <summary>
        /// Pairing (as responder), the keys it distributes and the bonds it keeps.
        /// </summary>
        public PeerSecurity Security { get; }

        /// <summary>
        /// Parameters the peripheral asks for with the connection parameters request procedure
        /// once the host has read its features; null asks for none.
        /// </summary>
        public ConnectionParameters PreferredConnectionParameters { get; set; } = new ConnectionParameters
        {
            IntervalMin = 0x0018,
            IntervalMax = 0x0028,
            Latency = 0,
            SupervisionTimeout = 0x01F4
        };
    }

    /// <summary>
    /// Connection parameters in controller units: intervals of 1.25 ms, timeout of 10 ms.
    /// </summary>
    public sealed class ConnectionParameters
    {
        public ushort IntervalMin { get; set; }

        public ushort IntervalMax { get; set; }

        public ushort Latency { get; set; }

        public ushort SupervisionTimeout { get; set; }
    }
}
