/*
 * Provides the shared public read and write flow for descriptors. ReadData and WriteData check
 * that the characteristic's peripheral is connected, delegate to the abstract core methods that
 * subclasses implement, log the outcome and rethrow any failure unchanged. The async variants run
 * the synchronous ones on the thread pool. The owning characteristic and its peripheral are
 * captured once in the constructor and exposed to subclasses as typed properties.
 */
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.BriraVo.Service
{
	internal abstract class DescriptorBase<TCharacteristic, TPeripheral> : IDescriptor, IDisposable where TCharacteristic : ICharacteristic where TPeripheral : IPeripheral
	{
		private readonly DescriptorType m_Type;
		private readonly ICharacteristic m_Characteristic;
		private readonly ILog m_Log;
		private TPeripheral m_OwnerPeripheral;
		private TCharacteristic m_OwnerCharacteristic;
		public abstract byte[] Value { get; }
		protected abstract byte[] ReadDataCore(int Timeout, CancellationToken Token);
		protected abstract void WriteDataCore(byte[] Data, int Timeout, CancellationToken Token);
		public DescriptorType Type
		{
			get
			{
				return m_Type;
			}
		}
		public ICharacteristic Characteristic
		{
			get
			{
				return m_Characteristic;
			}
		}
		public ILog Log
		{
			get
			{
				return m_Log;
			}
		}
		protected TPeripheral OwnerPeripheral
		{
			get
			{
				return m_OwnerPeripheral;
			}
			private set
			{
				m_OwnerPeripheral = value;
			}
		}
		protected TCharacteristic OwnerCharacteristic
		{
			get
			{
				return m_OwnerCharacteristic;
			}
			private set
			{
				m_OwnerCharacteristic = value;
			}
		}
		protected DescriptorBase(TCharacteristic Characteristic, DescriptorType Type, string Component)
		{
			// The logger name combines the component string with the characteristic UUID and the
			// descriptor type, so each log line identifies which descriptor produced it.
			m_Log = LogManager.GetLogger(string.Format("{0} [{1}, {2}]", Component, Characteristic.Uuid, Type));
			m_Characteristic = Characteristic;
			OwnerCharacteristic = Characteristic;
			// The characteristic's Peripheral is cast to TPeripheral; if it is of another type,
			// the cast throws and construction fails.
			OwnerPeripheral = (TPeripheral)OwnerCharacteristic.Peripheral;
			m_Type = Type;
		}
		public override string ToString()
		{
			return string.Format("Type:{0}", Type);
		}
		public Task<byte[]> ReadDataAsync(int Timeout, CancellationToken Token)
		{
			// The token goes both to Task.Run, so a token already cancelled before start yields a
			// cancelled task without running ReadData, and to ReadData itself for use during the
			// operation.
			return Task.Run<byte[]>(() => ReadData(Timeout, Token), Token);
		}
		public Task WriteDataAsync(byte[] Data, int Timeout, CancellationToken Token)
		{
			return Task.Run(delegate
			{
				WriteData(Data, Timeout, Token);
			}, Token);
		}
		public byte[] ReadData(int Timeout, CancellationToken Token)
		{
			ProtectedThread.GetInstance().SetCurrentThreadProtected();
			// A disconnected peripheral fails fast with a warning and never reaches ReadDataCore.
			if (!Characteristic.Peripheral.IsConnected)
			{
				Log.Warn("Read from peripheral failed, not connected");
				throw ExceptionHelper.ResultToException((BleResult)2, "Read from peripheral failed, not connected");
			}
			try
			{
				byte[] value = ReadDataCore(Timeout, Token);
				Log.Info("Descriptor read (Uuid:" + OwnerCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(value) + ")");
				return value;
			}
			catch (Exception ex)
			{
				// Any failure from ReadDataCore is logged with the UUID and type, then rethrown by
				// throw; so the original exception and its stack trace reach the caller.
				Log.Warn("Descriptor read failed (Uuid:" + OwnerCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + ")", ex);
				throw;
			}
		}
		public void WriteData(byte[] Data, int Timeout, CancellationToken Token)
		{
			ProtectedThread.GetInstance().SetCurrentThreadProtected();
			if (!Characteristic.Peripheral.IsConnected)
			{
				Log.Warn("Write to peripheral failed, not connected");
				throw ExceptionHelper.ResultToException((BleResult)2, "Write to peripheral failed, not connected");
			}
			try
			{
				WriteDataCore(Data, Timeout, Token);
				Log.Info("Descriptor write (Uuid:" + OwnerCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(Data) + ")");
			}
			catch (Exception ex)
			{
				// The data is included in the failure log as well, so a rejected write shows what
				// was sent.
				Log.Warn("Descriptor write failed (Uuid:" + OwnerCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(Data) + ")", ex);
				throw;
			}
		}
		public virtual void Dispose()
		{
		}
	}
}
