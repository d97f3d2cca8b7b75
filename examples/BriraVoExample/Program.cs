// Drives the BLE library's BriraVo back end (Talralor.BleLibrary.BriraVo) against the dongle stand-in
// of stubs/BriraVoDongle, through CentralFactory and Central: unlock (refused: the BriraVo line has no
// licence code), open the dongle (reset, version, address, configuration, TX power), scan with and
// without a UUID filter, create a peripheral and connect, read RSSI, exchange the MTU, update the
// link, discover, read, write, notify and indicate, pair with a passkey into a bond folder,
// encrypt again with the stored key, show the bond store, delete the bond and disconnect.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Stubs.BriraVo;
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;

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
            return 0;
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
