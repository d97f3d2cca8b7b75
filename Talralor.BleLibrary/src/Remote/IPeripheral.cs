/*
 * Describes one remote device from the central side. Identity, connection State, bond and link
 * settings are properties, and changes to them arrive as events. Each operation comes as a
 * blocking method and as a Task method with the same parameters. Its timeout defaults to the
 * matching Constants value and its CancellationToken to none.
 */
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Remote
{
    public interface IPeripheral : IDisposable
    {
        ICentral Central { get; }

        Uuid Uuid { get; }

        string Name { get; set; }

        BluetoothAddress Address { get; }

        /// <summary>
        /// IsConnected is a plain bool next to the four-valued State, so a caller that needs
        /// Connecting or Disconnecting must read State.
        /// </summary>
        bool IsConnected { get; }

        State State { get; }

        int MaxWriteLength { get; }

        IBond Bond { get; }

        ParameterSet Parameter { get; }

        SecuritySet Security { get; }

        DataLengthSet DataLength { get; }

        PhySet Phy { get; }

        int AttMtu { get; }

        IEnumerable<IService> ServiceList { get; }

        ILog Log { get; }

        bool IsDisposed { get; }

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<ConnectedEventArgs> Connected;

        event EventHandler<DisconnectedEventArgs> Disconnected;

        event EventHandler<EncryptedEventArgs> Encrypted;

        event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay;

        event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry;

        event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete;

        event EventHandler<BondChangedEventArgs> BondChanged;

        event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        event EventHandler<ParameterChangeRequestEventArgs> ParameterChangeRequest;

        event EventHandler<SecurityChangedEventArgs> SecurityChanged;

        event EventHandler<DataLengthChangedEventArgs> DataLengthChanged;

        event EventHandler<PhyChangedEventArgs> PhyChanged;

        event EventHandler<AttMtuChangedEventArgs> AttMtuChanged;

        /// <summary>
        /// Connect defaults to Constants.ConnectTimeout (5000) and Disconnect to DisconnectTimeout
        /// (3000); each operation below follows the same pattern with its own constant.
        /// </summary>
        void Connect(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void Disconnect(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// This overload has no filter and the next takes an IReadOnlyList&lt;Uuid&gt;; both return
        /// List&lt;IService&gt; and share the 15000 default.
        /// </summary>
        List<IService> DiscoverServices(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken));

        List<IService> DiscoverServices(IReadOnlyList<Uuid> list, int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns an int; Constants.RssiNotAvailable is int.MinValue, so compare against that
        /// constant rather than a literal.
        /// </summary>
        int ReadRssi(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Authenticate has the longest default, AuthenticateTimeout (35000), seven times
        /// ConnectTimeout; bond, mitm and lesc are separate flags.
        /// </summary>
        void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Takes an IBond, the type of the Bond property and of IBondManager.SearchBond's result.
        /// </summary>
        void Encrypt(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void UpdateParameter(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void UpdateDataLength(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void UpdatePhy(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Takes the client receive MTU and returns an int; Constants.AttMtuDefault is 23.
        /// </summary>
        int ExchangeAttMtu(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The Task forms mirror the blocking methods one for one with the same defaults; discovery
        /// results become Task&lt;List&lt;IService&gt;&gt;, and RSSI and MTU become
        /// Task&lt;int&gt;.
        /// </summary>
        Task ConnectAsync(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task DisconnectAsync(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task<List<IService>> DiscoverServicesAsync(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task<int> ReadRssiAsync(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task EncryptAsync(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateParameterAsync(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateDataLengthAsync(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task UpdatePhyAsync(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Lookups come in string and Uuid overloads; FindCharacteristic returns an ICharacteristic
        /// without going through an IService.
        /// </summary>
        IService FindService(string uuid);

        IService FindService(Uuid uuid);

        ICharacteristic FindCharacteristic(string uuid);

        ICharacteristic FindCharacteristic(Uuid uuid);

        /// <summary>
        /// handleClientCharacteristicConfiguration defaults to 0. properties is a flags value, so
        /// Read | Notify passes 0x02 | 0x10 = 0x12.
        /// </summary>
        ICharacteristic CreateCharacteristicByHandle(Uuid uuid, CharacteristicProperties properties, ushort handleValue, ushort handleClientCharacteristicConfiguration = 0);

        /// <summary>
        /// Answers a ParameterChangeRequest from the event above with accept true or false.
        /// </summary>
        void ParameterChangeRequestReply(ParameterChangeRequest parameterChangeRequest, bool accept);

        void AuthenticationPasskeyEntryReply(string passkey);

        void AuthenticationDisplayMatchReply(bool match);
    }
}
