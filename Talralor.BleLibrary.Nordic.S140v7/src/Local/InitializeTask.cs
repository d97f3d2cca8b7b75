/*
 * Collects identity details of the host adapter when run. It converts the adapter's local address,
 * logs it, and fills a string dictionary with that address and the application, bootloader,
 * softdevice and hardware descriptions taken from the transport. Callers read LocalAddress and
 * Information after Run returns SUCCESS.
 */
namespace Talralor.BleLibrary.Nordic.S140v7.Local
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Talralor.BleLibrary.Adapter;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;
    using Talralor.BleLibrary.Remote;

    internal sealed class InitializeTask : ITask
    {
        private const string TaskName = "Talralor.BleLibrary.Nordic.S140v7.Local.TaskInitialize";

        /// <summary>
        /// Owner whose Log and HostAdapter are read by the Log property and by Run; set by the
        /// constructor.
        /// </summary>
        private Central central;
        private BluetoothAddress localAddress;
        private IDictionary<string, string> information;

        private ILog Log
        {
            get { return Central.Log; }
        }

        private Central Central
        {
            get { return this.central; }
            set { this.central = value; }
        }

        public BluetoothAddress LocalAddress
        {
            get { return this.localAddress; }
            set { this.localAddress = value; }
        }

        public IDictionary<string, string> Information
        {
            get { return this.information; }
            private set { this.information = value; }
        }

        internal InitializeTask(Central central)
        {
            Central = central;
            // Created up front so Information is not null even before the first Run.
            Information = new Dictionary<string, string>();
        }

        public bool IsParallelExecutionProhibited(ITask task)
        {
            // False for every task passed in, so this task never asks to be kept apart from
            // another one.
            return false;
        }

        public BleResult Run(IAdapter adapter, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            // Clearing first lets Run be called again: Dictionary.Add throws on a key that is
            // already present, so a second run would fail at the first Add.
            Information.Clear();
            // Must come before the entries below, which read the converted address.
            LocalAddress = Mapper.Convert(Central.HostAdapter.LocalAddress);
            Log.InfoFormat("Local Address: {0}", LocalAddress.ToExtendedString());
            Information.Add("Local Address", LocalAddress.ToExtendedString());
            // Each remaining entry is the ToString text of a transport info object, so its format
            // is whatever that type prints.
            Information.Add("Application", Central.HostAdapter.Softdevice.Transport.ApplicationInfo.ToString());
            Information.Add("Bootloader", Central.HostAdapter.Softdevice.Transport.BootloaderInfo.ToString());
            Information.Add("Softdevice", Central.HostAdapter.Softdevice.Transport.SoftdeviceInfo.ToString());
            Information.Add("Hardware", Central.HostAdapter.Softdevice.Transport.HardwareInfo.ToString());
            // SUCCESS whenever no call above throws; an exception from the host objects leaves Run
            // directly rather than through the out parameter, and Information then keeps only the
            // entries added so far.
            return BleResult.SUCCESS;
        }

        public override string ToString()
        {
            return "Initialize communication";
        }
    }
}
