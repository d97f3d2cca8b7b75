/*
 * Implements descriptor reads and writes over a single attribute handle. Each call checks the
 * connection, builds a GATT read or write task for Handle, and runs it synchronously through the
 * owning peripheral's TaskController with the caller's timeout and token.
 */
using Talralor.BleLibrary.BriraVo.Remote;
using Talralor.BleLibrary.Service;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Service
{
	internal sealed class Descriptor : DescriptorBase<Characteristic, Peripheral>
	{
		private ushort handle;
		/// <summary>
		/// No value is cached; reading this property always throws, and data is obtained through
		/// ReadData.
		/// </summary>
		public override byte[] Value
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
		public ushort Handle
		{
			get
			{
				return handle;
			}
			private set
			{
				handle = value;
			}
		}
		internal Descriptor(Characteristic Characteristic, DescriptorType Type, ushort Handle) : base(Characteristic, Type, "Talralor.BleLibrary.BriraVo.Service.Descriptor")
		{
			this.Handle = Handle;
			SubscribeToEvents();
		}
		protected override byte[] ReadDataCore(int Timeout, CancellationToken Token)
		{
			if (!OwnerPeripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			GattReadTask task = new GattReadTask(OwnerPeripheral.Central, OwnerPeripheral, Handle);
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
			return task.Value;
		}
		protected override void WriteDataCore(byte[] Data, int Timeout, CancellationToken Token)
		{
			if (!OwnerPeripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			// Descriptor writes always pass false as the final flag, unlike characteristic writes,
			// which derive it from WriteType.
			GattWriteTask task = new GattWriteTask(OwnerPeripheral.Central, OwnerPeripheral, Handle, Data, false);
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
		}
		private void SubscribeToEvents()
		{
		}
		private void UnsubscribeFromEvents()
		{
		}
		public override void Dispose()
		{
			UnsubscribeFromEvents();
			base.Dispose();
		}
	}
}
