// Drives the BLE library's BriraVo back end (Talralor.BleLibrary.BriraVo) against the dongle stand-in
// of stubs/BriraVoDongle, through CentralFactory and Central: unlock (refused: the BriraVo line has no
// licence code), open the dongle (reset, version, address, configuration, TX power), scan with and
// without a UUID filter, create a peripheral and connect, read RSSI, exchange the MTU, update the
// link, discover, read, write, notify and indicate, pair with a passkey into a bond folder,
// encrypt again with the stored key, show the bond store, delete the bond and disconnect. Then, on a
// peripheral running a secure DFU bootloader, what the BLE library does above the back end: a peripheral
// manager finds it, a basic peripheral establishes and tears down the link, and its update runs a
// signed firmware update (Signed.DfuController) from a package built here, printing progress and result.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Stubs.BriraVo;
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo;
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Service.DFU;
using Talralor.BleLibrary.Service.DFU.Signed;

namespace BriraVoExample
{
    internal static class Program
    {
        private static int Main()
        {
            try
            {
                Talralor.BleLibrary.BriraVo.KeyManager.Unlock("YOUR_LICENSE_KEY");
                Console.WriteLine("Licence      : unlocked");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Licence      : refused ({e.GetType().Name})");
            }

            string bondFolder = Path.Combine(Path.GetTempPath(), "BriraVoExampleBonds");
            Directory.CreateDirectory(bondFolder);
            foreach (string file in Directory.GetFiles(bondFolder, "*.bond"))
                File.Delete(file);

            using (var dongle = new BriraVoDongle())
            {
                var ready = new ManualResetEventSlim();
                ICentral central = CentralFactory.GetCentral(dongle.Host, bondFolder);
                central.SystemInformationUpdated += (s, e) => ready.Set();
                if (!ready.Wait(3000))
                {
                    Console.WriteLine("Dongle       : no answer");
                    return 1;
                }
                foreach (var entry in central.SystemInformation)
                    Console.WriteLine($"Dongle       : {entry.Key} = {entry.Value}");
                ((Talralor.BleLibrary.BriraVo.Local.Central)central).SetTxPower(-6);
                SpinWait.SpinUntil(() => dongle.TxPower == -6, 3000);
                Console.WriteLine($"TX power     : {dongle.TxPower} dBm");

                var discovered = Scan(central, () => central.StartScan());
                Console.WriteLine($"Scan         : {discovered.Name} {discovered.Address.ToExtendedString()} RSSI {discovered.Rssi} dBm, {discovered.AdvertiseInfoList.Count} advertising fields (advertising and scan response joined)");
                var filtered = Scan(central, () => central.StartScan(new[] { SimulatedPeripheral.CustomServiceUuid }));
                Console.WriteLine($"Scan (UUID)  : {(filtered != null ? filtered.Name : "nothing")}");
                var none = Scan(central, () => central.StartScan(new[] { "180D" }));
                Console.WriteLine($"Scan (180D)  : {(none != null ? none.Name : "nothing")}");

                IPeripheral peripheral = central.CreatePeripheral(discovered);
                peripheral.Name = "Sim Peripheral";
                Console.WriteLine($"By UUID      : {central.CreatePeripheral(discovered.Uuid).Address.ToExtendedString()} from {discovered.Uuid}");
                peripheral.Connect();
                Console.WriteLine($"Connect      : {peripheral.State} ({peripheral.Parameter})");
                Console.WriteLine($"RSSI         : {peripheral.ReadRssi()} dBm");
                Console.WriteLine($"ATT MTU      : {peripheral.ExchangeAttMtu(247)}");
                peripheral.UpdateParameter(new ParameterSet(40, 0, 600));
                Console.WriteLine($"Parameters   : {peripheral.Parameter}");
                peripheral.UpdateDataLength(new DataLengthSet(251, 251));
                Console.WriteLine($"Data length  : {peripheral.DataLength}");
                peripheral.UpdatePhy(new PhySet(Phy.TwoMbps, Phy.TwoMbps));
                SpinWait.SpinUntil(() => new PhySet(Phy.TwoMbps, Phy.TwoMbps).Equals(peripheral.Phy), 3000);
                Console.WriteLine($"PHY          : {peripheral.Phy}");

                foreach (IService service in peripheral.DiscoverServices())
                    Console.WriteLine($"Service      : {service.Uuid} ({string.Join(", ", service.Characteristics.Select(c => c.Uuid.ToString()))})");
                Console.WriteLine($"Read         : Device Name = {Encoding.ASCII.GetString(peripheral.FindCharacteristic("2A00").ReadData())}, Battery = {peripheral.FindCharacteristic("2A19").ReadData()[0]} %");
                ICharacteristic data = peripheral.FindCharacteristic(SimulatedPeripheral.DataCharacteristicUuid);
                data.WriteData(new byte[] { 1, 2, 3 }, WriteType.Request);
                Console.WriteLine($"Write        : Data = {BitConverter.ToString(data.ReadData())}");
                var received = new BlockingCollection<string>();
                data.NotificationReceived += (s, e) => received.Add("notification " + BitConverter.ToString(e.Data));
                data.ChangeNotification(true);
                dongle.Peripheral.UpdateValue(dongle.Peripheral.DataHandle, new byte[] { 7 });
                Console.WriteLine($"Notify       : {Take(received)}");
                data.ChangeNotification(false);
                ICharacteristic control = peripheral.FindCharacteristic(SimulatedPeripheral.ControlCharacteristicUuid);
                control.IndicationReceived += (s, e) => received.Add("indication " + BitConverter.ToString(e.Data));
                control.ChangeIndication(true);
                dongle.Peripheral.UpdateValue(dongle.Peripheral.ControlHandle, new byte[] { 9 });
                Console.WriteLine($"Indicate     : {Take(received)}");
                control.ChangeIndication(false);

                ICharacteristic secure = peripheral.FindCharacteristic(SimulatedPeripheral.SecureCharacteristicUuid);
                try
                {
                    secure.ReadData();
                }
                catch (BleException e)
                {
                    Console.WriteLine($"Secure read  : refused before pairing ({e.Result})");
                }
                peripheral.AuthenticationPasskeyEntry += (s, e) =>
                {
                    Console.WriteLine("Passkey      : entering 123456");
                    peripheral.AuthenticationPasskeyEntryReply("123456");
                };
                peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly);
                Console.WriteLine($"Paired       : security {peripheral.Security}, bond {peripheral.Bond.Title} ({peripheral.Bond.Details}), {Directory.GetFiles(bondFolder, "*.bond").Length} file(s) in the bond folder");
                Console.WriteLine($"Secure read  : {BitConverter.ToString(secure.ReadData())}");
                peripheral.Disconnect();
                Console.WriteLine($"Disconnect   : {peripheral.State}");
                central.Dispose();

                dongle.Host.Open();
                ready.Reset();
                central = CentralFactory.GetCentral(dongle.Host, bondFolder);
                central.SystemInformationUpdated += (s, e) => ready.Set();
                ready.Wait(3000);
                IBond bond = central.BondManager.BondList.Single();
                Console.WriteLine($"Bond store   : loaded {bond.Title}; found by identity address: {central.BondManager.SearchBond(new BluetoothAddress(dongle.Peripheral.IdentityAddress, true)) == bond}");
                dongle.Peripheral.UsePrivateAddress = true;
                var privateAddress = Scan(central, () => central.StartScan());
                IPeripheral again = central.CreatePeripheral(privateAddress);
                Console.WriteLine($"Resolve      : private address {privateAddress.Address.ToExtendedString()} resolves to the bond: {again.Bond == bond}");
                again.Connect();
                again.Encrypt(again.Bond);
                again.DiscoverServices();
                Console.WriteLine($"Encrypt      : with the stored key, secure read = {BitConverter.ToString(again.FindCharacteristic(SimulatedPeripheral.SecureCharacteristicUuid).ReadData())}");
                again.Disconnect();
                central.BondManager.DeleteBond(bond);
                Console.WriteLine($"Delete bond  : {central.BondManager.BondList.Count()} bond(s), {Directory.GetFiles(bondFolder, "*.bond").Length} file(s) left");
                central.Dispose();
            }

            using (var dongle = new BriraVoDongle())
            {
                SecureDfuService bootloader = dongle.Peripheral.AddSecureDfuService();
                var ready = new ManualResetEventSlim();
                ICentral central = CentralFactory.GetCentral(dongle.Host, bondFolder);
                central.SystemInformationUpdated += (s, e) => ready.Set();
                ready.Wait(3000);
                using (var manager = new DevicePeripheralManager(central))
                {
                    var added = new BlockingCollection<BasicPeripheral>();
                    manager.PeripheralAdded += (s, e) => added.Add(e.Peripheral);
                    manager.StartScan();
                    if (!added.TryTake(out var device, 3000))
                    {
                        Console.WriteLine("Manager      : nothing found");
                        return 1;
                    }
                    manager.StopScan();
                    Console.WriteLine($"Manager      : added {device.Name}, RSSI {device.AdvertisementRssi} dBm, connectable {device.IsConnectable}, last seen {device.LastSeen:HH:mm:ss.fff} UTC");
                    device.Establish();
                    Console.WriteLine($"Establish    : {device.State}, {device.Peripheral.ServiceList.Count()} services");
                    device.Teardown();
                    Console.WriteLine($"Teardown     : {device.State}");

                    var controller = new DfuController();
                    var status = DfuStatus.Idle;
                    controller.Progress += (s, e) =>
                    {
                        if (e.Status != status || (e.BytesTotal > 0 && e.BytesSent == e.BytesTotal))
                            Console.WriteLine($"DFU progress : {e.Status}" + (e.BytesTotal > 0 ? $" {e.BytesSent}/{e.BytesTotal} bytes" : ""));
                        status = e.Status;
                    };
                    controller.Completed += (s, e) => Console.WriteLine($"DFU result   : {(e.Failure == DfuFailure.None ? "success" : e.Failure.ToString())}");
                    byte[] firmware = new byte[2000];
                    new Random(1).NextBytes(firmware);
                    device.Update(new UpdateSetup(controller, new DfuFile(Package(firmware)), new DfuOptions()));
                    Console.WriteLine($"Bootloader   : holds {bootloader.Firmware?.Length ?? 0} bytes, the image sent: {bootloader.Firmware != null && bootloader.Firmware.SequenceEqual(firmware)}; peripheral {device.State}");
                }
                central.Dispose();
            }
            return 0;
        }

        private sealed class DevicePeripheralManager : PeripheralManager<BasicPeripheral>
        {
            public DevicePeripheralManager(ICentral central)
                : base(central, (peripheral, advertising, rssi, connectable) => new BasicPeripheral(peripheral, advertising, rssi, connectable))
            {
            }

            protected override bool CheckRemove(BasicPeripheral peripheral) => peripheral.State == PeripheralState.Idle;
        }

        /// <summary>
        /// A secure DFU package: manifest.json, the init packet (protocol buffers: application size
        /// and its SHA-256 hash) and the firmware.
        /// </summary>
        private static Stream Package(byte[] firmware)
        {
            byte[] hash = SHA256.HashData(firmware).Reverse().ToArray();
            // Packet { command { op_code INIT, init { fw_version 1, app_size, hash { SHA256, hash } } } }
            byte[] init = Field(1, Value(1, 1), Field(2, Value(1, 1), Value(7, firmware.Length), Field(8, Value(1, 3), Field(2, hash))));
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, data) in new[] { ("manifest.json", Encoding.UTF8.GetBytes("{\"manifest\":{\"application\":{\"bin_file\":\"app.bin\",\"dat_file\":\"app.dat\"}}}")), ("app.dat", init), ("app.bin", firmware) })
                {
                    using (Stream entry = archive.CreateEntry(name).Open())
                        entry.Write(data, 0, data.Length);
                }
            }
            stream.Position = 0;
            return stream;
        }

        private static byte[] Varint(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Add((byte)((value & 0x7F) | (value > 0x7F ? 0x80 : 0)));
                value >>= 7;
            }
            while (value != 0);
            return bytes.ToArray();
        }

        private static byte[] Value(int number, long value) => Varint(number << 3).Concat(Varint(value)).ToArray();

        private static byte[] Field(int number, params byte[][] body)
        {
            byte[] bytes = body.SelectMany(b => b).ToArray();
            return Varint(number << 3 | 2).Concat(Varint(bytes.Length)).Concat(bytes).ToArray();
        }

        private static PeripheralDiscoveredEventArgs Scan(ICentral central, Action start)
        {
            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (s, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            start();
            found.TryTake(out var result, 1000);
            central.PeripheralDiscovered -= handler;
            central.StopScan();
            return result;
        }

        private static string Take(BlockingCollection<string> received)
        {
            return received.TryTake(out var text, 3000) ? text : "nothing";
        }
    }
}
