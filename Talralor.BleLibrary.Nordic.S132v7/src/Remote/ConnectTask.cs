/*
 * Wraps one connection attempt to a peripheral as a task. Run passes the peripheral's address, the
 * scan and connection parameters from BleConfiguration, the timeout, the auto-connect flag and the
 * token to the central's host adapter. The resulting connection is stored in Connection. A failure
 * is not thrown; it comes back as a Failed result with the exception in the out parameter.
 */
namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
	using System;
	using System.Threading;
	using Talralor.BleLibrary.Adapter;
	using Talralor.BleLibrary.Nordic.S132v7.Local;
	using Talralor.BleLibrary.Utility;
	using Talralor.Bluetooth.Adapter;
	using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;
	using Talralor.DotNETLibrary.Log;
	sealed internal class ConnectTask : ITask
	{
		ILog Log => Peripheral.Log;
		public Peripheral Peripheral => peripheral;
		public Central Central => central;
		public bool AutoConnect { get; private set; }
		public IConnection Connection { get; private set; }
		readonly Central central;
		readonly Peripheral peripheral;
		internal ConnectTask(Central central, Peripheral peripheral, bool autoConnect)
		{
			this.central = central;
			this.peripheral = peripheral;
			AutoConnect = autoConnect;
		}
		public BleResult Run(IAdapter adapter, out Exception exception, int timeout, CancellationToken cancellationToken = default)
		{
			exception = null;
			try
			{
				// If Connect throws, Connection keeps its previous value, which is null unless an
				// earlier Run succeeded.
				Connection = Central.HostAdapter.Connect(BleTypeMapper.ToCoreAddress(Peripheral.Address), BleConfiguration.ConnectScanInterval, BleConfiguration.ConnectScanWindow, BleConfiguration.ConnectMinInterval, BleConfiguration.ConnectMaxInterval, BleConfiguration.ConnectSlaveLatency, BleConfiguration.ConnectSupervisionTimeout, timeout, AutoConnect, 2, cancellationToken);
				return BleResult.Ok;
			}
			catch (Exception ex)
			{
				exception = ex;
				return BleResult.Failed;
			}
		}
		/// <summary>
		/// Reports no conflict with any other task.
		/// </summary>
		public bool IsParallelExecutionProhibited(ITask task)
		{
			return false;
		}
		public override string ToString()
		{
			return $"Connect (Address:{Peripheral.Address.ToExtendedString()})";
		}
	}
}
