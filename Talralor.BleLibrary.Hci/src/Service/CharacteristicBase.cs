using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using NotificationReceivedEventArgs = Talralor.BleLibrary.Service.NotificationReceivedEventArgs;

namespace Talralor.BleLibrary.Hci.Service
{
    /// <summary>
    /// Shared logic for characteristics: thread, connection and property checks, logging and async
    /// wrappers around the subclass's ReadValue, WriteValue and notification state; it owns its
    /// descriptors.
    /// </summary>
    internal abstract class CharacteristicBase<TPer> : ICharacteristic, IDisposable where TPer : IPeripheral
    {
        private readonly Dictionary<DescriptorType, IDescriptor> descriptors = new Dictionary<DescriptorType, IDescriptor>();
        private readonly ILog log;

        public Uuid Uuid { get; private set; }
        public CharacteristicPermissions Permission { get; private set; }
        public CharacteristicProperties Property { get; private set; }
        public Dictionary<DescriptorType, IDescriptor> Descriptors => descriptors;
        public IPeripheral Peripheral { get; private set; }
        public ILog Log => log;
        public abstract byte[] Value { get; }

        /// <summary> The peripheral in the back end's own type. </summary>
        protected TPer Device { get; private set; }

        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived = delegate { };
        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived = delegate { };

        protected CharacteristicBase(TPer peripheral, Uuid uuid, CharacteristicProperties properties, CharacteristicPermissions permissions, string logPrefix)
        {
            log = LogManager.GetLogger(string.Format("{0} [{1}]", logPrefix, uuid));
            Peripheral = peripheral;
            Device = peripheral;
            Uuid = uuid;
            Property = properties;
            Permission = permissions;
        }

        /// <summary>
        /// Handlers are raised through the central's adapter.
        /// </summary>
        protected void OnNotificationReceived(object sender, NotificationReceivedEventArgs e)
        {
            Peripheral.Central.Adapter.TriggerEvent(NotificationReceived, sender, e);
        }

        protected void OnIndicationReceived(object sender, IndicationReceivedEventArgs e)
        {
            Peripheral.Central.Adapter.TriggerEvent(IndicationReceived, sender, e);
        }

        public override string ToString()
        {
            return string.Format("UUID:{0}", Uuid);
        }

        protected abstract byte[] ReadValue(int timeOut, CancellationToken cancellationToken);

        protected abstract void WriteValue(byte[] value, WriteType writeType, int timeOut, CancellationToken cancellationToken);

        protected abstract void SetNotificationState(bool value, int timeOut, CancellationToken cancellationToken);

        protected abstract void SetIndicationState(bool value, int timeOut, CancellationToken cancellationToken);

        public Task<byte[]> ReadDataAsync(int timeout, CancellationToken cancellationToken)
        {
            return Task.Run(() => ReadData(timeout, cancellationToken), cancellationToken);
        }

        public Task WriteDataAsync(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
        {
            return Task.Run(() => WriteData(data, writeType, timeout, cancellationToken), cancellationToken);
        }

        public Task ChangeNotificationAsync(bool enable, int timeout, CancellationToken cancellationToken)
        {
            return Task.Run(() => ChangeNotification(enable, timeout, cancellationToken), cancellationToken);
        }

        public Task ChangeIndicationAsync(bool enable, int timeout, CancellationToken cancellationToken)
        {
            return Task.Run(() => ChangeIndication(enable, timeout, cancellationToken), cancellationToken);
        }

        public byte[] ReadData(int timeout, CancellationToken cancellationToken)
        {
            EnsureReady("Read from peripheral", CharacteristicProperties.Read);
            try
            {
                byte[] value = ReadValue(timeout, cancellationToken);
                Log.Info("Characteristic read (Uuid:" + Uuid.ToStringUpper() + " Data:" + TextConverter.GetText(value) + ")");
                return value;
            }
            catch (Exception e)
            {
                Log.Warn("Characteristic read failed (Uuid:" + Uuid.ToStringUpper() + ")", e);
                throw;
            }
        }

        /// <summary>
        /// Default picks a write with response when the characteristic offers it, else a write
        /// without response.
        /// </summary>
        public void WriteData(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
        {
            if (writeType == WriteType.Default)
                writeType = (Property & CharacteristicProperties.Write) != 0 ? WriteType.Response : WriteType.NoResponse;

            EnsureReady("Write to peripheral", writeType == WriteType.Response ? CharacteristicProperties.Write : CharacteristicProperties.WriteWithoutResponse);
            try
            {
                WriteValue(data, writeType, timeout, cancellationToken);
                Log.Info("Characteristic write (Uuid:" + Uuid.ToStringUpper() + " Data:" + TextConverter.GetText(data) + ")");
            }
            catch (Exception e)
            {
                Log.Warn("Characteristic write failed (Uuid:" + Uuid.ToStringUpper() + " Data:" + TextConverter.GetText(data) + ")", e);
                throw;
            }
        }

        public void ChangeNotification(bool enable, int timeout, CancellationToken cancellationToken)
        {
            EnsureReady("Change of notification", CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired);
            SetNotificationState(enable, timeout, cancellationToken);
            Log.Info(string.Format("Notification {0} (Uuid:{1})", enable ? "enabled" : "disabled", Uuid.ToStringUpper()));
        }

        public void ChangeIndication(bool enable, int timeout, CancellationToken cancellationToken)
        {
            EnsureReady("Change of indication", CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired);
            SetIndicationState(enable, timeout, cancellationToken);
            Log.Info(string.Format("Indication {0} (Uuid:{1})", enable ? "enabled" : "disabled", Uuid.ToStringUpper()));
        }

        /// <summary>
        /// The blocking call is refused on the UI thread, then on a lost link, then when the
        /// characteristic has none of the needed properties.
        /// </summary>
        private void EnsureReady(string operation, CharacteristicProperties needed)
        {
            StateGuard.GetInstance().EnsureNonUIThread();
            if (!Peripheral.IsConnected)
            {
                Log.Warn(operation + " failed, not connected");
                throw ExceptionHelper.ResultToException(BleResult.NotConnected, operation + " failed, not connected");
            }
            if ((Property & needed) == 0)
            {
                Log.Warn(operation + " failed, not supported by characteristic");
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, operation + " failed, not supported by characteristic");
            }
        }

        public virtual void Dispose()
        {
            foreach (IDescriptor descriptor in descriptors.Values)
                descriptor.Dispose();
        }
    }
}
