/*
 * Runs a single update pass as a task. The UpdateSetup captured at construction is passed,
 * together with the peripheral's native object, to its provider. BleException results are
 * returned, while other exceptions are logged as errors and rethrown. It neither checks nor
 * changes the peripheral's State.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extension
{
    internal sealed class UpdateTask : PeripheralTaskBase
    {
        /// <summary>
        /// Supplies the provider, source and options. Run dereferences it without a check, so it
        /// must be non-null.
        /// </summary>
        private readonly UpdateSetup _updateSetup;

        public UpdateTask(BasicPeripheral basicPeripheral, UpdateSetup updateSetup)
            : base(basicPeripheral)
        {
            _updateSetup = updateSetup;
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int startCount, CancellationToken ct = default(CancellationToken))
        {
            exception = null;

            try
            {
                Log.Info("Update started");

                _updateSetup.Provider.Update(Peripheral.Peripheral, _updateSetup.Source, _updateSetup.Options, ct);

                Log.Info("Update done");
            }
            catch (BleException e)
            {
                Log.Info(string.Format("Update failed ({0})", e.Result));
                return e.Result;
            }
            catch (Exception e)
            {
                Log.Error("Update failed", e);
                throw;
            }

            return BleResult.Success;
        }

        public override string ToString()
        {
            return string.Format("Update (Address:{0})", Peripheral.Peripheral?.Address);
        }
    }
}
