/*
 * Base for the peripheral tasks: it binds each task to one BasicPeripheral, exposes that
 * peripheral's logger and leaves Run to subclasses. By default a task never forbids running in
 * parallel with another, and establish, teardown and update keep that default.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extension
{
    internal abstract class PeripheralTaskBase : ITask
    {
        private BasicPeripheral _peripheral;

        protected BasicPeripheral Peripheral
        {
            get { return _peripheral; }
            private set { _peripheral = value; }
        }

        /// <summary>
        /// Delegates to the peripheral's logger, so task messages land in the peripheral's log.
        /// </summary>
        protected ILog Log => Peripheral.Log;

        protected PeripheralTaskBase(BasicPeripheral peripheral)
        {
            // Rejecting null here lets every task use Peripheral and Log without checks.
            if (peripheral == null) throw new ArgumentNullException(nameof(peripheral));
            Peripheral = peripheral;
        }

        public abstract BleResult Run(IAdapter adapter, out Exception exception, int startCount, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Returning false lets any other task run alongside this one; override it to serialize
        /// with specific tasks.
        /// </summary>
        public virtual bool IsParallelExecutionProhibited(ITask otherTask)
        {
            return false;
        }
    }
}
