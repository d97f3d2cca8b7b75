/*
 * Shared base for descriptors that belong to a characteristic of a remote peripheral. The
 * constructor takes the characteristic, its descriptor type and a logger name, and derives the
 * typed peripheral from the characteristic. Reads and writes check the license and the connection,
 * then call the abstract ReadValue or WriteValue hook. Each call is logged and any exception is
 * rethrown, and the async variants run the synchronous ones on the thread pool.
 */
namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Talralor.BleLibrary.Remote;
	using Talralor.BleLibrary.Service;
	using Talralor.BleLibrary.Utility;
	using Talralor.DotNETLibrary.Log;
	internal abstract class GattDescriptorBase<TCharacteristic, TPeripheral> : IDescriptor, IDisposable where TPeripheral : IPeripheral where TCharacteristic : ICharacteristic
	{
		readonly DescriptorType descriptorType;
		readonly ICharacteristic characteristic;
		readonly ILog log;
		protected TPeripheral DescriptorPeripheral { get; private set; }
		protected TCharacteristic DescriptorCharacteristic { get; private set; }
		protected GattDescriptorBase(TCharacteristic characteristic, DescriptorType type, string loggerName)
		{
			// The logger name combines the parent characteristic's UUID with the descriptor type,
			// since one characteristic may hold several descriptors.
			log = LogManager.GetLogger($"{loggerName} [{characteristic.Uuid}, {type}]");
			this.characteristic = characteristic;
			DescriptorCharacteristic = characteristic;
			// The cast throws InvalidCastException when the characteristic's peripheral is not a
			// TPeripheral, so a mismatched pairing fails at construction.
			DescriptorPeripheral = (TPeripheral)DescriptorCharacteristic.Peripheral;
			descriptorType = type;
		}
		public override string ToString()
		{
			return $"Type:{Type}";
		}
		public Task<byte[]> ReadDataAsync(int timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => ReadData(timeout, cancellationToken), cancellationToken);
		}
		public Task WriteDataAsync(byte[] data, int timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => WriteData(data, timeout, cancellationToken), cancellationToken);
		}
		/// <summary>
		/// Unlike characteristic reads, there is no property check here; only the license and the
		/// connection are checked before ReadValue.
		/// </summary>
		public byte[] ReadData(int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			if (!Characteristic.Peripheral.IsConnected)
			{
				Log.Warn("Read from peripheral failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Read from peripheral failed, not connected");
			}
			try
			{
				byte[] value = ReadValue(timeout, cancellationToken);
				Log.Info($"Descriptor read (Uuid:{DescriptorCharacteristic.Uuid.ToStringUpper()} Type:{Type} Data:{TextConverter.GetText(value)})");
				return value;
			}
			catch (Exception ex)
			{
				Log.Warn($"Descriptor read failed (Uuid:{DescriptorCharacteristic.Uuid.ToStringUpper()} Type:{Type})", ex);
				throw;
			}
		}
		public void WriteData(byte[] data, int timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().EnsureUnlocked();
			// The connection state is read through the parent characteristic's peripheral, so a
			// descriptor always follows its characteristic's link.
			if (!Characteristic.Peripheral.IsConnected)
			{
				Log.Warn("Write to peripheral failed, not connected");
				throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Write to peripheral failed, not connected");
			}
			try
			{
				WriteValue(data, timeout, cancellationToken);
				Log.Info($"Descriptor write (Uuid:{DescriptorCharacteristic.Uuid.ToStringUpper()} Type:{Type} Data:{TextConverter.GetText(data)})");
			}
			catch (Exception ex)
			{
				Log.Warn($"Descriptor write failed (Uuid:{DescriptorCharacteristic.Uuid.ToStringUpper()} Type:{Type} Data:{TextConverter.GetText(data)})", ex);
				throw;
			}
		}
		/// <summary>
		/// Nothing is held here; subclasses override Dispose to release their own resources.
		/// CharacteristicBase.Dispose calls this for each descriptor.
		/// </summary>
		public virtual void Dispose()
		{
		}
		public DescriptorType Type
		{
			get
			{
				return descriptorType;
			}
		}
		public ICharacteristic Characteristic
		{
			get
			{
				return characteristic;
			}
		}
		public abstract byte[] Value
		{
			get;
		}
		public ILog Log
		{
			get
			{
				return log;
			}
		}
		protected abstract byte[] ReadValue(int timeout, CancellationToken cancellationToken);
		protected abstract void WriteValue(byte[] data, int timeout, CancellationToken cancellationToken);
	}
}
