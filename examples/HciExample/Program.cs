// Drives the HCI stack (HostController over TransportUart) against the virtual controller of
// stubs/HciController: reset and initialise, scan, connect, read RSSI, discover, read and write
// the peripheral's GATT server and receive a notification, disconnect; then the HCI adapter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HciController;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.DotNETLibrary.Log;
using HciAdapter = Talralor.Bluetooth.Hci.Adapter.Adapter;

namespace HciExample
{
    internal static class Program
    {
        private static int Main()
        {
            // Errors the stack logs, each text once.
            var logged = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
            LogManager.LogWritten += (s, e) =>
            {
                if (e.Entry.Level <= LogLevel.Error && logged.TryAdd(e.Entry.Message.ToString(), true))
                {
                    Console.WriteLine($"Log error    : {e.Entry.Message}");
                }
            };

            using var controller = new VirtualController();
            using var transport = new TransportUart(controller, "virtual");
            using var host = new HostController(transport);

            host.Reset();
            host.Initialize();
            var version = host.LocalVersionInformation;
            Console.WriteLine($"HCI version  : {version.HciVersion.GetText()} (revision {version.HciRevision})");
            Console.WriteLine($"Manufacturer : 0x{version.ManufacturerCode:X4}");
            Console.WriteLine($"LE 2M PHY    : {host.LocalSupportedFeatures.LE2MPHY}, extended advertising: {host.LocalSupportedFeatures.LEExtendedAdvertising}");
            Console.WriteLine($"ACL buffers  : {host.BufferSize.TotalNumAclDataPackets} x {host.BufferSize.AclDataPacketLength} bytes");

            // Events the stack delivers to its listeners.
            var delivered = 0;
            host.EventReceived += (s, e) =>
            {
                Interlocked.Increment(ref delivered);
                Console.WriteLine($"Event        : {e.Event}");
            };

            // Every advertising report passes the address filter before it is dispatched.
            BluetoothAddress peer = null;
            var reports = 0;
            host.AdvertisingAddressFilter = address =>
            {
                peer = address;
                Interlocked.Increment(ref reports);
                return true;
            };

            Console.WriteLine("Scanning ...");
            host.StartScan();
            Thread.Sleep(300);
            host.StopScan();
            if (peer == null)
            {
                Console.WriteLine("No advertising report received");
                return 1;
            }
            Console.WriteLine($"Reports      : {reports} from {peer}");

            // The connection handle, as the controller reports it in LE (Enhanced) Connection
            // Complete and Disconnection Complete.
            var connected = new ManualResetEventSlim();
            var disconnected = new ManualResetEventSlim();
            ushort handle = 0;
            transport.PacketReceived += (s, e) =>
            {
                if (e.Packet is HciEventPacket p && p.Event == HciEvent.LeMetaEvent && (p.Payload[0] == 0x01 || p.Payload[0] == 0x0A) && p.Payload[1] == 0x00)
                {
                    handle = (ushort)(p.Payload[2] | (p.Payload[3] << 8));
                    connected.Set();
                }
                else if (e.Packet is HciEventPacket d && d.Event == HciEvent.DisconnectionComplete)
                {
                    disconnected.Set();
                }
            };

            Console.WriteLine($"Connecting to {peer} ...");
            var local = new BluetoothAddress(true, new byte[6]);
            host.Connect(local, peer, 16, 16, 24, 40, 0, 400);
            if (!connected.Wait(2000))
            {
                Console.WriteLine("Not connected");
                return 1;
            }
            Console.WriteLine($"Connected    : handle 0x{handle:X4}");

            Console.WriteLine($"RSSI         : {host.ReadRssi(handle)} dBm");

            Gatt(controller, transport, host, handle);

            host.Disconnect(handle, HciErrorCode.RemoteUserTerminatedConnection);
            Console.WriteLine(disconnected.Wait(2000) ? "Disconnected" : "Disconnection not reported");

            Thread.Sleep(100);
            // Without a valid licence key the library refuses to deliver events (see the log).
            Console.WriteLine($"Events delivered to EventReceived: {delivered}");

            // The HCI adapter (IAdapter/IConnection) learns of a connection only from those
            // events, so its connect does not complete.
            using var adapter = new HciAdapter(host);
            try
            {
                adapter.Connect(peer, 16, 16, 24, 40, 0, 400, timeout: 300, retries: 0);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Adapter      : connect not completed, connections: {adapter.Connections.Count} ({e.Message})");
            }
            return 0;
        }

        /// <summary>
        /// The peripheral's GATT server over the ATT channel. The host parses ATT answers into
        /// events, which the licence check withholds, so the answers are taken from the ACL data
        /// the transport brings.
        /// </summary>
        private static void Gatt(VirtualController controller, TransportUart transport, HostController host, ushort handle)
        {
            var answers = new BlockingCollection<byte[]>();
            var frame = new List<byte>();
            transport.PacketReceived += (s, e) =>
            {
                if (e.Packet is HciAclDataPacket acl && acl.ConnectionHandle == handle)
                {
                    if (acl.PacketBoundary == 0x02) frame.Clear();
                    frame.AddRange(acl.Payload);
                    if (frame.Count >= 4 && frame.Count >= 4 + (frame[0] | (frame[1] << 8)))
                    {
                        if ((frame[2] | (frame[3] << 8)) == 0x0004) answers.Add(frame.Skip(4).ToArray());
                        frame.Clear();
                    }
                }
            };
            byte[] Answer() => answers.TryTake(out var pdu, 2000) ? pdu : throw new TimeoutException("No ATT answer");
            ushort U16(byte[] pdu, int offset) => (ushort)(pdu[offset] | (pdu[offset + 1] << 8));
            Uuid UuidOf(byte[] pdu, int offset, int count) => new Uuid(pdu.Skip(offset).Take(count).ToArray(), Endianness.LittleEndian);

            host.AttExchangeMtuRequest(handle, 247);
            Console.WriteLine($"ATT MTU      : {Math.Min(247, (int)U16(Answer(), 1))}");

            // Primary services (Read By Group Type), then characteristic declarations (Read By
            // Type), each until the server reports no more.
            for (ushort start = 1; ;)
            {
                host.AttReadByGroupTypeRequest(handle, start, 0xFFFF, new byte[] { 0x00, 0x28 });
                var pdu = Answer();
                if (pdu[0] == 0x01) break;
                for (var i = 2; i + pdu[1] <= pdu.Length; i += pdu[1])
                {
                    Console.WriteLine($"Service      : {UuidOf(pdu, i + 4, pdu[1] - 4)} (handles {U16(pdu, i)}-{U16(pdu, i + 2)})");
                    start = (ushort)(U16(pdu, i + 2) + 1);
                }
            }
            var characteristics = new Dictionary<string, ushort>();
            for (ushort start = 1; ;)
            {
                host.AttReadByTypeRequest(handle, start, 0xFFFF, new byte[] { 0x03, 0x28 });
                var pdu = Answer();
                if (pdu[0] == 0x01) break;
                for (var i = 2; i + pdu[1] <= pdu.Length; i += pdu[1])
                {
                    var uuid = UuidOf(pdu, i + 5, pdu[1] - 5);
                    characteristics[uuid.ToString()] = U16(pdu, i + 3);
                    Console.WriteLine($"Characteristic: {uuid} (value handle {U16(pdu, i + 3)}, properties 0x{pdu[i + 2]:X2})");
                    start = (ushort)(U16(pdu, i) + 1);
                }
            }

            var name = characteristics[new Uuid("2A00").ToString()];
            host.AttReadRequest(handle, name);
            Console.WriteLine($"Read         : Device Name = {System.Text.Encoding.UTF8.GetString(Answer().Skip(1).ToArray())}");

            var data = characteristics[new Uuid(PeerGatt.DataCharacteristic).ToString()];
            host.AttWriteRequest(handle, data, new byte[] { 0xCA, 0xFE });
            Console.WriteLine($"Write        : {(Answer()[0] == 0x13 ? "acknowledged" : "refused")}, the peripheral holds 0x{BitConverter.ToString(controller.Peripheral.Gatt.GetValue(data)).Replace("-", "")}");

            // Notifications of the Battery Level: its client configuration follows the value.
            var battery = characteristics[new Uuid("2A19").ToString()];
            host.AttWriteRequest(handle, (ushort)(battery + 1), new byte[] { 0x01, 0x00 });
            Answer();
            controller.Peripheral.Gatt.SetValue(battery, new byte[] { 0x4B });
            var notification = Answer();
            Console.WriteLine($"Notification : handle {U16(notification, 1)}, Battery Level = {notification[3]} %");
        }
    }
}
