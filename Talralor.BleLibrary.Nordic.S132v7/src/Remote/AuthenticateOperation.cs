using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Authenticate command.
    /// </summary>
    internal sealed class AuthenticateOperation : ConnectionTask
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="bond">Request bonding.</param>
        /// <param name="mitm">Perform authentication with MITM.</param>
        /// <param name="secureConnectionsRequested">Perform authentication using secure connections.</param>
        /// <param name="ioCapability">Local IO capability.</param>
        internal AuthenticateOperation(Central central, Peripheral connection, bool bond, bool mitm, bool secureConnectionsRequested, IoCapabilities ioCapability)
            : base(central, connection)
        {
            Bonding = bond;
            Mitm = mitm;
            SecureConnections = secureConnectionsRequested;
            IoCapabilities = ioCapability;
        }

        /// <summary>
        /// Gets a value that indicates if bonding should be requested.
        /// </summary>
        public bool Bonding
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value that indicates if authentication should be performed using MITM.
        /// </summary>
        public bool Mitm
        {
            get; 
        }

        /// <summary>
        /// Gets a value that indicates if authentication should be performed using Secure Connections.
        /// </summary>
        public bool SecureConnections
        {
            get;
        }

        /// <summary>
        /// Gets the local IO capabilities.
        /// </summary>
        public IoCapabilities IoCapabilities
        {
            get;
        }

        /// <summary>
        /// The authenticate security set.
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
                if (Connection.IsDisconnected)
                {
                    // Only a link already marked disconnected is refused here. A link lost during
                    // pairing raises ConnectionLostException instead and is reported as
                    // Disconnected.
                    return BleResult.NotConnected;
                }

                // Authenticate connection
                Connection.Authenticate(Bonding, Mitm, SecureConnections, BleTypeMapper.ToCoreIoCapabilities(IoCapabilities), cancellationToken);

                // Success only means Authenticate returned without throwing. Any other exception
                // becomes UnexpectedError, with the exception handed back through error.
                return BleResult.Success;
            }
            catch (Talralor.Bluetooth.Adapter.ConnectionLostException)
            {
                // This clause has to stay before the general Exception catch. Otherwise C# rejects
                // it and a dropped link would not get its own result code.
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
            // The handle is padded to at least two hex digits, so handle 1 prints as "0x01" and
            // 0x1A3 prints as "0x1A3".
            return string.Format("Authenticate (Connection:0x{0:X2})", Connection.Handle);
        }
    }
}
