/*
 * Runs the provider from an UpdateSetup against the enhanced peripheral, passing its source,
 * options and the task's cancellation token, and reports Success or Failure through Completed.
 */
using Talralor.BleLibrary.Utility;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Extention
{
	/// <summary>
	///     Updates an enhanced peripheral using the provided provider
	/// </summary>
	internal class TaskUpdate : TaskEnhancedPeripheral
	{
		/// <summary>
		/// Supplied at construction and used as is by Start; unlike the establish and teardown
		/// tasks, no State change is made here.
		/// </summary>
		private UpdateSetup setup;

		public TaskUpdate(EnhancedPeripheral peripheral, UpdateSetup setup, CancellationToken cancellationToken = default(CancellationToken)) : base(
			peripheral, cancellationToken)
		{
			this.setup = setup;
		}

		protected override void Start()
		{
			Exception exception = null;
			try
			{
				Log.Debug(ToString() + " - Update started");
				setup.Provider.Update(Peripheral, setup.Source, setup.Options, CancellationToken);
				Log.Debug(ToString() + " - Update done");
			}
			catch (BleException me)
			{
				exception = me;
				Log.Info($"{ToString()} - Update failed ({me.Result})");
			}
			catch (Exception e)
			{
				exception = e;
				Log.Error(ToString() + " - Update failed", e);
			}

			if (exception != null)
			{
				Completed(BleResult.Failure, exception);
				return;
			}
			
			Completed(BleResult.Success);
		}
	}
}
