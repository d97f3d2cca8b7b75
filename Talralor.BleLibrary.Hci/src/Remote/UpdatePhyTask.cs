/*
 * Requests receive and transmit PHYs for an existing connection. Run first checks that the host
 * adapter reports 2M PHY support, then converts each library Phy value to the core Gap Phy and
 * passes both to the connection with a fixed timeout of 1000. A lost link becomes
 * ConnectionFailed. Every other failure, including the feature check and unsupported PHY choices,
 * surfaces as BleResult.Exception.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Adapter;
using System;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class UpdatePhyTask : ConnectionTask
    {
        PhySet _phys;
        public PhySet Phys { get => _phys; private set => _phys = value; }

        internal UpdatePhyTask(Central central, RemoteDevice remoteDevice, PhySet phys)
            : base(central, remoteDevice)
        {

            Phys = phys;

        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            try
            {
                // The feature check comes before the disconnection check, so an adapter without 2M
                // support returns Exception even when the link is already down.
                if (Central.HostAdapter.LocalSupportedFeatures.LE2MPHY == false)
                {
                    throw new NotSupportedException("This dongle doesn't support phy update by the application");
                }

                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                Connection.UpdatePhys(Convert(Phys.Rx), Convert(Phys.Tx), 1000, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionFailed;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.Exception;
            }
        }
        public override string ToString()
        {
            return $"Update phy (Connection:0x{Connection.Handle:X2})";
        }

        /// <summary>
        /// Only Phy1M and Phy2M map to core values. PhyCodedS2 throws NotSupportedException and any
        /// other value throws ArgumentOutOfRangeException; since Convert runs inside Run's try
        /// block, both end as BleResult.Exception.
        /// </summary>
        private Talralor.Bluetooth.Core.Gap.Phy Convert(BleLibrary.Remote.Phy phy)
        {
            switch (phy)
            {
                case BleLibrary.Remote.Phy.Phy1M:
                    return Talralor.Bluetooth.Core.Gap.Phy.Phy1M;
                case BleLibrary.Remote.Phy.PhyCodedS2:
                    throw new NotSupportedException("PHY CodedS2 is not supported");
                case BleLibrary.Remote.Phy.Phy2M:
                    return Talralor.Bluetooth.Core.Gap.Phy.Phy2M; 
                default:
                    throw new ArgumentOutOfRangeException(nameof(phy), phy, null);
            }
        }

    }
}
