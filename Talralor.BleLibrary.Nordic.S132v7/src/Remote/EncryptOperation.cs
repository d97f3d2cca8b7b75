using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.BleLibrary.Remote;
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Encrypt command.
    /// </summary>
    internal sealed class EncryptOperation : ConnectionTask
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="bond">The bond to use for encryption.</param>
        internal EncryptOperation(Central central, Peripheral connection, Bond bond)
            : base(central, connection)
        {
            Bond = bond;
        }

        /// <summary>
        /// Gets the bond object used for encryption.
        /// </summary>
        public Bond Bond
        {
            get;
            private set;
        }

        /// <summary>
        /// The encrypt security set.
        /// </summary>
        public SecuritySet Security
        {
            get;
            private set;
        }

        /// <inheritdoc />
        public override BleResult Run(IAdapter adapter, out Exception error, int bondingTimeout, CancellationToken cancellationToken = new CancellationToken())
        {
            error = null;

            try
            {
                // Check for disconnection
                if (!Peripheral.IsConnected)
                {
                    // This test uses IsConnected, whereas the other operations test
                    // IsDisconnected. Run is refused whenever IsConnected is false.
                    return BleResult.NotConnected;
                }

                // Encrypt connection
                EncKey encKey;

                // LESC encrypt is a special case
                if (Bond.LocalEncKey != null && Bond.LocalEncKey.EncInfo.Lesc)
                {
                    // An LE Secure Connections bond has one shared long-term key, kept as the
                    // local key. Legacy pairing uses the key the peer distributed. A legacy bond
                    // may have no local key, in which case the peer key is used.
                    encKey = Bond.LocalEncKey;
                }
                else
                {
                    encKey = Bond.PeerEncKey;
                }

                // Success only means Encrypt returned without throwing.
                Connection.Encrypt(encKey, cancellationToken);
                return BleResult.Success;
            }
            catch (Talralor.Bluetooth.Adapter.ConnectionLostException)
            {
                return BleResult.Disconnected;
            }
            catch (Exception e)
            {
                // Something unexpected happened, return unexpected error
                error = e;
                return BleResult.UnexpectedError;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The handle is padded to at least two hex digits, for example "0x01".
            return string.Format("Encrypt (Connection:0x{0:X2})", Connection.Handle);
        }
    }
}
