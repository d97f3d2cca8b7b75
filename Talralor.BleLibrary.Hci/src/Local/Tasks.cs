/*
 * Three tasks that act on a Central's host adapter: one reads the local address, controller
 * version and LE feature flags into a string dictionary, one starts a scan with stored timing and
 * UUID filter settings, and one stops scanning. Each Run ignores the dongle, timeout and
 * cancellation token it is given, sets exception to null, works only through Central.HostAdapter
 * and returns BleResult.Ok. None of the tasks prohibits parallel execution with any other task, so
 * any ordering between start, stop and initialize is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Hci.Local
{
    /// <summary>
    /// Initialize the BLE dongle.
    /// </summary>
    internal sealed class InitializeTask : ITask
    {
        /// <summary>
        /// Class name, to be used in error messages.
        /// </summary>
        private const string ClassName = "Talralor.BleLibrary.Hci.Local.TaskInitialize";

        /// <summary>
        /// Central that the task is to run on.
        /// </summary>
        private Central central;

        /// <summary>
        /// Local address.
        /// </summary>
        public BluetoothAddress Address { get; set; }

        /// <summary>
        /// Local parameters.
        /// </summary>
        public IDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Resolved through Central on each access, so logging works only after the constructor has
        /// assigned Central.
        /// </summary>
        private ILog log { get { return Central.Log; } }
        private Central Central { get { return central; } set { central = value; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal InitializeTask(Central central)
        {
            // Run reads everything through Central.HostAdapter, so the central passed here must
            // not be null by the time Run is called.
            Central = central;
            // Created once per task; each Run clears and refills this same instance, so a caller
            // holding the reference sees its contents replaced rather than getting a new
            // dictionary.
            Parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Clearing Parameters first is required because Dictionary.Add throws on a duplicate key,
        /// so a second Run would otherwise fail at "Local Address". The out exception is always
        /// null; anything thrown by the adapter or converter escapes Run instead of being reported
        /// through it.
        /// </summary>
        public BleResult Run(IAdapter dongle, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            // clear parameters
            Parameters.Clear();

            // set local address of adapter
            Address = AddressConverter.Convert(Central.HostAdapter.LocalAddress);
            // The extended string form of the converted address is both logged and stored, so the
            // log line and the dictionary entry match.
            log.InfoFormat("Local Address: {0}", Address.ToExtendedString());
            Parameters.Add("Local Address", Address.ToExtendedString());

            // read BLE parameters
            Parameters.Add("HCI Version", string.Format("{0} - Revision {1}", Talralor.Bluetooth.Core.Utility.GetText(Central.HostAdapter.HostController.LocalVersionInformation.HciVersion), Central.HostAdapter.HostController.LocalVersionInformation.HciRevision));
            // The subversion is shown as four uppercase hex digits, for example a value of 31
            // becomes "0x001F"; the manufacturer code below uses the same format.
            Parameters.Add("LMP Version", string.Format("{0} - (Subversion 0x{1:X4})", Talralor.Bluetooth.Core.Utility.GetText(Central.HostAdapter.HostController.LocalVersionInformation.LmpVersion), Central.HostAdapter.HostController.LocalVersionInformation.LmpSubversion));
            Parameters.Add("Manufacturer Code", string.Format("0x{0:X4}", Central.HostAdapter.HostController.LocalVersionInformation.ManufacturerCode));
            // This key and the next one end with a space, and lookups must use the key exactly as
            // written, trailing space included.
            Parameters.Add("LE Encryption ", Central.HostAdapter.HostController.LocalSupportedFeatures.LEEncryption ? "supported" : "not supported");
            Parameters.Add("Connection Parameters Request Procedure ", Central.HostAdapter.HostController.LocalSupportedFeatures.ConnectionParametersRequestProcedure ? "supported" : "not supported");
            // Each feature flag becomes the text "supported" when true and "not supported" when
            // false.
            Parameters.Add("Extended Reject Indication", Central.HostAdapter.HostController.LocalSupportedFeatures.ExtendedRejectIndication ? "supported" : "not supported");
            Parameters.Add("Slave-initiated Features Exchange", Central.HostAdapter.HostController.LocalSupportedFeatures.SlaveInitiatedFeaturesExchange ? "supported" : "not supported");
            Parameters.Add("LE Ping", Central.HostAdapter.HostController.LocalSupportedFeatures.LEPing ? "supported" : "not supported");
            Parameters.Add("LE Data Packet Length Extension", Central.HostAdapter.HostController.LocalSupportedFeatures.LEDataPacketLengthExtension ? "supported" : "not supported");
            Parameters.Add("LL Privacy", Central.HostAdapter.HostController.LocalSupportedFeatures.LLPrivacy ? "supported" : "not supported");
            Parameters.Add("Extended Scanner Filter Policies", Central.HostAdapter.HostController.LocalSupportedFeatures.ExtendedScannerFilterPolicies ? "supported" : "not supported");
            Parameters.Add("LE 2M PHY", Central.HostAdapter.HostController.LocalSupportedFeatures.LE2MPHY ? "supported" : "not supported");
            Parameters.Add("Stable Modulation Index - Transmitter", Central.HostAdapter.HostController.LocalSupportedFeatures.StableModulationIndexTransmitter ? "supported" : "not supported");
            Parameters.Add("Stable Modulation Index - Receiver", Central.HostAdapter.HostController.LocalSupportedFeatures.StableModulationIndexReceiver ? "supported" : "not supported");
            Parameters.Add("LE Coded PHY", Central.HostAdapter.HostController.LocalSupportedFeatures.LECodedPHY ? "supported" : "not supported");
            Parameters.Add("LE Extended Advertising", Central.HostAdapter.HostController.LocalSupportedFeatures.LEExtendedAdvertising ? "supported" : "not supported");
            Parameters.Add("LE Periodic Advertising", Central.HostAdapter.HostController.LocalSupportedFeatures.LEPeriodicAdvertising ? "supported" : "not supported");
            Parameters.Add("Channel Selection Algorithm #2", Central.HostAdapter.HostController.LocalSupportedFeatures.ChannelSelectionAlgorithm2 ? "supported" : "not supported");
            Parameters.Add("LE Power Class 1", Central.HostAdapter.HostController.LocalSupportedFeatures.LEPowerClass1 ? "supported" : "not supported");

            // Ok is returned unconditionally once every entry has been added.
            return BleResult.Ok;
        }

        /// <summary>
        /// Returns false for every task, so the scheduler may run initialization alongside any
        /// other task.
        /// </summary>
        public bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }

        public override string ToString()
        {
            return "Initialize communication";
        }

    }

    /// <summary>
    /// Starts a scan for devices in range.
    /// </summary>
    internal sealed class StartScanTask : ITask
    {
        /// <summary>
        /// Class name, to be used in error messages.
        /// </summary>
        private const string ClassName = "Talralor.BleLibrary.Hci.Local.TaskStartScan";

        /// <summary>
        /// True requests an active scan; the value is passed to StartScan unchanged.
        /// </summary>
        private bool active;

        /// <summary>
        /// Passed to the adapter as is; this class applies no range check and does not compare it
        /// with the scan window.
        /// </summary>
        private ushort scanInterval;

        private ushort scanWindow;

        /// <summary>
        /// Holds UUIDs already converted to the core type; null when the constructor received a
        /// null filter.
        /// </summary>
        private Bluetooth.Core.Uuid[] filter;

        /// <summary>
        /// Forwarded as the last StartScan argument.
        /// </summary>
        private bool allowDuplicates;

        /// <summary>
        /// Central that the task is to run on.
        /// </summary>
        private Central central;

        public bool Active
        {
            get { return active; }

            set { active = value; }
        }

        public ushort ScanInterval
        {
            get { return scanInterval; }

            set { scanInterval = value; }
        }

        public ushort ScanWindow
        {
            get { return scanWindow; }

            set { scanWindow = value; }
        }

        /// <summary>
        /// Unlike the constructor, this setter takes core UUIDs directly and applies no conversion.
        /// </summary>
        public Bluetooth.Core.Uuid[] Filter
        {
            get { return filter; }

            set { filter = value; }
        }

        public bool AllowDuplicates
        {
            get { return allowDuplicates; }

            set { allowDuplicates = value; }
        }

        /// <summary>
        /// Maps each library UUID to the core type by index, keeping order and length: null input
        /// gives null, and an empty array gives an empty array.
        /// </summary>
        private static Bluetooth.Core.Uuid[] Convert(Uuid[] servicesUuid)
        {
            if (servicesUuid == null)
            {
                return null;
            }

            Bluetooth.Core.Uuid[] convertedUuids = new Bluetooth.Core.Uuid[servicesUuid.Length];
            for (int i = 0; i < convertedUuids.Length; i++)
            {
                convertedUuids[i] = AddressConverter.Convert(servicesUuid[i]);
            }

            return convertedUuids;
        }

        private ILog log { get { return Central.Log; } }
        private Central Central { get { return central; } set { central = value; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal StartScanTask(Central central, ushort scanInterval, ushort scanWindow, bool active, Uuid[] filter, bool allowDuplicates)
        {
            Central = central;
            ScanInterval = scanInterval;
            ScanWindow = scanWindow;
            Active = active;
            // Conversion happens once here, so later changes to the caller's array do not affect
            // the filter this task uses.
            Filter = Convert(filter);
            AllowDuplicates = allowDuplicates;
        }

        public BleResult Run(IAdapter dongle, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            // The five stored settings are passed positionally, so their order must match the
            // adapter's StartScan parameters.
            Central.HostAdapter.StartScan(ScanInterval, ScanWindow, Active, Filter, AllowDuplicates);

            return BleResult.Ok;
        }

        /// <summary>
        /// Always false, so a start task is not kept apart from a stop or initialize task by this
        /// check.
        /// </summary>
        public bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }

        public override string ToString()
        {
            return "Start scan for devices";
        }

    }

    /// <summary>
    /// Stop scanning for devices.
    /// </summary>
    internal sealed class StopScanTask : ITask
    {
        /// <summary>
        /// Class name, to be used in error messages.
        /// </summary>
        private const string ClassName = "Talralor.BleLibrary.Hci.Local.TaskStopScan";

        /// <summary>
        /// Central that the task is to run on.
        /// </summary>
        private Central central;

        private ILog log { get { return Central.Log; } }
        private Central Central { get { return central; } set { central = value; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal StopScanTask(Central central)
        {
            // The central's host adapter is the one StopScan is called on, so it should be the
            // same central that the start task used.
            Central = central;
        }

        public BleResult Run(IAdapter dongle, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            // The adapter's stop call is made unconditionally; this task does not track whether a
            // scan is running.
            Central.HostAdapter.StopScan();

            return BleResult.Ok;
        }

        /// <summary>
        /// Returns false for every task, so stopping can be scheduled alongside any other task.
        /// </summary>
        public bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }

        /// <summary>
        /// The text returned here is the task's readable description.
        /// </summary>
        public override string ToString()
        {
            return "Stop scan for devices";
        }

    }

}
