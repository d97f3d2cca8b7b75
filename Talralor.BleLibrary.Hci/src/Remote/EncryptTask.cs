/*
 * Starts link encryption on an existing connection using key material from a stored bond. Run
 * picks one encryption key from the bond and hands it to the connection's Encrypt call. A lost
 * link maps to ConnectionFailed and any other failure to Exception.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class EncryptTask : ConnectionTask
    {
        Bond _bond;
        public Bond Bond { get => _bond; private set => _bond = value; }
        Talralor.BleLibrary.Remote.SecuritySet _requestedSecuritySet;
        public Talralor.BleLibrary.Remote.SecuritySet RequestedSecuritySet { get => _requestedSecuritySet; private set => _requestedSecuritySet = value; }

        internal EncryptTask(Central central, RemoteDevice remoteDevice, Bond bond)
            : base(central, remoteDevice)
        {
            
            Bond = bond;

        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            try
            {
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                Talralor.Bluetooth.Core.Smp.EncKey encKey;

                // LE Secure Connections bonds use the local key; legacy bonds, which may have no
                // local key, use the key distributed by the peer.
                if (Bond.LocalEncKey != null && Bond.LocalEncKey.EncInfo.Lesc)
                    encKey = Bond.LocalEncKey;
                else
                    encKey = Bond.PeerEncKey;

                // A null Bond throws during the key selection above and ends in the general catch
                // as BleResult.Exception. Success means only that Encrypt returned without
                // throwing.
                Connection.Encrypt(encKey, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                // A dropped link is reported as ConnectionFailed without setting exception, so
                // callers get no exception object in this case.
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
            return $"Encrypt (Connection:0x{Connection.Handle:X2})";
        }

    }
}
