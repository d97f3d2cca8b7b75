/*
 * Shared base for GATT characteristics on a remote peripheral. The public read, write,
 * notification and indication calls first check the license, then the connection, then the
 * characteristic's declared properties. Only after those checks do they call the abstract hooks
 * that subclasses implement. Each hook call is logged whether it succeeds or fails, and any
 * exception is rethrown unchanged. The async variants run the same synchronous methods on the
 * thread pool. Incoming notifications and indications are raised through the central's adapter,
 * and disposing a characteristic disposes its descriptors.
 */
namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Talralor.BleLibrary.Remote;
	using Talralor.BleLibrary.Service;
	using NotificationReceivedEventArgs = Talralor.BleLibrary.Service.NotificationReceivedEventArgs;
	using Talralor.BleLibrary.Utility;
	using Talralor.DotNETLibrary.Log;
	/// <summary>
	/// TPeripheral gives subclasses typed access to the same peripheral that is exposed as
	/// IPeripheral.
	/// </summary>
	internal abstract class CharacteristicBase<TPeripheral> : ICharacteristic, IDisposable where TPeripheral : IPeripheral
	{
		readonly CharacteristicPermissions permissions;
		readonly CharacteristicProperties properties;
		readonly Dictionary<DescriptorType, IDescriptor> descriptors;
		readonly ILog log;
		public Uuid Uuid { get; private set; }
		public CharacteristicPermissions Permission => permissions;
		public CharacteristicProperties Property => properties;
		public Dictionary<DescriptorType, IDescriptor> Descriptors => descriptors;
		public IPeripheral Peripheral { get; private set; }
		public ILog Log => log;
		protected TPeripheral TypedPeripheral { get; private set; }
		/// <summary>
		/// Both events start with an empty handler, so they are never null when passed to
		/// TriggerEvent.
		/// </summary>
		public event EventHandler<NotificationReceivedEventArgs> NotificationReceived = delegate { };
		public event EventHandler<IndicationReceivedEventArgs> IndicationReceived = delegate { };
		protected CharacteristicBase(TPeripheral peripheral, Uuid uuid, CharacteristicProperties properties, CharacteristicPermissions permissions, string loggerName)
		{
			// The logger name includes the UUID, so log lines from different characteristics of
			// the same kind can be told apart.
			log = LogManager.GetLogger($"{loggerName} [{uuid}]");
			Peripheral = peripheral;
			TypedPeripheral = peripheral;
			Uuid = uuid;
			this.properties = properties;
			this.permissions = permissions;
			descriptors = new Dictionary<DescriptorType, IDescriptor>();
		}
		/// <summary>
		/// Raising goes through the adapter's TriggerEvent instead of invoking the delegate here,
		/// which leaves the choice of dispatch to the adapter.
		/// </summary>
		protected void RaiseNotification(object sender, NotificationReceivedEventArgs args)
		{
			Peripheral.Central.Adapter.TriggerEvent(NotificationReceived, sender, args);
		}
		protected void RaiseIndication(object sender, IndicationReceivedEventArgs args)
		{
			Peripheral.Central.Adapter.TriggerEvent(IndicationReceived, sender, args);
		}
		public override string ToString()
		{
			return $"UUID:{Uuid}";
		}
		/// <summary>
		/// If the token is already cancelled, Task.Run returns a cancelled task without running
		/// ReadData. Otherwise the same token reaches ReadValue and can stop it while it runs.
		/// </summary>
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
		/// <summary>
		/// Checks run in this order: license, then connection, then the Read property. A
		/// disconnected peripheral is therefore reported as NotConnected even when the
		/// characteristic also lacks Read.
		/// </summary>
		public byte[] ReadData(int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			if (!Peripheral.IsConnected)
			{
				Log.Warn("Read from peripheral failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Read from peripheral failed, not connected");
			}
			if ((Property & CharacteristicProperties.Read) == 0)
			{
				Log.Warn("Read from peripheral failed, not supported by characteristic");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Read from peripheral failed, not supported by characteristic");
			}
			try
			{
				byte[] value = ReadValue(timeout, cancellationToken);
				Log.Info($"Characteristic read (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(value)})");
				return value;
			}
			catch (Exception ex)
			{
				Log.Warn($"Characteristic read failed (Uuid:{Uuid.ToStringUpper()})", ex);
				throw;
			}
		}
		public void WriteData(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			if (!Peripheral.IsConnected)
			{
				Log.Warn("Write to peripheral failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Write to peripheral failed, not connected");
			}
			// Default resolves to Response when the Write property is set, and to NoResponse
			// otherwise. For example, properties WriteNoResponse only give NoResponse, and
			// properties with neither write flag also give NoResponse, which the next check then
			// rejects.
			if (writeType == WriteType.Default)
			{
				writeType = (Property & CharacteristicProperties.Write) != 0 ? WriteType.Response : WriteType.NoResponse;
			}
			// Accepts only Response with the Write property set, or NoResponse with the
			// WriteNoResponse property set. Every other pairing fails as NotSupported.
			if (!(writeType == WriteType.Response && (Property & CharacteristicProperties.Write) != 0) && !(writeType == WriteType.NoResponse && (Property & CharacteristicProperties.WriteNoResponse) != 0))
			{
				Log.Warn("Write to peripheral failed, not supported by characteristic");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Write to peripheral failed, not supported by characteristic");
			}
			// The length limit is checked only for NoResponse writes. For example, with a
			// MaxWriteLength of 20, a 21-byte NoResponse write fails here, while a Response write
			// of the same data goes on to WriteValue.
			if (writeType == WriteType.NoResponse && data.Length > Peripheral.MaxWriteLength)
			{
				Log.Warn("Max write length exceeded for write commands");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Max write length exceeded for write commands");
			}
			try
			{
				// The success log is written only after WriteValue returns. The failure log
				// includes the data for easier tracing.
				WriteValue(data, writeType, timeout, cancellationToken);
				Log.Info($"Characteristic write (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(data)})");
			}
			catch (Exception ex)
			{
				Log.Warn($"Characteristic write failed (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(data)})", ex);
				throw;
			}
		}
		public void ChangeNotification(bool enable, int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			if (!Peripheral.IsConnected)
			{
				Log.Warn("Change of notification failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Change of notification failed, not connected");
			}
			// Either Notify or NotifyEncryptionRequired is enough to allow the change.
			if ((Property & (CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired)) == 0)
			{
				Log.Warn("Change of notification failed, not supported by characteristic");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Change of notification failed, not supported by characteristic");
			}
			try
			{
				SetNotificationState(enable, timeout, cancellationToken);
				Log.Info($"Notification {(enable ? "enabled" : "disabled")} (Uuid:{Uuid.ToStringUpper()})");
			}
			catch (Exception ex)
			{
				Log.Warn($"Notification {(enable ? "enable" : "disable")} failed (Uuid:{Uuid.ToStringUpper()})", ex);
				throw;
			}
		}
		public void ChangeIndication(bool enable, int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			if (!Peripheral.IsConnected)
			{
				Log.Warn("Change of indication failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Change of indication failed, not connected");
			}
			// Either Indicate or IndicateEncryptionRequired is enough, matching the notification
			// check.
			if ((Property & (CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired)) == 0)
			{
				Log.Warn("Change of indication failed, not supported by characteristic");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Change of indication failed, not supported by characteristic");
			}
			try
			{
				SetIndicationState(enable, timeout, cancellationToken);
				Log.Info($"Indication {(enable ? "enabled" : "disabled")} (Uuid:{Uuid.ToStringUpper()})");
			}
			catch (Exception ex)
			{
				Log.Warn($"Indication {(enable ? "enable" : "disable")} failed (Uuid:{Uuid.ToStringUpper()})", ex);
				throw;
			}
		}
		/// <summary>
		/// Disposes each descriptor but leaves the dictionary entries in place.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (KeyValuePair<DescriptorType, IDescriptor> entry in Descriptors)
			{
				entry.Value.Dispose();
			};
		}
		/// <summary>
		/// The four hooks are called only after the connection and property checks pass, and always
		/// inside the callers' try blocks. Exceptions thrown here are therefore logged and
		/// rethrown.
		/// </summary>
		protected abstract byte[] ReadValue(int timeout, CancellationToken cancellationToken);
		protected abstract void WriteValue(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken);
		protected abstract void SetNotificationState(bool enable, int timeout, CancellationToken cancellationToken);
		protected abstract void SetIndicationState(bool enable, int timeout, CancellationToken cancellationToken);
		public abstract byte[] Value { get; }
	}
}
