/*
 * Runs the connect sequence on the wrapped peripheral: connect, optional service discovery,
 * best-effort negotiation of data length, PHY, ATT MTU and connection parameters, then
 * initialization. If initialization returns an update setup, its provider runs and the whole
 * sequence repeats from connect until initialization returns null. The enhanced peripheral's State
 * is moved forward at each stage and set to Ready on success. Errors from connect, discovery,
 * initialization or the provider are caught and reported through Completed as Failure, while
 * negotiation errors are only logged.
 */
using Talralor.BleLibrary.Utility;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Extention
{
	/// <summary>
	///     Initiate link to the remote device
	///     and execute the initiation provider
	/// </summary>
	internal class TaskEstablish : TaskEnhancedPeripheral
	{
		public TaskEstablish(EnhancedPeripheral peripheral, CancellationToken cancellationToken = default(CancellationToken)) : base(
			peripheral, cancellationToken)
		{
		}

		protected override void Start()
		{
			var localPeripheral = Peripheral?.Peripheral;

			// Only an Idle peripheral may be established; any other state completes with
			// ConnectionAlreadyEstablished and leaves State unchanged.
			if (Peripheral.State != PeripheralState.Idle)
			{
				// This is most likely a programmers mistake!
				Completed(BleResult.ConnectionAlreadyEstablished);
				return;
			}

			Exception exception = null;

			// This throw sits before the try block, so it propagates out of Start rather than
			// completing the task with Failure.
			if (localPeripheral == null)
				throw new Exception("Peripheral is not set (= null)");

			Log.Debug(ToString() + " - Establish started");
			try
			{
				UpdateSetup nextSetup;
				// Each pass starts again at Connect, so after a provider update the link,
				// discovery and negotiations are all redone before the next initialization.
				do
				{
					Peripheral.State = PeripheralState.EstablishLink;
					localPeripheral.Connect(Peripheral.ConnectTimeout, CancellationToken);

					if (Peripheral.EstablishServiceDiscovery)
					{
						Peripheral.State = PeripheralState.DiscoveringServices;
						localPeripheral.DiscoverServices(Peripheral.DiscoverServicesTimeout, CancellationToken);
					}

					if (Peripheral.EstablishDataLength != null)
					{
						Peripheral.State = PeripheralState.Negotiations;
						try
						{
							// Each negotiation step uses a fixed 2000 timeout and swallows its
							// errors: NotSupported is logged as info, anything else as a warning,
							// and the sequence continues.
							localPeripheral.UpdateDataLength(Peripheral.EstablishDataLength, 2000, CancellationToken);
						}
						catch (BleException e)
						{
							if (e.Result == BleResult.NotSupported)
								Log.Info("Update of data length not supported by this platform");
							else
								Log.Warn($"Failed to update data length ({e.Result})");
						}
						catch (Exception e)
						{
							Log.Warn("Failed to update data length", e);
						}
					}

					if (Peripheral.EstablishPhy != null)
					{
						Peripheral.State = PeripheralState.Negotiations;
						try
						{
							localPeripheral.UpdatePhy(Peripheral.EstablishPhy, 2000, CancellationToken);
						}
						catch (BleException e)
						{
							if (e.Result == BleResult.NotSupported)
								Log.Info("Update of phy not supported by this platform");
							else
								Log.Warn($"Failed to update phy ({e.Result})");
						}
						catch (Exception e)
						{
							Log.Warn("Failed to update phy", e);
						}
					}

					// 23 is the default Bluetooth LE ATT MTU, so a requested 247 triggers the
					// exchange while 23 or less skips it.
					if (Peripheral.EstablishAttMtu > 23)
					{
						try
						{
							localPeripheral.ExchangeAttMtu(Peripheral.EstablishAttMtu, 2000, CancellationToken);
						}
						catch (BleException e)
						{
							if (e.Result == BleResult.NotSupported)
								Log.Info("Exchange of ATT MTU is not supported by this platform");
							else
								Log.Warn($"Failed to exchange ATT MTU ({e.Result})");
						}
						catch (Exception e)
						{
							Log.Warn("Failed to exchange ATT MTU", e);
						}
					}

					if (Peripheral.EstablishParameter != null)
					{
						try
						{
							localPeripheral.UpdateParameter(Peripheral.EstablishParameter, 2000, CancellationToken);
						}
						catch (BleException e)
						{
							if (e.Result == BleResult.NotSupported)
								Log.Info("Update of connection parameter not supported by this platform");
							else
								Log.Warn($"Failed to update connection parameter ({e.Result})");
						}
						catch (Exception e)
						{
							Log.Warn("Failed to update connection parameter", e);
						}
					}

					Peripheral.State = PeripheralState.Initialize;
					// A null setup ends the loop; a non-null one has its provider run with the
					// same cancellation token before the next pass.
					nextSetup = Peripheral.DoInitialize(CancellationToken);
					if (nextSetup != null) nextSetup.Provider.Update(Peripheral, nextSetup.Source, nextSetup.Options, CancellationToken);
				} while (nextSetup != null);

				Peripheral.State = PeripheralState.Ready;
			}
			catch (BleException e)
			{
				exception = e;
				Log.Info($"{ToString()} - Establish failed ({e.Result})");
			}
			catch (Exception e)
			{
				exception = e;
				Log.Error(ToString() + " - Establish failed", e);
			}

			// Failure carries the stored exception; Success is reported only when nothing was
			// caught.
			if (exception != null)
			{
				Completed(BleResult.Failure, exception);
				return;
			}

			Completed(BleResult.Success);
		}

		public override string ToString()
		{
			return $"Establish (Address:{Peripheral.Peripheral?.Address})";
		}
	}
}
