using System;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using AdapterConfiguration = Talralor.Bluetooth.Connectivity.Adapter.S132v7.Configuration;
using S140v7Configuration = Talralor.Bluetooth.Connectivity.Adapter.S140v7.Configuration;

namespace Talralor.BleLibrary.Nordic.S140v7.Local
{
    /// <summary>
    /// Central on a Nordic S140v7 connectivity dongle, on a COM port or on the HID tester. The
    /// dongle speaks the same serialization as the S132v7 one, so the S132v7 front end's chain
    /// (TransportHdlc, Softdevice, Adapter) and peripherals run it; the adapter takes the S140v7
    /// settings, and initialization and scans run as this front end's tasks.
    /// </summary>
    public class Central : Talralor.BleLibrary.Nordic.S132v7.Local.Central, ICentral
    {
        public Central(string port, string bondFolder)
            : this(new InterfaceComport(port, null), bondFolder)
        {
        }

        /// <param name="iface">A COM port (InterfaceComport) or the HID tester (InterfaceHid).</param>
        public Central(IInterface iface, string bondFolder)
            : this(OpenConnection(iface), bondFolder)
        {
        }

        internal Central(IConnection connection, string bondFolder)
            : base(ApplyConfiguration(connection), bondFolder)
        {
            TaskController.TaskCompleted += InitializeTaskCompleted;
            TaskController.Enqueue(new InitializeTask(this), int.MaxValue);
        }

        static IConnection OpenConnection(IInterface iface)
        {
            if (iface.GetType() == typeof(InterfaceComport))
            {
                return new ConnectionNative(((InterfaceComport)iface).Port, 1000000, 8,
                    System.IO.Ports.StopBits.One, System.IO.Ports.Parity.None, System.IO.Ports.Handshake.RequestToSend);
            }
            if (iface.GetType() == typeof(InterfaceHid))
            {
                return new Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net.Connection((InterfaceHid)iface);
            }
            throw new Exception("Interface type not supported");
        }

        /// <summary>
        /// The adapter reads its settings when the base constructor creates it, so the S140v7
        /// settings are handed on first.
        /// </summary>
        static IConnection ApplyConfiguration(IConnection connection)
        {
            AdapterConfiguration.LescDebugMode = S140v7Configuration.LescDebugMode;
            AdapterConfiguration.MaxAttMtu = S140v7Configuration.MaxAttMtu;
            AdapterConfiguration.MinKeySize = S140v7Configuration.MinKeySize;
            AdapterConfiguration.MaxKeySize = S140v7Configuration.MaxKeySize;
            return connection;
        }

        void InitializeTaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            InitializeTask task = e.Task as InitializeTask;
            if (task == null || e.Result != BleResult.SUCCESS)
                return;
            foreach (var item in task.Information)
            {
                if (!SystemInformation.ContainsKey(item.Key))
                    SystemInformation.Add(item.Key, item.Value);
            }
        }

        public new void StartScan()
        {
            StartScan((Uuid[])null);
        }

        public new void StartScan(string[] uuids)
        {
            Uuid[] result = new Uuid[uuids.Length];
            for (int i = 0; i < uuids.Length; i++)
                result[i] = new Uuid(uuids[i]);
            StartScan(result);
        }

        public new void StartScan(Uuid[] uuids)
        {
            Talralor.BleLibrary.Nordic.S132v7.UsageValidator.GetInstance().EnsureUnlocked();
            Log.Info("Scan for peripheral started");
            TaskController.Enqueue(new ScanStartTask(this, BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow,
                BleConfiguration.SearchScanActive, uuids, BleConfiguration.SearchScanFilterDuplicates), int.MaxValue);
        }

        public new void StopScan()
        {
            Log.Info("Scan for peripheral stopped");
            TaskController.Enqueue(new ScanStopTask(this), int.MaxValue);
        }
    }
}
