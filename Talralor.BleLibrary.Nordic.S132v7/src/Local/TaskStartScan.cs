using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    /// <summary>Task to start scan for nearby Bluetooth devices.</summary>
    internal sealed class TaskStartScan : ITask
    {
        const String LogName = "Talralor.BleLibrary.Nordic.S132v7.Local.TaskStartScan";
        Boolean isActive;
        UInt16 interval;
        UInt16 window;
        Uuid[] serviceUuids;
        Boolean filterDuplicates;
        Central futureCentral;

        #region Properties

        /// <summary>Should the scan be active or passive.</summary>
        public Boolean IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>Scanner interval value in hardware units (0.625 us).</summary>
        public UInt16 Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>Scanner window value in hardware units (0.625 us).</summary>
        public UInt16 Window
        {
            get { return window; }
            set { window = value; }
        }

        /// <summary>UUID array of discoverable services.</summary>
        public Uuid[] ServiceUuids
        {
            get { return serviceUuids; }
            set { serviceUuids = value; }
        }

        /// <summary>Only filter request address.</summary>
        public Boolean FilterDuplicates
        {
            get { return filterDuplicates; }
            set { filterDuplicates = value; }
        }

        ILog Logger { get { return FutureCentral.Log; } }
        Central FutureCentral { get { return futureCentral; } set { futureCentral = value; } }

        #endregion

        #region Construction

        /// <param name="futureCentral">Central object that this task must be executed on.</param>
        /// <param name="isActive">Should scanning be active or passive.</param>
        /// <param name="interval">Scanner interval value in hardware units (0.625 us).</param>
        /// <param name="window">Scanner window value in hardware units (0.625 us).</param>
        /// <param name="serviceUuids">UUID array of discoverable services.</param>
        /// <param name="filterDuplicates">Only filter request address.</param>
        internal TaskStartScan(Central futureCentral, UInt16 interval, UInt16 window, Boolean isActive, Uuid[] serviceUuids, Boolean filterDuplicates)
        {
            FutureCentral = futureCentral;
            Interval = interval;
            Window = window;
            IsActive = isActive;
            // The UUIDs are converted once at construction, so a later change to the caller's
            // array does not affect this task.
            ServiceUuids = ConvertUuids(serviceUuids);
            FilterDuplicates = filterDuplicates;
        }

        #endregion

        #region Functions

        /// <summary>Returns false, as other tasks can run while this task is executed.</summary>
        public Boolean IsParallelExecutionProhibited(ITask task)
        {
            // Returning false lets this task run alongside any other, including a stop scan task.
            return false;
        }

        /// <summary>Run the task defined by this interface by executing the needed adapter calls.</summary>
        /// <param name="adapter">Adapter used to execute the task.</param>
        /// <param name="innerException">Exception, if any occurs during execution.</param>
        /// <param name="msTimeout">Millisecond timeout for task completion</param>
        public BleResult Run(IAdapter adapter, out Exception innerException, Int32 msTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            innerException = null;

            // Arguments are passed straight through in the host adapter's order, which differs
            // from this constructor's order (isActive comes third here but is passed after
            // window); keep the two in step when editing either.
            FutureCentral.HostAdapter.StartScan(Interval, Window, IsActive, ServiceUuids, FilterDuplicates);

            // Success is reported as soon as the start call returns; only an exception from that
            // call reports failure.
            return BleResult.BleSuccess;
        }

        /// <summary>Return a human readable string representation of this object.</summary>
        public override String ToString() { return String.Format("Start scan for devices"); }

        /// <summary>
        /// Returns null for null input, so no service filter is passed on; an empty array gives an
        /// empty array.
        /// </summary>
        static Uuid[] ConvertUuids(Uuid[] uuids)
        {
            if (uuids == null)
                return null;

            // A new array is built instead of converting in place, leaving the caller's array
            // unchanged.
            Uuid[] converted = new Uuid[uuids.Length];
            for (Int32 i = 0; i < converted.Length; i++)
                converted[i] = BleConverter.Convert(uuids[i]);

            return converted;
        }

        #endregion
    }
}
