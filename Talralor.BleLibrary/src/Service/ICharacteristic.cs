/*
 * Represents one characteristic of a peripheral: its Uuid, a Value byte array, permission and
 * property flags, descriptors and the IPeripheral it belongs to. Reading, writing and switching
 * notifications or indications each come in blocking and Task forms with Constants default
 * timeouts. Incoming data is delivered through the NotificationReceived and IndicationReceived
 * events.
 */
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Service
{
    public interface ICharacteristic : IDisposable
    {
        Uuid Uuid { get; }

        byte[] Value { get; }

        CharacteristicPermissions Permission { get; }

        CharacteristicProperties Property { get; }

        /// <summary>
        /// Keyed by DescriptorType, so each type has one entry. The indexer throws
        /// KeyNotFoundException for a type that is absent, so use TryGetValue when a descriptor
        /// such as ClientCharacteristicConfiguration may be missing.
        /// </summary>
        Dictionary<DescriptorType, IDescriptor> Descriptors { get; }

        IPeripheral Peripheral { get; }

        ILog Log { get; }

        event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

        event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        byte[] ReadData(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// writeType defaults to WriteType.Default; the other choices are Command and Request.
        /// </summary>
        void WriteData(byte[] data, WriteType writeType = WriteType.Default, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void ChangeNotification(bool enable, int timeout = Constants.ChangeNotificationTimeout, CancellationToken cancellationToken = default(CancellationToken));

        void ChangeIndication(bool enable, int timeout = Constants.ChangeIndicationTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task<byte[]> ReadDataAsync(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task WriteDataAsync(byte[] data, WriteType writeType = WriteType.Default, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task ChangeNotificationAsync(bool enable, int timeout = Constants.ChangeNotificationTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task ChangeIndicationAsync(bool enable, int timeout = Constants.ChangeIndicationTimeout, CancellationToken cancellationToken = default(CancellationToken));
    }
}
