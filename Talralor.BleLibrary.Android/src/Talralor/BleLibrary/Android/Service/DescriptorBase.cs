/*
 * Abstract base for remote descriptors that mirrors the characteristic base. ReadData and
 * WriteData run the license validator, require the owning characteristic's peripheral to be
 * connected, call the subclass's core method, log the outcome at debug level and rethrow failures
 * unchanged. Unlike characteristics, no property flags are checked before a read or write. The
 * Async methods only run the synchronous ones on the thread pool.
 */
using Android.Bluetooth;
using Talralor.BleLibrary.Android.Remote;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Android.Service
{ 
	internal abstract class DescriptorBase<TCharacteristic, TPeripheral> : IDescriptor, IDisposable where TCharacteristic : ICharacteristic where TPeripheral : IPeripheral
	{	
		#region Fields		
		private readonly DescriptorType type;
		private readonly ICharacteristic characteristic;
		private readonly ILog log;

		private TPeripheral peripheral;
		private TCharacteristic typedCharacteristic;
		#endregion
		
		#region Properties
		public DescriptorType Type { get { return this.type; } }

		public ICharacteristic Characteristic { get { return this.characteristic; } }

		public ILog Log { get { return this.log; } }

		protected TPeripheral Peripheral { get { return this.peripheral; } private set { this.peripheral = value; } }

		protected TCharacteristic TypedCharacteristic { get { return this.typedCharacteristic; } private set { this.typedCharacteristic = value; } }

		public abstract byte[] Value { get; }
		#endregion
		
		#region Constructor
		/// <summary>
		/// The peripheral is taken from the characteristic and cast to TPeripheral, so the cast
		/// throws if that peripheral has another type. The logger name combines the characteristic
		/// UUID with the descriptor type.
		/// </summary>
		protected DescriptorBase(TCharacteristic characteristic, DescriptorType type, String logPrefix)
		{
			log = LogManager.GetLogger(String.Format("{0} [{1}, {2}]", logPrefix, characteristic.Uuid, type));

			this.characteristic = characteristic;
			typedCharacteristic = characteristic;
			peripheral = (TPeripheral)TypedCharacteristic.Peripheral;
			this.type = type;
		}
		#endregion
		
		public override String ToString()
		{
			return String.Format("Type:{0}", Type);
		}
		
		#region User defined methods
		
		protected abstract Byte[] ReadValueCore(Int32 timeout, System.Threading.CancellationToken cancellationToken);
		
		protected abstract void WriteValueCore(Byte[] data, Int32 timeout, System.Threading.CancellationToken cancellationToken);

		/// <summary>
		/// A token already cancelled before the task starts yields a cancelled task without calling
		/// ReadData.
		/// </summary>
		public Task<Byte[]> ReadDataAsync(Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run<Byte[]>(() => ReadData(timeout, cancellationToken), cancellationToken);
		}

		public Task WriteDataAsync(Byte[] data, Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => WriteData(data, timeout, cancellationToken), cancellationToken);
		}

		public Byte[] ReadData(Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				// Connection is read through the characteristic's peripheral, which the
				// constructor also stored in the Peripheral property.
				if (!Characteristic.Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, "Read descriptor failed");
				}
				
				var data = ReadValueCore(timeout, cancellationToken);
				
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Read descriptor succeeded (Data:" + TextConverter.GetText(data) + ")");
				}
				
				return data;
			}
			catch(BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("Read descriptor failed (Error:{0})", be.Result));
				}
			
				throw;
			}
			catch(Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Read descriptor failed (Error:" + e.Message + ")", e);
				}
				
				throw;
			}
		}

		/// <summary>
		/// Data is passed to WriteValueCore unchecked, with no length limit applied here.
		/// </summary>
		public void WriteData(Byte[] data, Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				if (!Characteristic.Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, "Write descriptor failed");
				}
				
				WriteValueCore(data, timeout, cancellationToken);
				
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Write descriptor succeeded (Data:" + TextConverter.GetText(data) + ")");
				}
			}
			catch(BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("Write descriptor failed (Data:{0}, Error:{1})", TextConverter.GetText(data), be.Result));
				}
			
				throw;
			}
			catch(Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Write descriptor failed (Data:" + TextConverter.GetText(data) + ", Error:" + e.Message + ")", e);
				}
				
				throw;
			}
		}

		/// <summary>
		/// Does nothing here; subclasses override it to release their own resources, and the
		/// characteristic base calls it for each descriptor.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion
		
	}
}
