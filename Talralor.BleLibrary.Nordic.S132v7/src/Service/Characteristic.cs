/*
 * Adapts one native GATT client characteristic to the library's characteristic base for a
 * Peripheral. Reads, writes and CCCD changes each check the connection, build an operation for the
 * value or CCCD handle, and run it through the peripheral's AttController with the caller's
 * timeout and cancellation token. Native notification and indication events are subscribed in the
 * constructor, logged and raised through the base class, and indications are also confirmed.
 * Dispose releases the native object and the event subscriptions.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Nordic.S132v7.Remote;
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
	internal sealed class Characteristic : CharacteristicBase<Peripheral>
	{
		private readonly Talralor.Bluetooth.Connectivity.Adapter.S132v7.GattcCharacteristic nativeCharacteristic;

		internal Talralor.Bluetooth.Connectivity.Adapter.S132v7.GattcCharacteristic NativeCharacteristic
		{
			get
			{
				return this.nativeCharacteristic;
			}
		}

		/// <summary>
		/// This class keeps no cached value, so the getter throws on every access.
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
				return this.NativeCharacteristic.HandleValue;
			}
		}

		public ushort CccdHandle
		{
			get
			{
				return this.NativeCharacteristic.HandleCccd;
			}
		}

		/// <summary>
		/// Permissions are fixed to readable and writable, whatever the native properties say; the
		/// event handlers attached here are removed in Dispose.
		/// </summary>
		internal Characteristic(Peripheral peripheral, Talralor.Bluetooth.Connectivity.Adapter.S132v7.GattcCharacteristic characteristic) : base(peripheral, BleTypeMapper.ToCoreUuid(characteristic.Uuid), BleTypeMapper.ToServiceCharacteristicProperties(characteristic.Properties), CharacteristicPermissions.Readable | CharacteristicPermissions.Writeable, "Talralor.BleLibrary.Nordic.S132v7.Service.Characteristic")
		{
			this.nativeCharacteristic = characteristic;
			this.SubscribeEvents();
		}

		/// <summary>
		/// Runs a read of the value handle through the peripheral's AttController and returns the
		/// data the operation collected.
		/// </summary>
		protected override byte[] ReadValue(int timeout, CancellationToken cancellationToken)
		{
			if (!base.Peripheral.IsConnected)
			{
				throw new BleException(BleResult.DeviceNotConnected);
			}
			GattReadOperation operation = new GattReadOperation(this.TypedPeripheral.Adapter, this.TypedPeripheral, this.Handle);
			this.TypedPeripheral.AttController.Run(operation, timeout, cancellationToken);
			return operation.ReadData;
		}

		protected override void WriteValue(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
		{
			if (!base.Peripheral.IsConnected)
			{
				throw new BleException(BleResult.DeviceNotConnected);
			}
			Talralor.Bluetooth.Core.Gatt.WriteType nativeWriteType;
			// Writes without response stay that way at any length; writes with response longer
			// than MaxWriteLength become long writes, so 30 bytes with a MaxWriteLength of 20 use
			// LongWrite.
			if (writeType == WriteType.WithoutResponse)
			{
				nativeWriteType = Talralor.Bluetooth.Core.Gatt.WriteType.WithoutResponse;
			}
			else
			{
				if (data.Length > base.Peripheral.MaxWriteLength)
				{
					nativeWriteType = Talralor.Bluetooth.Core.Gatt.WriteType.LongWrite;
				}
				else
				{
					nativeWriteType = Talralor.Bluetooth.Core.Gatt.WriteType.WithResponse;
				}
			}
			GattWriteOperation operation = new GattWriteOperation(this.TypedPeripheral.Adapter, this.TypedPeripheral, this.Handle, data, nativeWriteType);
			this.TypedPeripheral.AttController.Run(operation, timeout, cancellationToken);
		}

		/// <summary>
		/// Checks run in order: zero CCCD handle, no notify property, then no connection. Enabling
		/// writes {1, 0} to the CCCD and disabling writes {0, 0}.
		/// </summary>
		protected override void SetNotificationState(bool enable, int timeout, CancellationToken cancellationToken)
		{
			if (this.CccdHandle == 0)
			{
				throw new BleException(BleResult.CharacteristicNotify);
			}
			if ((this.Property & (CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired)) == 0)
			{
				throw new BleException(BleResult.CharacteristicNotify);
			}
			if (!base.Peripheral.IsConnected)
			{
				throw new BleException(BleResult.DeviceNotConnected);
			}
			ChangeNotificationOperation operation = new ChangeNotificationOperation(this.TypedPeripheral.Adapter, this.TypedPeripheral, this.CccdHandle, enable ? new byte[]
			{
				1,
				0
			} : new byte[2]);
			this.TypedPeripheral.AttController.Run(operation, timeout, cancellationToken);
		}

		/// <summary>
		/// Mirrors SetNotificationState but tests the indicate properties and writes {2, 0} to
		/// enable; failed checks still throw CharacteristicNotify.
		/// </summary>
		protected override void SetIndicationState(bool enable, int timeout, CancellationToken cancellationToken)
		{
			if (this.CccdHandle == 0)
			{
				throw new BleException(BleResult.CharacteristicNotify);
			}
			if ((this.Property & (CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired)) == 0)
			{
				throw new BleException(BleResult.CharacteristicNotify);
			}
			if (!base.Peripheral.IsConnected)
			{
				throw new BleException(BleResult.DeviceNotConnected);
			}
			ChangeIndicationOperation operation = new ChangeIndicationOperation(this.TypedPeripheral.Adapter, this.TypedPeripheral, this.CccdHandle, enable ? new byte[]
			{
				2,
				0
			} : new byte[2]);
			this.TypedPeripheral.AttController.Run(operation, timeout, cancellationToken);
		}

		private void SubscribeEvents()
		{
			this.NativeCharacteristic.Indication += new EventHandler<Talralor.Bluetooth.Adapter.GattcCharacteristicIndicationEventArgs>(this.OnIndication);
			this.NativeCharacteristic.Notification += new EventHandler<Talralor.Bluetooth.Adapter.GattcCharacteristicNotificationEventArgs>(this.OnNotification);
		}

		private void UnsubscribeEvents()
		{
			this.NativeCharacteristic.Indication -= new EventHandler<Talralor.Bluetooth.Adapter.GattcCharacteristicIndicationEventArgs>(this.OnIndication);
			this.NativeCharacteristic.Notification -= new EventHandler<Talralor.Bluetooth.Adapter.GattcCharacteristicNotificationEventArgs>(this.OnNotification);
		}

		private void OnNotification(object sender, Talralor.Bluetooth.Adapter.GattcCharacteristicNotificationEventArgs e)
		{
			Log.Info(string.Format("GATT Notification (Connection:0x{0:X2} Handle:0x{1:X4} UUID:{2} Value:{3})", new object[]
			{
				this.NativeCharacteristic.Service.Connection.Handle,
				this.NativeCharacteristic,
				base.Uuid,
				TextConverter.GetText(e.Data)
			}));
			base.RaiseNotification(this, new NotificationReceivedEventArgs(e.Data));
		}

		/// <summary>
		/// Confirmation goes to the peripheral only after RaiseIndication returns, so handlers run
		/// before the confirm.
		/// </summary>
		private void OnIndication(object sender, Talralor.Bluetooth.Adapter.GattcCharacteristicIndicationEventArgs e)
		{
			Log.Info(string.Format("GATT Indication (Connection:0x{0:X2} Handle:0x{1:X4} UUID:{2} Value:{3})", new object[]
			{
				this.NativeCharacteristic.Service.Connection.Handle,
				this.NativeCharacteristic,
				base.Uuid,
				TextConverter.GetText(e.Data)
			}));
			base.RaiseIndication(this, new IndicationReceivedEventArgs(e.Data));
			this.NativeCharacteristic.ConfirmIndication(default(CancellationToken));
		}

		public override void Dispose()
		{
			this.NativeCharacteristic.Dispose();
			this.UnsubscribeEvents();
			base.Dispose();
		}
	}
}
