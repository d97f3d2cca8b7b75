using System;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;

namespace BlueGigaExample
{
    /// <summary>
    /// Opens the BlueGiga back end over the BGAPI dongle stand-in and runs its operations: open, scan
    /// (refused by the licence check), connect, RSSI, discovery, read, write, notification,
    /// indication, pairing with passkey, encryption with the stored bond, bond deletion and a
    /// connection parameter update.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            using (var dongle = new BgApiDongle.Dongle())
            using (var central = new Central(dongle.Connection))
            {
                dongle.Boot();
                if (!SpinWait.SpinUntil(() => central.SystemInformation.ContainsKey("Local Address"), 3000))
                {
                    Console.WriteLine("Dongle did not answer");
                    return 1;
                }
                foreach (var entry in central.SystemInformation)
                {
                    Console.WriteLine($"{entry.Key}: {entry.Value}");
                }

                try
                {
                    central.StartScan();
                }
                catch (KeyExpiredException e)
                {
                    Console.WriteLine($"StartScan refused: {e.Message}");
                }
                central.StopScan();

                IPeripheral peripheral = central.CreatePeripheral(new Uuid("00000000-0000-0000-0000-001122334455"), "peripheral");
                peripheral.Connect(3000);
                Console.WriteLine($"Connected to {peripheral.Address.ToExtendedString()} ({peripheral.Parameter})");
                Console.WriteLine($"RSSI: {peripheral.ReadRssi(2000)} dBm");

                foreach (IService service in peripheral.DiscoverServices(5000))
                {
                    Console.WriteLine($"Service {service.Uuid}");
                    foreach (ICharacteristic characteristic in service.Characteristics)
                    {
                        Console.WriteLine($"  Characteristic {characteristic.Uuid} {characteristic.Property}" + string.Concat(characteristic.Descriptors.Keys.Select(k => " +" + k)));
                    }
                }

                ICharacteristic battery = peripheral.FindCharacteristic("2A19");
                Console.WriteLine($"Battery level: {battery.ReadData(2000)[0]} %");
                ICharacteristic data = peripheral.FindCharacteristic("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
                Talralor.BleLibrary.BlueGiga.BleConfiguration.UseLongRead = true;
                Console.WriteLine($"Long read: {data.ReadData(2000).Length} bytes");
                Talralor.BleLibrary.BlueGiga.BleConfiguration.UseLongRead = false;

                ICharacteristic rx = peripheral.FindCharacteristic("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
                rx.WriteData(new byte[] { 0x01, 0x02, 0x03 }, WriteType.Response, 2000);
                rx.WriteData(new byte[] { 0x04 }, WriteType.NoResponse, 2000);
                Console.WriteLine($"Writes received by the peripheral: {dongle.Peripheral.Writes.Count}");

                var received = new ManualResetEventSlim();
                battery.NotificationReceived += (s, e) => { Console.WriteLine($"Notification: {BitConverter.ToString(e.Data)}"); received.Set(); };
                battery.ChangeNotification(true, 2000);
                dongle.Notify("2A19", new byte[] { 42 });
                received.Wait(2000);
                received.Reset();
                data.IndicationReceived += (s, e) => { Console.WriteLine($"Indication: {BitConverter.ToString(e.Data)}"); received.Set(); };
                data.ChangeIndication(true, 2000);
                dongle.Notify("6E400003-B5A3-F393-E0A9-E50E24DCCA9E", new byte[] { 9, 8 }, indicate: true);
                received.Wait(2000);

                peripheral.AuthenticationPasskeyEntry += (s, e) => { Console.WriteLine("Passkey requested, entering 123456"); peripheral.AuthenticationPasskeyEntryReply("123456"); };
                peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly, 5000);
                IBond bond = central.BondManager.BondList.Single();
                Console.WriteLine($"Paired: security {peripheral.Security}, bond MITM {bond.Mitm}");
                peripheral.Disconnect(2000);
                SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, 2000);

                peripheral.Connect(3000);
                peripheral.Encrypt(bond, 3000);
                Console.WriteLine($"Encrypted again with the stored bond: security {peripheral.Security}");

                peripheral.UpdateParameter(new ParameterSet(80, 2, 600), 2000);
                SpinWait.SpinUntil(() => new ParameterSet(80, 2, 600).Equals(peripheral.Parameter), 2000);
                Console.WriteLine($"Connection parameters updated: {peripheral.Parameter}");

                peripheral.Disconnect(2000);
                central.BondManager.DeleteBond(bond);
                SpinWait.SpinUntil(() => dongle.Bonds.Count == 0, 2000);
                Console.WriteLine($"Bond deleted: {central.BondManager.BondList.Count()} bonds on the host, {dongle.Bonds.Count} on the dongle");
            }
            return 0;
        }
    }
}
