using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    /// <summary>Task to initialize communication with the Bluetooth adapter.</summary>
    internal sealed class TaskInitialize : ITask
    {
        const String LogName = "Talralor.BleLibrary.Nordic.S132v7.Local.TaskInitialize";
        Central futureCentral;
        BleLibrary.Remote.BluetoothAddress localAddress;
        IDictionary<String, String> information;

        #region Properties

        ILog Logger { get { return FutureCentral.Log; } }
        Central FutureCentral { get { return futureCentral; } set { futureCentral = value; } }

        /// <summary>BLE library address of the Bluetooth adapter.</summary>
        public BleLibrary.Remote.BluetoothAddress LocalAddress
        {
            get { return localAddress; }
            set { localAddress = value; }
        }

        /// <summary>Dictionary containing all central information.</summary>
        public IDictionary<String, String> Information
        {
            get { return information; }
            private set { information = value; }
        }

        #endregion

        #region Construction

        /// <param name="futureCentral">Central object that this task must be executed on.</param>
        internal TaskInitialize(Central futureCentral)
        {
            FutureCentral = futureCentral;
            Information = new Dictionary<String, String>();
        }

        #endregion

        #region Functions

        /// <summary>Returns false, as other tasks can run while this task is executed.</summary>
        public Boolean IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }

        /// <summary>Run the task defined by this interface by executing the needed adapter calls.</summary>
        /// <param name="adapter">Adapter used to execute the task.</param>
        /// <param name="innerException">Exception, if any occurs during execution.</param>
        /// <param name="msTimeout">Millisecond timeout for task completion</param>
        public BleResult Run(IAdapter adapter, out Exception innerException, Int32 msTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The out parameter must be assigned on every path; it stays null because nothing here
            // is caught.
            innerException = null;

            // Clearing first lets the task be run again; without it the Add calls below would
            // throw on keys already present from an earlier run.
            Information.Clear();

            // The adapter address is converted into the library's own address type before it is
            // logged and stored, so both show the same extended string.
            LocalAddress = BleConverter.Convert(FutureCentral.HostAdapter.LocalAddress);

            Logger.InfoFormat("Local Address: {0}", LocalAddress.ToExtendedString());
            // Each key is added once per run; adding the same key twice in one run would throw, so
            // every entry needs a distinct key.
            Information.Add("Local Address", LocalAddress.ToExtendedString());

            // The four version entries are read from the transport of the host adapter, not from
            // the adapter passed to Run; a null info object here would throw and no result would
            // be returned.
            Information.Add("Application", FutureCentral.HostAdapter.Softdevice.Transport.ApplicationInfo.ToString());
            Information.Add("Bootloader", FutureCentral.HostAdapter.Softdevice.Transport.BootloaderInfo.ToString());
            Information.Add("Softdevice", FutureCentral.HostAdapter.Softdevice.Transport.SoftdeviceInfo.ToString());
            Information.Add("Hardware", FutureCentral.HostAdapter.Softdevice.Transport.HardwareInfo.ToString());

            // Success is returned unconditionally, since every failure path above surfaces as an
            // exception rather than a result code.
            return BleResult.BleSuccess;
        }

        /// <summary>Return a human readable string representation of this object.</summary>
        public override String ToString() { return String.Format("Initialize communication"); }

        #endregion
    }
}
