namespace Talralor.BleLibrary.BriraVo.Service
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Talralor.BleLibrary.Remote;
	using Talralor.BleLibrary.Service;
	using Talralor.BleLibrary.Utility;
	using Talralor.DotNETLibrary.Log;
	using NotificationReceivedEventArgs = Talralor.BleLibrary.Service.NotificationReceivedEventArgs;

	/// <summary>
	/// Shared base for remote characteristics. It checks the connection and the declared
	/// properties before calling the transfer methods of the derived class, raises notifications
	/// and indications through the adapter and owns its descriptors.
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
		public abstract byte[] Value { get; }
		protected TPeripheral OwnerPeripheral { get; private set; }

		public event EventHandler<NotificationReceivedEventArgs> NotificationReceived = delegate { };
		public event EventHandler<IndicationReceivedEventArgs> IndicationReceived = delegate { };

		protected CharacteristicBase(TPeripheral peripheral, Uuid uuid, CharacteristicProperties properties, CharacteristicPermissions permissions, string loggerName)
		{
			log = LogManager.GetLogger($"{loggerName} [{uuid}]");
			Peripheral = peripheral;
			OwnerPeripheral = peripheral;
			Uuid = uuid;
			this.properties = properties;
			this.permissions = permissions;
			descriptors = new Dictionary<DescriptorType, IDescriptor>();
		}

		protected abstract byte[] ReadDataCore(int timeout, CancellationToken cancellationToken);
		protected abstract void WriteDataCore(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken);
		protected abstract void EnableNotificationsCore(bool enable, int timeout, CancellationToken cancellationToken);
		protected abstract void EnableIndicationsCore(bool enable, int timeout, CancellationToken cancellationToken);

		/// <summary>
		/// Handlers are raised through the adapter rather than invoked here.
		/// </summary>
		protected void RaiseEvent(object sender, NotificationReceivedEventArgs args)
		{
			Peripheral.Central.Adapter.TriggerEvent(NotificationReceived, sender, args);
		}

		protected void RaiseEvent(object sender, IndicationReceivedEventArgs args)
		{
			Peripheral.Central.Adapter.TriggerEvent(IndicationReceived, sender, args);
		}

		public override string ToString()
		{
			return $"UUID:{Uuid}";
		}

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
				byte[] value = ReadDataCore(timeout, cancellationToken);
				Log.Info($"Characteristic read (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(value)})");
				return value;
			}
			catch (Exception ex)
			{
				Log.Warn($"Characteristic read failed (Uuid:{Uuid.ToStringUpper()})", ex);
				throw;
			}
		}

		/// <summary>
		/// Default resolves to a write with response when the Write property is set, and to a
		/// write command otherwise; the resolved type must be backed by its property bit.
		/// </summary>
		public void WriteData(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
		{
			if (!Peripheral.IsConnected)
			{
				Log.Warn("Write to peripheral failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Write to peripheral failed, not connected");
			}
			if (writeType == WriteType.Default)
			{
				writeType = (Property & CharacteristicProperties.Write) != 0 ? WriteType.Request : WriteType.Command;
			}
			if (!(writeType == WriteType.Request && (Property & CharacteristicProperties.Write) != 0) && !(writeType == WriteType.Command && (Property & CharacteristicProperties.WriteWithoutResponse) != 0))
			{
				Log.Warn("Write to peripheral failed, not supported by characteristic");
				throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Write to peripheral failed, not supported by characteristic");
			}
			try
			{
				WriteDataCore(data, writeType, timeout, cancellationToken);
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
			try
			{
				EnableNotificationsCore(enable, timeout, cancellationToken);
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
			try
			{
				EnableIndicationsCore(enable, timeout, cancellationToken);
				Log.Info($"Indication {(enable ? "enabled" : "disabled")} (Uuid:{Uuid.ToStringUpper()})");
			}
			catch (Exception ex)
			{
				Log.Warn($"Indication {(enable ? "enable" : "disable")} failed (Uuid:{Uuid.ToStringUpper()})", ex);
				throw;
			}
		}

		/// <summary>
		/// Disposes every descriptor but leaves them in the dictionary.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (KeyValuePair<DescriptorType, IDescriptor> entry in Descriptors)
			{
				entry.Value.Dispose();
			}
		}
	}
}
