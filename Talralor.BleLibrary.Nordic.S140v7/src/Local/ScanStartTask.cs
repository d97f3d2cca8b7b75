/*
 * Starts a device scan on the host adapter with settings fixed at construction. The constructor
 * stores the interval, window, active flag and duplicate policy as given, and converts the
 * caller's Uuid array element by element into the Bluetooth core Uuid type. Run then passes all
 * five values to HostAdapter.StartScan and reports success.
 */
namespace Talralor.BleLibrary.Nordic.S140v7.Local
{
    using System;
    using System.Threading;
    using Talralor.BleLibrary.Adapter;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;

    internal sealed class ScanStartTask : ITask
    {
        private const string TaskName = "Talralor.BleLibrary.Nordic.S140v7.Local.TaskStartScan";

        private bool active;
        /// <summary>
        /// Interval and Window are not range-checked here; they go unchanged to StartScan.
        /// </summary>
        private ushort interval;
        private ushort window;
        /// <summary>
        /// Null when the caller gave no UUID filter; otherwise the same length and order as the
        /// caller's array.
        /// </summary>
        private Talralor.Bluetooth.Core.Uuid[] uuids;
        private bool allowDuplicates;
        private Central central;

        public bool Active
        {
            get { return this.active; }
            set { this.active = value; }
        }

        public ushort Interval
        {
            get { return this.interval; }
            set { this.interval = value; }
        }

        public ushort Window
        {
            get { return this.window; }
            set { this.window = value; }
        }

        public Talralor.Bluetooth.Core.Uuid[] Uuids
        {
            get { return this.uuids; }
            set { this.uuids = value; }
        }

        public bool AllowDuplicates
        {
            get { return this.allowDuplicates; }
            set { this.allowDuplicates = value; }
        }

        private ILog Log
        {
            get { return Central.Log; }
        }

        private Central Central
        {
            get { return this.central; }
            set { this.central = value; }
        }

        internal ScanStartTask(Central central, ushort interval, ushort window, bool active, Uuid[] uuids, bool allowDuplicates)
        {
            Central = central;
            Interval = interval;
            Window = window;
            Active = active;
            // The conversion builds a new array, so replacing elements in the caller's array
            // afterwards does not change what this task scans for.
            Uuids = ConvertUuids(uuids);
            AllowDuplicates = allowDuplicates;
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
            // SUCCESS is returned once StartScan returns; anything StartScan throws propagates out
            // of Run.
            Central.HostAdapter.StartScan(Interval, Window, Active, Uuids, AllowDuplicates);
            return BleResult.SUCCESS;
        }

        public override string ToString()
        {
            return "Start scan for devices";
        }

        /// <summary>
        /// Null maps to null rather than to an empty array, and an empty array yields an empty
        /// array. Example: three UUIDs in give a three-element array whose element i is
        /// Mapper.Convert(uuids[i]).
        /// </summary>
        private static Talralor.Bluetooth.Core.Uuid[] ConvertUuids(Uuid[] uuids)
        {
            if (uuids == null)
                return null;
            var units = new Talralor.Bluetooth.Core.Uuid[uuids.Length];
            for (int i = 0; i < units.Length; i++)
                units[i] = Mapper.Convert(uuids[i]);
            return units;
        }
    }
}
