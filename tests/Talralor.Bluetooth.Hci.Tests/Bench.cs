using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using HciController;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Uart;
using Xunit;

namespace Talralor.Bluetooth.Hci.Tests
{
    /// <summary>
    /// HostController over TransportUart over the virtual controller, as a program joins them.
    /// It records the HCI events the transport brings and the events the host delivers.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        private readonly List<HciEventPacket> events = new List<HciEventPacket>();

        public Bench(bool initialize = true)
        {
            Controller = new VirtualController();
            Transport = new TransportUart(Controller, "test");
            Host = new HostController(Transport);
            Transport.PacketReceived += (s, e) =>
            {
                if (e.Packet is HciEventPacket p)
                {
                    lock (events) events.Add(p);
                }
            };
            Host.EventReceived += (s, e) =>
            {
                lock (Delivered) Delivered.Add(e.Event);
            };
            if (initialize)
            {
                Host.Reset();
                Host.Initialize();
            }
        }

        public VirtualController Controller { get; }

        public TransportUart Transport { get; }

        public HostController Host { get; }

        public List<BleEvent> Delivered { get; } = new List<BleEvent>();

        public BluetoothAddress PeripheralAddress => new BluetoothAddress(false, Controller.Peripheral.Address, Endianness.BigEndian);

        public HciEventPacket[] LeMeta(byte subEvent)
        {
            lock (events) return events.Where(p => p.Event == HciEvent.LeMetaEvent && p.Payload[0] == subEvent).ToArray();
        }

        public HciEventPacket WaitForLeMeta(byte subEvent)
        {
            HciEventPacket packet = null;
            Assert.True(Until(() => (packet = LeMeta(subEvent).LastOrDefault()) != null), $"no LE Meta subevent 0x{subEvent:X2}");
            return packet;
        }

        public void WaitForEvent(HciEvent code)
        {
            Assert.True(Until(() => { lock (events) return events.Any(p => p.Event == code); }), $"no {code}");
        }

        public static bool Until(Func<bool> condition, int timeoutMs = 2000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Connects to the peripheral and returns the handle the controller reports.
        /// </summary>
        public ushort Connect()
        {
            Host.Connect(new BluetoothAddress(true, new byte[6]), PeripheralAddress, 16, 16, 24, 40, 0, 400);
            var complete = WaitForLeMeta(0x0A);
            Assert.Equal(0x00, complete.Payload[1]);
            return (ushort)(complete.Payload[2] | (complete.Payload[3] << 8));
        }

        public void Dispose()
        {
            Host.Dispose();
            Transport.Dispose();
            Controller.Dispose();
        }
    }
}
