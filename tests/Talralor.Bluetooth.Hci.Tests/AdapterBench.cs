using System;
using System.Collections.Generic;
using System.Linq;
using HciController;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.DotNETLibrary.Log;
using Xunit;
using HciAdapter = Talralor.Bluetooth.Hci.Adapter.Adapter;

namespace Talralor.Bluetooth.Hci.Tests
{
    /// <summary>
    /// The HCI adapter over HostController over TransportUart over the virtual controller and its
    /// simulated peripheral, as a program joins them. It records the LE Meta events the transport
    /// brings and the errors the stack logs.
    /// </summary>
    internal sealed class AdapterBench : IDisposable
    {
        private readonly List<HciEventPacket> leMeta = new List<HciEventPacket>();
        private readonly List<string> errors = new List<string>();

        public AdapterBench(IDeviceDatabase deviceDatabase = null)
        {
            LogManager.LogWritten += OnLogWritten;
            Controller = new VirtualController();
            Transport = new TransportUart(Controller, "test");
            Transport.PacketReceived += (s, e) =>
            {
                if (e.Packet is HciEventPacket p && p.Event == HciEvent.LeMetaEvent)
                {
                    lock (leMeta) leMeta.Add(p);
                }
            };
            Host = new HostController(Transport);
            Adapter = new HciAdapter(Host, null, deviceDatabase);
        }

        public VirtualController Controller { get; }

        public VirtualPeripheral Peripheral => Controller.Peripheral;

        public TransportUart Transport { get; }

        public HostController Host { get; }

        public HciAdapter Adapter { get; }

        public BluetoothAddress PeripheralAddress => new BluetoothAddress(false, Peripheral.Address, Endianness.BigEndian);

        /// <summary>
        /// Whether the stack has logged that the licence check refused to deliver its events.
        /// </summary>
        public bool EventsRefused
        {
            get { lock (errors) return errors.Any(e => e.Contains("evaluation time")); }
        }

        /// <summary>
        /// Opens a link through the host controller and returns the handle the controller reports.
        /// </summary>
        public ushort ConnectLink()
        {
            Host.Connect(Adapter.LocalAddress, PeripheralAddress, 16, 16, 24, 40, 0, 400);
            HciEventPacket complete = null;
            Assert.True(Bench.Until(() => (complete = LeMeta(0x0A)) != null));
            return (ushort)(complete.Payload[2] | (complete.Payload[3] << 8));
        }

        private HciEventPacket LeMeta(byte subEvent)
        {
            lock (leMeta) return leMeta.LastOrDefault(p => p.Payload[0] == subEvent);
        }

        private void OnLogWritten(object sender, LogWrittenEventArgs e)
        {
            lock (errors) errors.Add(e.Entry.Message?.ToString() ?? "");
        }

        public void Dispose()
        {
            Adapter.Dispose();
            Host.Dispose();
            Transport.Dispose();
            Controller.Dispose();
            LogManager.LogWritten -= OnLogWritten;
        }
    }
}
