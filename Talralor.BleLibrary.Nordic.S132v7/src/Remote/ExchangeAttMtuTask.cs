/*
 * Runs one ATT MTU exchange on an existing connection as a task for a task controller. The
 * constructor records the requested size. Run checks that the link is up, performs the exchange
 * and stores the negotiated size in ResultMtu. Failures come back as BleResult codes instead of
 * being thrown, and ResultMtu stays 0 unless the exchange returns.
 */
using System;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal sealed class ExchangeAttMtuTask : ConnectionTask
    {
        public int RequestedMtu { get; private set; }

        public int ResultMtu { get; private set; }

        internal ExchangeAttMtuTask(Talralor.BleLibrary.Nordic.S132v7.Local.Central central, Peripheral peripheral, int attMtu)
            : base(central, peripheral)
        {
            RequestedMtu = attMtu;
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, CancellationToken token = default(CancellationToken))
        {
            exception = null;
            try
            {
                // A link that is already down gives NotConnected without attempting the exchange,
                // and ResultMtu keeps its previous value.
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;

                ResultMtu = Connection.ExchangeAttMtu(RequestedMtu, 1000, token);
                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                // Connection was lost whilst executing, which is uncommon and unexpected
                return BleResult.TaskAborted;
            }
            catch (Exception ex)
            {
                // The result code alone only says InternalException, so the exception is handed
                // back through the out parameter for the caller to log or rethrow.
                exception = ex;
                return BleResult.InternalException;
            }
        }

        public override string ToString()
        {
            return $"Exchange ATT MTU (Connection:0x{Connection.Handle:X2})";
        }
    }
}
