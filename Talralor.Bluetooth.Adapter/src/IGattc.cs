/*
 * Describes the GATT client of one connection. ServiceDiscovery yields a table of services; each
 * service holds characteristics that can be found by Uuid. Each characteristic carries the value
 * and CCCD handles of the kind that the raw ReadAttribute, WriteAttribute and ConfirmIndication
 * calls take. Characteristics also offer value, CCCD and confirmation methods with no handle
 * argument, in both blocking and Task forms.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Adapter
{
    public interface IGattc
    {
        IConnection Connection { get; }
        ILog Log { get; }

        IGattcServiceTable ServiceDiscovery(CancellationToken cancellationToken = new CancellationToken());
        Task<IGattcServiceTable> ServiceDiscoveryAsync(CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Unlike IConnection's procedures, these calls take no timeout argument, only a
        /// cancellation token.
        /// </summary>
        byte[] ReadAttribute(ushort handle, CancellationToken cancellationToken = new CancellationToken());
        Task<byte[]> ReadAttributeAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken());

        void WriteAttribute(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken());
        Task WriteAttributeAsync(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// In ATT a server sends no further indication until the client confirms the last one, so
        /// each received indication needs a confirmation.
        /// </summary>
        void ConfirmIndication(ushort handle, CancellationToken cancellationToken = new CancellationToken());
        Task ConfirmIndicationAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken());
    }

    public interface IGattcServiceTable : System.IDisposable
    {
        IConnection Connection { get; }
        IList<IGattcService> Services { get; }

        IGattcService Find(Uuid uuid);
    }

    public interface IGattcService : System.IDisposable
    {
        IConnection Connection { get; }
        Uuid Uuid { get; }
        IList<IGattcCharacteristic> Characteristics { get; }

        IGattcCharacteristic Find(Uuid uuid);
    }

    public interface IGattcCharacteristic : System.IDisposable
    {
        IGattcService Service { get; }
        Uuid Uuid { get; }
        CharacteristicProperties Properties { get; }
        ushort HandleValue { get; }
        /// <summary>
        /// Per GATT, writing the CCCD descriptor is what turns notifications or indications on or
        /// off for the value.
        /// </summary>
        ushort HandleCccd { get; }

        event System.EventHandler<GattcCharacteristicNotificationEventArgs> Notification;
        event System.EventHandler<GattcCharacteristicIndicationEventArgs> Indication;

        /// <summary>
        /// This overload takes no WriteType, so the caller does not choose the write type.
        /// </summary>
        void SetValue(byte[] data, CancellationToken cancellationToken = new CancellationToken());
        Task SetValueAsync(byte[] data, CancellationToken cancellationToken = new CancellationToken());

        void SetValue(byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken());
        Task SetValueAsync(byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken());

        void ConfigureCccd(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = new CancellationToken());
        Task ConfigureCccdAsync(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = new CancellationToken());
        byte[] GetValue(CancellationToken cancellationToken = new CancellationToken());
        Task<byte[]> GetValueAsync(CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Takes no handle, unlike IGattc.ConfirmIndication.
        /// </summary>
        void ConfirmIndication(CancellationToken cancellationToken = new CancellationToken());
        Task ConfirmIndicationAsync(CancellationToken cancellationToken = new CancellationToken());
    }
}
