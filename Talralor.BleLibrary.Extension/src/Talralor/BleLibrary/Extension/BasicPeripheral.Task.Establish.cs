/*
 * Runs the connection setup of a BasicPeripheral as a task. It refuses unless the peripheral is
 * Idle, then connects and walks the configured EstablishOrder: service discovery, then the
 * optional negotiations for data length, ATT MTU, PHY and connection parameters. Negotiation
 * failures are only logged, so a platform lacking a feature still reaches Ready, while connect,
 * discovery and initialization errors end the task. After the steps, InitializeBlocking runs. If
 * it hands back an update setup, the update is applied and the whole connect-and-negotiate cycle
 * repeats until initialization returns null. BleException failures become the returned result, and
 * other exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extension
{
    internal sealed class EstablishTask : PeripheralTaskBase
    {
        public EstablishTask(BasicPeripheral basicPeripheral)
            : base(basicPeripheral)
        {
        }

        /// <summary>
        /// Always leaves exception null; failures reach the caller either as the returned BleResult
        /// or as a rethrown exception.
        /// </summary>
        public override BleResult Run(IAdapter adapter, out Exception exception, int startCount, CancellationToken ct = default(CancellationToken))
        {
            exception = null;

            var nativePeripheral = Peripheral.Peripheral;

            // Checked before the try block, so a busy peripheral is refused without any log entry
            // and without touching State.
            if (Peripheral.State != PeripheralState.Idle)
            {
                return BleResult.PeripheralBusy;
            }

            try
            {
                Log.Info("Establish started");

                if (nativePeripheral == null) throw new Exception("Peripheral is not set");

                // Private copy of EstablishOrder. The list order decides the step order, a step
                // missing from it is skipped, and a step listed twice runs twice.
                var establishStepsOrder = new List<EstablishSteps>(Peripheral.EstablishOrder);
                UpdateSetup updateSetup = null;
                // Each pass connects and negotiates anew. The loop ends only when
                // InitializeBlocking returns null, so every applied update is followed by another
                // full establish cycle.
                do
                {
                    Peripheral.State = PeripheralState.EstablishLink;
                    // Connect failures are not caught locally, so they end Run through the outer
                    // handlers.
                    nativePeripheral.Connect(Peripheral.ConnectTimeout, ct);
                    foreach (var item in establishStepsOrder)
                    {
                        // Cancellation is checked before each step. The OperationCanceledException
                        // it throws is not a BleException, so the general handler logs and
                        // rethrows it.
                        ct.ThrowIfCancellationRequested();
                        switch (item)
                        {
                            case EstablishSteps.ServiceDiscovery:
                                // Discovery is skipped when disabled. Unlike the negotiations
                                // below, its errors are not caught and abort the establish.
                                if (Peripheral.EstablishServiceDiscovery)
                                {
                                    Peripheral.State = PeripheralState.DiscoveringServices;
                                    nativePeripheral.DiscoverServices(Peripheral.DiscoverServicesTimeout, ct);
                                }
                                break;
                            case EstablishSteps.DataLength:
                                if (Peripheral.EstablishDataLength != null)
                                {
                                    Peripheral.State = PeripheralState.Negotiations;
                                    // Best effort: FeatureNotSupported is logged at Info, other
                                    // BLE results and other exceptions at Warn, and the loop goes
                                    // on. If this call throws on cancellation, that exception is
                                    // also caught here and only takes effect at the next
                                    // ThrowIfCancellationRequested.
                                    try
                                    {
                                        nativePeripheral.UpdateDataLength(Peripheral.EstablishDataLength, Constants.UpdateDataLengthTimeout, ct);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is BleException bleException)
                                        {
                                            if (bleException.Result == BleResult.FeatureNotSupported)
                                            {
                                                Log.Info("Update of data length not supported by this platform");
                                            }
                                            else
                                            {
                                                Log.Warn(string.Format("Failed to update data length ({0})", bleException.Result));
                                            }
                                        }
                                        else
                                        {
                                            Log.Warn("Failed to update data length", ex);
                                        }
                                    }
                                }
                                break;
                            case EstablishSteps.AttMtu:
                                // The exchange is only requested above the default. For example,
                                // an EstablishAttMtu equal to or below Constants.AttMtuDefault
                                // skips the step entirely and leaves State unchanged.
                                if (Peripheral.EstablishAttMtu > Constants.AttMtuDefault)
                                {
                                    Peripheral.State = PeripheralState.Negotiations;
                                    // Same best-effort handling as the data length step.
                                    try
                                    {
                                        nativePeripheral.ExchangeAttMtu(Peripheral.EstablishAttMtu, Constants.ExchangeAttMtuTimeout, ct);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is BleException bleException)
                                        {
                                            if (bleException.Result == BleResult.FeatureNotSupported)
                                            {
                                                Log.Info("Exchange of ATT MTU is not supported by this platform");
                                            }
                                            else
                                            {
                                                Log.Warn(string.Format("Failed to exchange ATT MTU ({0})", bleException.Result));
                                            }
                                        }
                                        else
                                        {
                                            Log.Warn("Failed to exchange ATT MTU", ex);
                                        }
                                    }
                                }
                                break;
                            case EstablishSteps.Phy:
                                // Skipped when no PHY is configured; failures are logged and
                                // ignored like the other negotiations.
                                if (Peripheral.EstablishPhy != null)
                                {
                                    Peripheral.State = PeripheralState.Negotiations;
                                    try
                                    {
                                        nativePeripheral.UpdatePhy(Peripheral.EstablishPhy, Constants.UpdatePhyTimeout, ct);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is BleException bleException)
                                        {
                                            if (bleException.Result == BleResult.FeatureNotSupported)
                                            {
                                                Log.Info("Update of phy not supported by this platform");
                                            }
                                            else
                                            {
                                                Log.Warn(string.Format("Failed to update phy ({0})", bleException.Result));
                                            }
                                        }
                                        else
                                        {
                                            Log.Warn("Failed to update phy", ex);
                                        }
                                    }
                                }
                                break;
                            case EstablishSteps.ConnectionParameter:
                                // Unlike the other negotiations, this step does not set State, so
                                // State keeps whatever the previous step set (Negotiations,
                                // DiscoveringServices or EstablishLink).
                                if (Peripheral.EstablishParameter != null)
                                {
                                    try
                                    {
                                        nativePeripheral.UpdateParameter(Peripheral.EstablishParameter, Constants.UpdateParameterTimeout, ct);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is BleException bleException)
                                        {
                                            if (bleException.Result == BleResult.FeatureNotSupported)
                                            {
                                                Log.Info("Update of connection parameter not supported by this platform");
                                            }
                                            else
                                            {
                                                Log.Warn(string.Format("Failed to update connection parameter ({0})", bleException.Result));
                                            }
                                        }
                                        else
                                        {
                                            Log.Warn("Failed to update connection parameter", ex);
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Final check, so a cancel after the last step prevents initialization.
                    ct.ThrowIfCancellationRequested();
                    Peripheral.State = PeripheralState.Initialize;
                    // Returns an UpdateSetup to request an update pass, or null to finish. The
                    // update below runs immediately with the same token, and the loop then
                    // reconnects.
                    updateSetup = Peripheral.InitializeBlocking(ct);
                    updateSetup?.Provider.Update(Peripheral.Peripheral, updateSetup.Source, updateSetup.Options, ct);
                } while (updateSetup != null);

                // Reached only after a pass whose initialization returned null.
                Peripheral.State = PeripheralState.Ready;
                Log.Info("Establish done");
            }
            catch (BleException e)
            {
                Log.Info(string.Format("Establish failed ({0})", e.Result));
                // BLE failures are turned into the task result instead of propagating.
                return e.Result;
            }
            catch (Exception e)
            {
                Log.Info("Establish failed (" + e.Message + ")", e);
                throw;
            }

            return BleResult.Success;
        }

        public override string ToString()
        {
            // The address prints empty when no native peripheral is set.
            return string.Format("Establish (Address:{0})", Peripheral.Peripheral?.Address);
        }
    }
}
