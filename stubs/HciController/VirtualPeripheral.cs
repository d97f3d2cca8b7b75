// Stand-in for the one remote LE peripheral the virtual HCI controller (VirtualController) can
// see: its address, advertising and scan response data, RSSI, LE features, data length and PHY
// support, an optional Direct Test Mode transmitter, and the L2CAP channels it serves once
// connected.
using System;
using System.Collections.Generic;

namespace HciController
{
    public sealed partial class VirtualPeripheral
    {
        /// <summary>
        /// Random static device address, most significant byte first.
        /// </summary>
        public byte[] Address { get; set; } = { 0xC6, 0x5E, 0x00, 0x53, 0x00, 0x02 };

        /// <summary>
        /// HCI address type: 0x00 public, 0x01 random.
        /// </summary>
        public byte AddressType { get; set; } = 0x01;

        /// <summary>
        /// Flags (LE General Discoverable, BR/EDR not supported) and the Battery Service UUID.
        /// </summary>
        public byte[] AdvertisingData { get; set; } = { 0x02, 0x01, 0x06, 0x03, 0x03, 0x0F, 0x18 };

        /// <summary>
        /// Complete local name "Peripheral".
        /// </summary>
        public byte[] ScanResponseData { get; set; } = { 0x0B, 0x09, (byte)'P', (byte)'e', (byte)'r', (byte)'i', (byte)'p', (byte)'h', (byte)'e', (byte)'r', (byte)'a', (byte)'l' };

        public bool Connectable { get; set; } = true;

        /// <summary>
        /// Advertises while true and not connected.
        /// </summary>
        public bool AdvertisingEnabled { get; set; } = true;

        /// <summary>
        /// Read when the controller is created.
        /// </summary>
        public int AdvertisingIntervalMs { get; set; } = 50;

        public sbyte Rssi { get; set; } = -52;

        /// <summary>
        /// LE features: Data Packet Length Extension, 2M PHY and Coded PHY.
        /// </summary>
        public byte[] LeFeatures { get; set; } = { 0x20, 0x09, 0, 0, 0, 0, 0, 0 };

        public ushort MaxTxOctets { get; set; } = 251;

        public ushort MaxRxOctets { get; set; } = 251;

        public ushort MaxTxTime { get; set; } = 2120;

        public ushort MaxRxTime { get; set; } = 2120;

        /// <summary>
        /// PHYs the peripheral accepts, as in LE Set PHY: bit 0 1M, bit 1 2M, bit 2 Coded.
        /// </summary>
        public byte SupportedPhys { get; set; } = 0x07;

        /// <summary>
        /// Channel (0-39) on which the peripheral sends Direct Test Mode packets, or null when it
        /// sends none.
        /// </summary>
        public int? TestChannel { get; set; }

        public byte TestPacketLength { get; set; } = 37;

        /// <summary>
        /// PHY of the test packets: 1 LE 1M, 2 LE 2M, 3 LE Coded S=8, 4 LE Coded S=2.
        /// </summary>
        public byte TestPhy { get; set; } = 1;

        /// <summary>
        /// The connection to the controller's host, or null.
        /// </summary>
        public VirtualConnection Connection { get; internal set; }

        public bool Advertising => AdvertisingEnabled && Connection == null;

        /// <summary>
        /// The L2CAP channels the peripheral serves, by channel id: 0x0004 ATT, 0x0005 LE
        /// signalling, 0x0006 SMP, 0x0040-0x007F LE credit-based channels. Each handler gets the
        /// connection (to answer through <see cref="VirtualConnection.Send"/>) and the frame's
        /// payload; it runs on the controller's worker. A frame for a channel with no handler is
        /// dropped.
        /// </summary>
        public IDictionary<ushort, Action<VirtualConnection, byte[]>> Channels { get; } = new Dictionary<ushort, Action<VirtualConnection, byte[]>>();

        internal void Receive(VirtualConnection connection, ushort channelId, byte[] payload)
        {
            if (Channels.TryGetValue(channelId, out var handler))
            {
                handler(connection, payload);
            }
        }
    }

    /// <summary>
    /// One connection between the controller and the peripheral, with its current parameters.
    /// </summary>
    public sealed class VirtualConnection
    {
        private readonly VirtualController controller;

        internal VirtualConnection(VirtualController controller, ushort handle)
        {
            this.controller = controller;
            Handle = handle;
        }

        public ushort Handle { get; }

        public ushort Interval { get; internal set; }

        public ushort Latency { get; internal set; }

        public ushort SupervisionTimeout { get; internal set; }

        public byte TxPhy { get; internal set; } = 1;

        public byte RxPhy { get; internal set; } = 1;

        public ushort MaxTxOctets { get; internal set; } = 27;

        public ushort MaxTxTime { get; internal set; } = 328;

        public ushort MaxRxOctets { get; internal set; } = 27;

        public ushort MaxRxTime { get; internal set; } = 328;

        /// <summary>
        /// Whether the link is encrypted.
        /// </summary>
        public bool Encrypted { get; internal set; }

        /// <summary>
        /// The host's address on this link: HCI address type (0 public, 1 random) and the address,
        /// most significant byte first.
        /// </summary>
        public byte InitiatorAddressType { get; internal set; }

        public byte[] InitiatorAddress { get; internal set; }

        /// <summary>
        /// ACL packets the host has sent on this connection.
        /// </summary>
        public int AclFragmentsReceived { get; internal set; }

        internal List<byte> Reassembly { get; } = new List<byte>();

        /// <summary>
        /// Sends an L2CAP frame on the given channel from the peripheral to the host.
        /// </summary>
        public void Send(ushort channelId, byte[] payload)
        {
            controller.SendL2cap(this, channelId, payload);
        }
    }
}
