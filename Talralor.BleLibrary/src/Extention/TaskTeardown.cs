/*
 * Disconnects the wrapped peripheral using its DisconnectTimeout and the task's cancellation
 * token, then reports Success or Failure through Completed; disconnect errors are caught and
 * logged, not rethrown.
 */
using Talralor.BleLibrary.Utility;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Extention
{
	/// <summary>
	///     Terminates the link to the remote device
	/// </summary>
	internal class TaskTeardown : TaskEnhancedPeripheral
	{
		public TaskTeardown(EnhancedPeripheral peripheral, CancellationToken cancellationToken = default(CancellationToken)) : base(
			peripheral, cancellationToken)
		{
		}

		protected override void Start()
		{
			Exception exception = null;

			if (Peripheral == null)
				throw new Exception("Peripheral is not set (= null)");

			Log.DebugFormat("{0} - Tear down started", ToString());
			try
			{
				Peripheral.Peripheral.Disconnect(Peripheral.DisconnectTimeout, CancellationToken);
				Log.DebugFormat("{0} - Teardown done", ToString());
			}
			catch (BleException e)
			{
				exception = e;
				Log.Info($"{ToString()} - Teardown failed ({e.Result})");
			}
			catch (Exception e)
			{
				exception = e;
				Log.Error(ToString() + " - Teardown failed", e);
			}

			if (exception != null)
			{
				Completed(BleResult.Failure, exception);
			}
			else
			{
				Completed(BleResult.Success);
			}
			// State returns to Idle after Completed in both outcomes, even when the disconnect
			// failed, so a later establish task passes its Idle check.
			Peripheral.State = PeripheralState.Idle;
		}
	}
}
