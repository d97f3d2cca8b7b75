/*
 * Reads the signal strength of an existing connection as a connection task, stores it in Rssi, and
 * turns the outcome into a BleResult code.
 */
using System;
using System.Threading;

using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;

using BleResult = Talralor.BleLibrary.BleResult;
using ConnectionLostException = Talralor.Bluetooth.Adapter.ConnectionLostException;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal sealed class ReadRssiOperation : ConnectionTask
    {
        sbyte rssi;
        public sbyte Rssi { get { return rssi; } private set { rssi = value; } }

        internal ReadRssiOperation(Central client, Peripheral target) : base(client, target) {}
        
        public override BleResult Run(IAdapter adapter, out Exception exception, int TimeoutMs, CancellationToken token = default(CancellationToken))
        {
            // Cleared first so callers see null on every path except the general failure branch.
            exception = null;

            try
            {
                if (this.Connection.IsDisconnected)
                {
                    return BleResult.BleConnectionNotFound;
                }
                
                // Rssi is assigned only when ReadRssi returns; if it throws, Rssi keeps its
                // previous value, which is 0 if it was never set.
                this.Rssi = this.Connection.ReadRssi(1000, token);

                return BleResult.BleSuccess;
            }
            catch (ConnectionLostException)
            {
                // A lost connection gets its own code and leaves exception null; this catch must
                // come before the general one.
                return BleResult.BleConnectionLost;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.BleFormatErrorOrFailure;
            }
        }

        public override string ToString()
        {
            // A handle of 5 gives "0x05"; larger handles print more hex digits.
            return string.Format("Read RSSI (Connection:0x{0:X2})", this.Connection.Handle);
        }
    }
}
