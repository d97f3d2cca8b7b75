// Drives the BLE library's HCI back end (Talralor.BleLibrary.Hci) against the virtual controller
// of stubs/HciController, through TransportUart: unlock, open the central (reset, initialise,
// system information), scan, create a peripheral and connect, close. Without a valid licence key
// the HCI stack delivers no HCI event, so scan results and the connect stop there.
using System;
using System.Collections.Concurrent;
using System.Threading;
using HciController;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Hci;
using Talralor.BleLibrary.Hci.Local;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.DotNETLibrary.Log;

namespace HciExample
{
    internal static class Program
    {
        private static int Main()
        {
            // Errors the stack logs, each text once.
            var logged = new ConcurrentDictionary<string, bool>();
            LogManager.LogWritten += (s, e) =>
            {
                if (e.Entry.Level <= LogLevel.Error && logged.TryAdd(e.Entry.Message.ToString(), true))
                {
                    Console.WriteLine($"Log error    : {e.Entry.Message}");
                }
            };

            try
            {
                Talralor.BleLibrary.Hci.KeyManager.Unlock("YOUR_LICENSE_KEY");
                Console.WriteLine("Licence      : unlocked");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Licence      : refused ({e.GetType().Name})");
            }

            using var controller = new VirtualController();
            var central = new Central(new TransportUart(controller, "virtual"), null);

            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!central.SystemInformation.ContainsKey("LE Power Class 1") && watch.ElapsedMilliseconds < 2000)
                Thread.Sleep(10);
            foreach (var entry in central.SystemInformation)
                Console.WriteLine($"{entry.Key,-40}: {entry.Value}");

            // Every advertising report passes the host controller's address filter before the
            // licence check decides whether it is dispatched.
            var reports = 0;
            central.HostAdapter.HostController.AdvertisingAddressFilter = address => { Interlocked.Increment(ref reports); return true; };
            var discovered = 0;
            central.PeripheralDiscovered += (s, e) => Interlocked.Increment(ref discovered);

            Console.WriteLine("Scanning ...");
            central.StartScan();
            Thread.Sleep(300);
            central.StopScan();
            Thread.Sleep(100);
            Console.WriteLine($"Scan         : {reports} advertising reports reached the host controller, {discovered} PeripheralDiscovered");

            // The peripheral's UUID in the layout PeripheralDiscovered gives: address type (1,
            // random static) and the six address bytes.
            var peripheral = central.CreatePeripheral(new Uuid("00000000-0000-0000-0001-" + BitConverter.ToString(controller.Peripheral.Address).Replace("-", "")), "Peripheral");
            Console.WriteLine($"Connecting to {peripheral.Address} ...");
            try
            {
                peripheral.Connect(500);
                Console.WriteLine("Connect      : connected");
            }
            catch (BleException e)
            {
                Console.WriteLine($"Connect      : {e.Result} ({e.InnerException?.Message}), the controller's link: {(controller.Peripheral.Connection != null ? $"handle 0x{controller.Peripheral.Connection.Handle:X4}" : "none")}, peripheral state: {peripheral.State}");
            }

            central.Dispose();
            Console.WriteLine($"Closed       : transport open = {controller.IsOpen}");
            return 0;
        }
    }
}
