// Drives the HCI stack (HostController over TransportUart) against the virtual controller of
// stubs/HciController: reset and initialise, scan, connect, read RSSI, disconnect.
using System;
using System.Threading;
using HciController;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.DotNETLibrary.Log;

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

            host.Disconnect(handle, HciErrorCode.RemoteUserTerminatedConnection);
            Console.WriteLine(disconnected.Wait(2000) ? "Disconnected" : "Disconnection not reported");

            Thread.Sleep(100);
            // Without a valid licence key the library refuses to deliver events (see the log).
            Console.WriteLine($"Events delivered to EventReceived: {delivered}");
            return 0;
        }
    }
}
