/*
 * Defines the contract for one Bluetooth LE link. Read-only properties report the link's current
 * state, events announce changes and incoming requests, and methods start procedures on the link.
 * Most procedures come as a blocking method and a Task-returning twin that take the same
 * arguments. Several events pair by name with reply methods, such as ParameterUpdateRequest with
 * ParameterUpdateRequestReply and LeCreditBasedConnectionRequest with its Accept and Reject calls.
 * Gattc gives the GATT client side of the link.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Adapter
{
    public interface IConnection : IDisposable
    {
        bool IsDisconnected { get; }
        ushort Handle { get; }
        BluetoothAddress Address { get; }
        Role Role { get; }
        ConnectionParameter Parameter { get; }
        ConnectionSecurity Security { get; }
        ConnectionDataLength DataLength { get; }
        /// <summary>
        /// In ATT the MTU that both sides use after an exchange is the smaller of their two receive
        /// MTUs; before any exchange the LE default is 23.
        /// </summary>
        int AttMtu { get; }
        ConnectionPhys Phys { get; }
        IGattc Gattc { get; }
        IAdapter Adapter { get; }
        ILog Log { get; }

        event EventHandler<ConnectionParameterUpdatedEventArgs> ParameterUpdated;
        event EventHandler<ConnectionParameterUpdateRequestEventArgs> ParameterUpdateRequest;
        event EventHandler<ConnectionRemoteParameterUpdateRequestEventArgs> RemoteParameterUpdateRequest;
        event EventHandler<ConnectionSecurityUpdatedEventArgs> SecurityUpdated;
        event EventHandler<ConnectionDataLengthUpdatedEventArgs> DataLengthUpdated;
        event EventHandler<AttMtuUpdatedEventArgs> AttMtuUpdated;
        event EventHandler<ConnectionPhysUpdatedEventArgs> PhysUpdated;
        event EventHandler<AuthenticationParameterRequestEventArgs> AuthenticationParameterRequest;
        event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay;
        event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry;
        event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete;
        event EventHandler<AuthenticationStatusEventArgs> AuthenticationStatus;
        event EventHandler<SecurityRequestEventArgs> SecurityRequest;
        event EventHandler<LeCreditBasedConnectionRequestEventArgs> LeCreditBasedConnectionRequest;
        event EventHandler<LeCreditBasedConnectionCreditsReceivedEventArgs> LeCreditBasedConnectionCreditsReceived;
        event EventHandler<LeCreditBasedConnectionClosedEventArgs> LeCreditBasedConnectionClosed;
        event EventHandler<LeCreditBasedConnectionRxEventArgs> LeCreditBasedConnectionRx;

        /// <summary>
        /// Timed calls default timeout to 1000 and cancellationToken to a token that can never be
        /// cancelled. In the LE connection update procedure minInterval must not exceed
        /// maxInterval.
        /// </summary>
        void UpdateParameters(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task UpdateParametersAsync(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// In L2CAP signaling a response must carry the same byte identifier as the request it
        /// answers.
        /// </summary>
        void ParameterUpdateRequestReply(byte identifier, bool accept);

        void RemoteParameterUpdateRequestAccept(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout);
        void RemoteParameterUpdateRequestReject(HciErrorCode reason);

        /// <summary>
        /// HCI accepts maxTxOctets values from 27 to 251.
        /// </summary>
        void UpdateDataLength(int maxTxOctets, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task UpdateDataLengthAsync(int maxTxOctets, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// clientRxMtu is the local receive MTU offered to the peer; for example, offering 247 to a
        /// peer whose receive MTU is 185 leaves 185 in use on both sides.
        /// </summary>
        int ExchangeAttMtu(int clientRxMtu, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        void UpdatePhys(Phy rxPhy, Phy txPhy, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task UpdatePhysAsync(Phy rxPhy, Phy txPhy, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// The result is an sbyte because HCI reports RSSI as a signed dBm value, for example -60.
        /// </summary>
        sbyte ReadRssi(int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task<sbyte> ReadRssiAsync(int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Authenticate, Encrypt and RequestSecurity take only a cancellation token, with no
        /// timeout argument, unlike the link procedures above.
        /// </summary>
        void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps, CancellationToken cancellationToken = new CancellationToken());
        Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// One overload supplies the local bond, mitm, lesc and IoCapabilities values; the other
        /// gives an SmpPairingFailedReason, which in SMP ends pairing.
        /// </summary>
        void AuthenticationParameterReply(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps);
        void AuthenticationParameterReply(SmpPairingFailedReason reason);

        /// <summary>
        /// SMP passkeys are six decimal digits from 000000 to 999999; a string keeps leading zeros,
        /// such as those in 000123, that an integer would drop.
        /// </summary>
        void AuthenticationPasskeyEntryReply(string passkey);

        void AuthenticationDisplayMatchReply(bool match);

        /// <summary>
        /// EncKey is the same type that IDeviceRecord keeps as LocalEncKey and PeerEncKey.
        /// </summary>
        void Encrypt(EncKey encryptionKey, CancellationToken cancellationToken = new CancellationToken());
        Task EncryptAsync(EncKey encryptionKey, CancellationToken cancellationToken = new CancellationToken());

        void RequestSecurity(bool bond, bool mitm, bool lesc, CancellationToken cancellationToken = new CancellationToken());
        Task RequestSecurityAsync(bool bond, bool mitm, bool lesc, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// In L2CAP, lePsm picks the service on the peer, mtu bounds one whole SDU, mps bounds one
        /// PDU payload, and initialCredits is how many PDUs the peer may send; mtu and mps must
        /// both be at least 23.
        /// </summary>
        ushort LeCreditBasedConnectionSetup(ushort lePsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task<ushort> LeCreditBasedConnectionSetupAsync(ushort lePsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        void LeCreditBasedConnectionCredits(ushort cid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task LeCreditBasedConnectionCreditsAsync(ushort cid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        void LeCreditBasedConnectionClose(ushort cid, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task LeCreditBasedConnectionCloseAsync(ushort cid, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Per L2CAP, an SDU larger than mps is split into several PDUs, and each PDU sent uses up
        /// one credit granted by the peer.
        /// </summary>
        void LeCreditBasedConnectionTx(ushort cid, byte[] data, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());
        Task LeCreditBasedConnectionTxAsync(ushort cid, byte[] data, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Reject's result is a LeCreditBasedConnectionResponseResult, whose values match the L2CAP
        /// response result codes.
        /// </summary>
        void LeCreditBasedConnectionRequestAccept(byte identifier, ushort cid, ushort mtu, ushort mps, ushort initialCredits);
        void LeCreditBasedConnectionRequestReject(byte identifier, ushort cid, LeCreditBasedConnectionResponseResult result);
    }
}
