/*
 * Wraps three link changes on an established connection (data length, connection parameters and
 * PHY) as tasks that an adapter runs through Run. The shared base captures the central, the
 * peripheral and that peripheral's connection once, at construction, and refuses peripherals that
 * are not connected. Each Run checks again for disconnection, calls one update method on the
 * captured connection, and turns the outcome into a BleResult. The results are Success,
 * NotConnected, ConnectionLost for a lost link, or InternalError with the exception handed back
 * through the out parameter. No task here forbids parallel execution with another task.
 */
using System;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;
using Talralor.DotNETLibrary.Log;
using GapPhy = Talralor.Bluetooth.Core.Gap.Phy;
using RemotePhy = Talralor.BleLibrary.Remote.Phy;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal abstract class ConnectionTask : ITask
    {
        private readonly Peripheral peripheral;
        private readonly Central central;
        private readonly IConnection connection;

        internal ConnectionTask(Central central, Peripheral peripheral)
        {
            this.central = central;
            this.peripheral = peripheral;
            // The connection is read once here, so the task keeps using this object even if the
            // peripheral's Connection property later changes.
            connection = Peripheral.Connection;

            // Any one failing condition throws BleException with NotConnected, so a task can never
            // be built for a peripheral without a live connection.
            if (!Peripheral.IsConnected || Connection == null || Peripheral.IsDisconnected)
                throw new BleException(BleResult.NotConnected);
        }

        public Peripheral Peripheral
        {
            get { return peripheral; }
        }

        public Central Central
        {
            get { return central; }
        }

        public IConnection Connection
        {
            get { return connection; }
        }

        private ILog Log
        {
            get { return Central.Log; }
        }

        public abstract BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// The base allows every task to run alongside this one, and none of the subclasses below
        /// override it.
        /// </summary>
        public virtual bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }
    }

    internal sealed class DataLengthUpdateTask : ConnectionTask
    {
        private ushort maxTxOctets;

        internal DataLengthUpdateTask(Central central, Peripheral peripheral, ushort maxTxOctets)
            : base(central, peripheral)
        {
            MaxTxOctets = maxTxOctets;
        }

        public ushort MaxTxOctets
        {
            get { return maxTxOctets; }
            private set { maxTxOctets = value; }
        }

        #region ITask Members

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            exception = null;

            try
            {
                // The link can drop between construction and execution, so this check returns
                // NotConnected without touching the connection.
                if (Peripheral.IsDisconnected)
                    return BleResult.NotConnected;

                // The caller's timeout and cancellation token go straight to the connection; the
                // call returns only after the update completes or throws.
                Connection.UpdateDataLength(MaxTxOctets, timeout, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                // A lost link gets its own result, and the out exception stays null in that case.
                return BleResult.ConnectionLost;
            }
            catch (Exception ex)
            {
                // Every other exception is handed to the caller and mapped to InternalError, so
                // Run itself does not throw for failures inside the try.
                exception = ex;
                return BleResult.InternalError;
            }
        }

        #endregion

        public override string ToString()
        {
            // The handle is printed in hex with at least two digits, so handle 3 shows as 0x03.
            return string.Format("Update data length (Connection:0x{0:X2} MaxTxOctets:{1})", Connection.Handle, MaxTxOctets);
        }
    }

    internal sealed class ParameterUpdateTask : ConnectionTask
    {
        private ParameterSet parameters;

        internal ParameterUpdateTask(Central central, Peripheral peripheral, ParameterSet parameters)
            : base(central, peripheral)
        {
            Parameters = parameters;
        }

        public ParameterSet Parameters
        {
            get { return parameters; }
            private set { parameters = value; }
        }

        #region ITask Members

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            exception = null;

            try
            {
                if (Peripheral.IsDisconnected)
                    return BleResult.NotConnected;

                // The same Interval value fills both of the first two arguments. A fixed 1000 is
                // passed here, so Run's timeout argument has no effect on this task.
                Connection.UpdateParameters(Parameters.Interval, Parameters.Interval, Parameters.SlaveLatency, Parameters.SupervisionTimeout, 1000,
                                            cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionLost;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.InternalError;
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Update connection parameters (Connection:0x{0:X2} {1})", Connection.Handle, Parameters);
        }
    }

    internal sealed class PhyUpdateTask : ConnectionTask
    {
        private PhySet phySettings;

        internal PhyUpdateTask(Central central, Peripheral peripheral, PhySet phySettings)
            : base(central, peripheral)
        {
            PhySettings = phySettings;
        }

        public PhySet PhySettings
        {
            get { return phySettings; }
            private set { phySettings = value; }
        }

        #region ITask Members

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            exception = null;

            try
            {
                // This feature check runs before the disconnection check. Its
                // NotSupportedException is caught below, so an adapter without 2M support yields
                // InternalError even for a disconnected peripheral.
                if (!Central.HostAdapter.LocalSupportedFeatures.LE2MPHY)
                    throw new NotSupportedException("This dongle doesn't support phy update by the application");

                if (Peripheral.IsDisconnected)
                    return BleResult.NotConnected;

                // Rx is passed before Tx. A CodedS2 or unlisted value throws inside ToGapPhy and
                // also ends as InternalError.
                Connection.UpdatePhys(ToGapPhy(PhySettings.Rx), ToGapPhy(PhySettings.Tx), 1000, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionLost;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.InternalError;
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Update phy (Connection:0x{0:X2})", Connection.Handle);
        }

        /// <summary>
        /// Maps the library's PHY enum onto the GAP enum one case at a time, so RemotePhy.Phy2M
        /// becomes GapPhy.Phy2M. CodedS2 is refused with NotSupportedException, and any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private GapPhy ToGapPhy(RemotePhy phy)
        {
            switch (phy)
            {
                case RemotePhy.PhyNone:
                    return GapPhy.PhyNone;
                case RemotePhy.Phy1M:
                    return GapPhy.Phy1M;
                case RemotePhy.CodedS2:
                    throw new NotSupportedException("PHY CodedS2 is not supported");
                case RemotePhy.Phy2M:
                    return GapPhy.Phy2M;
                default:
                    throw new ArgumentOutOfRangeException("phy", phy, null);
            }
        }
    }
}
