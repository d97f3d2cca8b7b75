/*
 * Opens a link to a remote device as a schedulable task: the constructor records the central, the
 * target device and whether peer address resolution is requested, and Run asks the central's host
 * adapter to connect using the connection timing values from BleConfiguration. The resulting
 * connection object is kept in Connection for the caller to collect after Run returns Success. It
 * implements ITask directly rather than deriving from ConnectionTask, whose constructor throws
 * when the device is not yet connected.
 */
using System;
using System.Text;
using System.Threading;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Hci;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class ConnectTask : ITask
    {
        public RemoteDevice RemoteDevice { get; }
        public Central Central { get; }

        private ILog Log => Central.Log;

        bool _peerAddressResolutionEnabled;
        public bool peerAddressResolutionEnabled { get => _peerAddressResolutionEnabled; private set => _peerAddressResolutionEnabled = value; }

        Talralor.Bluetooth.Adapter.IConnection _connection;
        public Talralor.Bluetooth.Adapter.IConnection Connection { get => _connection; private set => _connection = value; }
        internal ConnectTask(Central central, RemoteDevice remoteDevice, bool peerAddressResolutionEnabled)
        {
            Central = central;
            RemoteDevice = remoteDevice;
            this.peerAddressResolutionEnabled = peerAddressResolutionEnabled;
        }

        /// <summary>
        /// The bleDevice argument is not used, because the connection goes through
        /// Central.HostAdapter instead. Any failure is reported as BleResult.Exception with the
        /// exception handed back. Connection then keeps its previous value (null on a fresh task),
        /// because the assignment never completes.
        /// </summary>
        public BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            try
            {
                // The device address is converted to the adapter's address type first.
                // taskExecutionTimeOut is passed straight through to the adapter's connect call.
                Connection = Central.HostAdapter.Connect(AddressConverter.Convert(RemoteDevice.Address),
                                                        BleConfiguration.ConnectScanInterval,
                                                        BleConfiguration.ConnectScanWindow,
                                                        BleConfiguration.ConnectMinInterval,
                                                        BleConfiguration.ConnectMaxInterval,
                                                        BleConfiguration.ConnectSlaveLatency,
                                                        BleConfiguration.ConnectSupervisionTimeout,
                                                        taskExecutionTimeOut,
                                                        peerAddressResolutionEnabled,
                                                        2,
                                                        cancellationToken);
                return BleResult.Success;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.Exception;
            }
        }


        public bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }

        public override string ToString()
        {
            return $"Connect (Address:{RemoteDevice.Address.ToExtendedString()})";
        }

    }
}
