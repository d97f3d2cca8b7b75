/*
 * Represents one remote GATT characteristic by its attribute handle. Reads, writes and
 * notification or indication changes become tasks that the owning peripheral's TaskController runs
 * synchronously, with a timeout and a cancellation token. Each instance subscribes to the dongle's
 * FrameReceived event when it is built and unsubscribes in Dispose, so every characteristic sees
 * every incoming frame and keeps only those whose handle matches its own. Matching notification
 * and indication frames are copied, logged and raised as events, and indications are also
 * confirmed back to the dongle.
 */
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Service
{
	internal sealed class Characteristic : CharacteristicBase<Peripheral>
	{
		private ushort handle;
		/// <summary>
		/// Handle that enabling notifications or indications writes to. It defaults to zero, and
		/// zero makes those calls throw, so it must be assigned before they are used.
		/// </summary>
		private ushort descriptor;
		/// <summary>
		/// No value is cached here and reading this property always throws; data comes only from
		/// ReadDataCore or from the notification and indication events.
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
		public ushort Descriptor
		{
			get
			{
				return descriptor;
			}
			set
			{
				descriptor = value;
			}
		}
		/// <summary>
		/// Permissions are the same fixed value for every instance. Subscribing here means a
		/// characteristic receives frames as soon as it exists, and keeps receiving them until
		/// Dispose.
		/// </summary>
		internal Characteristic(Peripheral Peripheral, CharacteristicProperties Properties, ushort Handle, Uuid Uuid) : base(Peripheral, Uuid, Properties, (CharacteristicPermissions)3, "Talralor.BleLibrary.BriraVo.Service.Characteristic")
		{
			this.Handle = Handle;
			SubscribeToEvents();
		}
		protected override byte[] ReadDataCore(int Timeout, CancellationToken Token)
		{
			if (!Peripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			GattReadTask task = new GattReadTask(OwnerPeripheral.Central, OwnerPeripheral, Handle);
			// Run blocks until the task finishes, times out or is cancelled, so task.Value holds
			// the read result only after it returns.
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
			return task.Value;
		}
		protected override void WriteDataCore(byte[] Data, WriteType WriteType, int Timeout, CancellationToken Token)
		{
			if (!Peripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			// The final argument is true only when WriteType equals 1; every other write type
			// passes false.
			GattWriteTask task = new GattWriteTask(OwnerPeripheral.Central, OwnerPeripheral, Handle, Data, WriteType == (WriteType)1);
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
		}
		protected override void EnableNotificationsCore(bool Enable, int Timeout, CancellationToken Token)
		{
			// Both validity checks come before the connection check, so a missing descriptor or an
			// unsupported property is reported even while disconnected.
			if (Descriptor == 0)
			{
				throw new BleException((BleResult)7);
			}
			// Passes only if Property shares at least one bit with the mask 272; otherwise the
			// call throws.
			if (((int)Property & 272) == 0)
			{
				throw new BleException((BleResult)7);
			}
			if (!Peripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			// Writes two bytes to the Descriptor handle: 1 then 0 to enable, and two zero bytes to
			// disable.
			ChangeNotificationTask task = new ChangeNotificationTask(OwnerPeripheral.Central, OwnerPeripheral, Descriptor, Enable ? new byte[]
			{
				1,
				0
			} : new byte[2]);
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
		}
		protected override void EnableIndicationsCore(bool Enable, int Timeout, CancellationToken Token)
		{
			if (Descriptor == 0)
			{
				throw new BleException((BleResult)7);
			}
			// Same pattern as notifications, but with the mask 544 and the bytes 2 then 0.
			if (((int)Property & 544) == 0)
			{
				throw new BleException((BleResult)7);
			}
			if (!Peripheral.IsConnected)
			{
				throw new BleException((BleResult)2);
			}
			ChangeIndicationTask task = new ChangeIndicationTask(OwnerPeripheral.Central, OwnerPeripheral, Descriptor, Enable ? new byte[]
			{
				2,
				0
			} : new byte[2]);
			OwnerPeripheral.TaskController.Run(task, Timeout, Token);
		}
		private void SubscribeToEvents()
		{
			OwnerPeripheral.Central.Dongle.FrameReceived += ProcessFrameReceived;
		}
		private void UnsubscribeFromEvents()
		{
			OwnerPeripheral.Central.Dongle.FrameReceived -= ProcessFrameReceived;
		}
		private void ProcessFrameReceived(object Sender, FrameReceivedEventArgs Args)
		{
			// Frames from the GAPC and GATTC tasks must come from this peripheral's connection.
			// Frames from any other task type skip this filter and go straight to the switch.
			if (Args.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || Args.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)
			{
				if (Args.Frame.SourceTask.Instance != OwnerPeripheral.Connection)
				{
					return;
				}
			}
			switch (Args.Frame.Id)
			{
			case MessageId.GATTC_EVENT_IND:
			{
				GattcEventInd notification = Args.Frame.ParameterObject as GattcEventInd;
				if (notification == null)
				{
					throw new Exception(string.Format("Unexpected object type for message {0}", Args.Frame.Id));
				}
				// Every characteristic receives the same frame, so only the one whose Handle
				// matches acts on it.
				if (notification.Handle != Handle)
				{
					return;
				}
				// Only the first Length bytes of the backing array are copied. For example, Length
				// 3 with a longer ArrayInst yields a 3-byte payload.
				byte[] notificationValue = new byte[notification.Length];
				Array.Copy(notification.Value.ArrayInst, 0, notificationValue, 0, notification.Length);
				Log.Info(string.Format("GATT Notification (Connection:0x{0:X2} Handle:0x{1:X2} UUID:{2} Value:{3})", Args.Frame.SourceTask.Instance, Handle, Uuid, TextConverter.GetText(notificationValue)));
				RaiseEvent(this, new NotificationReceivedEventArgs(notificationValue));
				return;
			}
			case MessageId.GATTC_EVENT_REQ_IND:
			{
				GattcEventReqInd indication = Args.Frame.ParameterObject as GattcEventReqInd;
				if (indication == null)
				{
					throw new Exception(string.Format("Unexpected object type for message {0}", Args.Frame.Id));
				}
				if (indication.Handle != Handle)
				{
					return;
				}
				byte[] indicationValue = new byte[indication.Length];
				Array.Copy(indication.Value.ArrayInst, 0, indicationValue, 0, indication.Length);
				Log.Info(string.Format("GATT Indication (Connection:0x{0:X2} Handle:0x{1:X2} UUID:{2} Value:{3})", Args.Frame.SourceTask.Instance, Handle, Uuid, TextConverter.GetText(indicationValue)));
				RaiseEvent(this, new IndicationReceivedEventArgs(indicationValue));
				// The confirmation is sent only after event subscribers have run. It goes to the
				// GATTC task instance that sent the indication and carries this Handle.
				OwnerPeripheral.Central.Dongle.TransmitFrame(new Frame((MessageId)3086, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GATTC, Args.Frame.SourceTask.Instance), new GattcEventCfm(Handle)));
				return;
			}
			default:
				return;
			}
		}
		public override void Dispose()
		{
			// Removing the handler first stops the dongle from calling into a disposed
			// characteristic and drops its reference to this object.
			UnsubscribeFromEvents();
			base.Dispose();
		}
	}
}
