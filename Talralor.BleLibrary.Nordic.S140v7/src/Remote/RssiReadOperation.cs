/*
 * Reads a connection's signal strength as one BLE operation, returning a BleResult and leaving the
 * reading in Rssi for the caller after Run returns. The disconnect check comes before the read, a
 * lost link becomes CONNECTION_LOST, and any other exception goes back through the out parameter
 * as SYSTEM_ERROR.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.BleLibrary.Adapter;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Nordic.S140v7.Remote
{
    internal sealed class RssiReadOperation : BleOperation
    {
        #region Instance Vars

        private sbyte rssi;

        #endregion

        public sbyte Rssi
        {
            get { return this.rssi; }
            private set { this.rssi = value; }
        }

        internal RssiReadOperation(Local.Central central, OperationOptions options) : base(central, options)
        {
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            try
            {
                if (this.connection.IsDisconnected)
                {
                    return BleResult.DISCONNECTED;
                }

                // Rssi is set only when this read returns, so on any failure it keeps its earlier
                // value, which is zero on a new instance.
                this.Rssi = this.connection.ReadRssi(1000, cancellationToken);
                return BleResult.SUCCESS;
            }
            catch (ConnectionLostException)
            {
                return BleResult.CONNECTION_LOST;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.SYSTEM_ERROR;
            }
        }

        public override string ToString()
        {
            // The handle is shown in hex with at least two digits, so handle 5 prints as 0x05.
            return string.Format("Read RSSI (Connection:0x{0:X2})", this.connection.Handle);
        }
    }
}
