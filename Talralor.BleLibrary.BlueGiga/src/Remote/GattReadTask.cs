/*
 * Reads one attribute value by handle from a connected peripheral, as a task that the central
 * runs. Start captures the connection handle, subscribes to the host's response, attribute-value,
 * procedure-completed and disconnect events, sends either a long-read or a read-by-handle command,
 * and blocks up to 500 ms for the command response. Value events then fill ReadValue: a plain read
 * completes on its first value, while a long read appends each part and completes on the
 * procedure-completed event. Event work and completion run as dispatcher work items; the per-call
 * response handler is detached in finally, the other three in Cleanup.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
	internal sealed class GattReadTask : GattTaskBase
	{
		internal GattReadTask(Central central, Peripheral peripheral, ushort handle) : base(central, peripheral)
		{
			this.HandleValue = handle;
			this.ReadValue = null;
		}

		public ushort HandleValue { get; private set; }

		public byte[] ReadValue { get; private set; }

		/// <summary>
		/// Sampled from BleConfiguration at each Start, and read again later by the value handler
		/// to choose between appending and completing.
		/// </summary>
		private bool UseLongRead { get; set; }

		private byte ConnectionHandle { get; set; }

		/// <summary>
		/// Raw status from the command response, kept only to append it in hex to the failure log;
		/// it stays null when no response arrived.
		/// </summary>
		private ushort? ReadValueError { get; set; }

		protected override void Start(CancellationToken cancelToken = default(CancellationToken))
		{
			BleResult result = BleResult.Failure;
			AutoResetEvent responseReceived = new AutoResetEvent(false);
			// Cleared on every start so a rerun neither appends to nor reports the previous run's
			// data or error code.
			this.ReadValue = null;
			this.ReadValueError = null;
			this.UseLongRead = BleConfiguration.UseLongRead;
			// Ends at once with Disconnected, without subscribing anything or sending a command.
			if (!base.Peripheral.IsConnected)
			{
				base.Completed(BleResult.Disconnected, null);
				return;
			}
			// Captured once; every handler compares incoming events against this copy, not against
			// the peripheral's current handle.
			this.ConnectionHandle = base.Peripheral.ConnectionHandle;
			if (this.UseLongRead)
			{
				ReadLongResponseHandler onReadLongResponse = delegate(object sender, ReadMultipleResponse e)
				{
					if (e.Connection != this.ConnectionHandle)
					{
						return;
					}
					this.ReadValueError = e.Result;
					result = Central.ToBleResult(e.Result);
					if (result != BleResult.Success)
					{
						this.Log.Debug(string.Format("Read long failed (Handle:0x{0:X4} Result:{1}(0x{2:X4}))", this.HandleValue, result, e.Result));
					}
					responseReceived.Set();
				};
				try
				{
					// The value and procedure-completed handlers are attached before the command
					// is enqueued, so events that follow the response cannot arrive unobserved.
					base.CentralManager.BGAPIHostInternal.ReadLongResponse += onReadLongResponse;
					base.CentralManager.BGAPIHostInternal.ProcedureCompleted += this.BglibOnBleEventAttClientProcedureCompleted;
					base.CentralManager.BGAPIHostInternal.AttributeValue += this.BglibOnBleEventAttClientAttributeValue;
					base.CentralManager.BGAPIHostInternal.Disconnected += this.BglibOnBleEventConnectionDisconnected;
					base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildReadLongCommand(this.ConnectionHandle, this.HandleValue), true);
					// Waits only for the command response, not for the data; the value itself
					// arrives later through the attribute-value event.
					if (!responseReceived.WaitOne(500))
					{
						base.Log.DebugFormat("Read long response timeout", new object[0]);
						base.Completed(BleResult.TimeoutError, null);
					}
					// A failing response status ends the task here; on success the task stays open
					// until a value or procedure-completed event completes it.
					if (result != BleResult.Success)
					{
						base.Completed(result, null);
					}
				}
				finally
				{
					// Only the response handler is removed here; the other three stay attached for
					// the later events and are removed in Cleanup.
					base.CentralManager.BGAPIHostInternal.ReadLongResponse -= onReadLongResponse;
				}
			}
			else
			{
				ReadByHandleResponseHandler onReadByHandleResponse = delegate(object sender, ReadLongResponse e)
				{
					if (e.Connection != this.ConnectionHandle)
					{
						return;
					}
					this.ReadValueError = e.Result;
					result = Central.ToBleResult(e.Result);
					if (result != BleResult.Success)
					{
						this.Log.Debug(string.Format("Read by handle failed (Handle:0x{0:X4} Result:{1}(0x{2:X4}))", this.HandleValue, result, e.Result));
					}
					responseReceived.Set();
				};
				try
				{
					base.CentralManager.BGAPIHostInternal.ReadByHandleResponse += onReadByHandleResponse;
					base.CentralManager.BGAPIHostInternal.ProcedureCompleted += this.BglibOnBleEventAttClientProcedureCompleted;
					base.CentralManager.BGAPIHostInternal.AttributeValue += this.BglibOnBleEventAttClientAttributeValue;
					base.CentralManager.BGAPIHostInternal.Disconnected += this.BglibOnBleEventConnectionDisconnected;
					// Same flow as the long read, but here completion comes from the first
					// matching attribute-value event.
					base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildReadByHandleCommand(this.ConnectionHandle, this.HandleValue), true);
					if (!responseReceived.WaitOne(500))
					{
						base.Log.DebugFormat("Read by handle response timeout", new object[0]);
						base.Completed(BleResult.TimeoutError, null);
					}
					if (result != BleResult.Success)
					{
						base.Completed(result, null);
					}
				}
				finally
				{
					base.CentralManager.BGAPIHostInternal.ReadByHandleResponse -= onReadByHandleResponse;
				}
			}
		}

		protected override void Cleanup()
		{
			base.CentralManager.BGAPIHostInternal.ProcedureCompleted -= this.BglibOnBleEventAttClientProcedureCompleted;
			base.CentralManager.BGAPIHostInternal.AttributeValue -= this.BglibOnBleEventAttClientAttributeValue;
			base.CentralManager.BGAPIHostInternal.Disconnected -= this.BglibOnBleEventConnectionDisconnected;
			base.Cleanup();
		}

		public override bool IsParallelExecutionProhibited(ITask task)
		{
			// Reports that this task must not run alongside any other read or write task,
			// whichever peripheral or handle that task targets.
			return task.GetType() == typeof(GattReadTask) || task.GetType() == typeof(GattWriteTask);
		}

		private void BglibOnBleEventAttClientProcedureCompleted(object sender, FindInformationFoundEvent e)
		{
			// Both the connection and the characteristic handle must match, so completions for
			// other handles on the same connection are ignored.
			if (e.Connection != this.ConnectionHandle || e.CharacteristicHandle != this.HandleValue)
			{
				return;
			}
			base.Log.Debug(string.Format("BglibOnBleEventAttClientProcedureCompleted (Connection:0x{0:X2} Handle:0x{1:X4}", e.Connection, e.CharacteristicHandle));
			// Completion is deferred to the dispatcher, with the event's raw result converted by
			// Central.ToBleResult.
			base.CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate(object state)
			{
				this.Completed(Central.ToBleResult(e.Result), null);
			}, null);
		}

		private void BglibOnBleEventAttClientAttributeValue(object sender, AttributeIndicationEvent e)
		{
			if (e.Connection != this.ConnectionHandle || e.Handle != this.HandleValue)
			{
				return;
			}
			base.Log.Debug(string.Format("BglibOnBleEventAttClientAttributeValue (Connection:0x{0:X2} Handle:0x{1:X4} Type:0x{2:X2} Data:{3})", new object[]
			{
				e.Connection,
				e.Handle,
				e.Type,
				TextConverter.GetText(e.Value)
			}));
			base.CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate(object state)
			{
				// Long read example: parts of 22, 22 and 5 bytes arrive in order, ReadValue grows
				// to 22, 44, then 49 bytes, and the task keeps waiting for procedure-completed to
				// finish.
				if (this.UseLongRead)
				{
					if (this.ReadValue == null)
					{
						this.ReadValue = e.Value;
						return;
					}
					byte[] result = new byte[this.ReadValue.Length + e.Value.Length];
					this.ReadValue.CopyTo(result, 0);
					e.Value.CopyTo(result, this.ReadValue.Length);
					this.ReadValue = result;
					return;
				}
				// A plain read takes the single value as it is and completes successfully at once.
				this.ReadValue = e.Value;
				this.Completed(BleResult.Success, null);
			}, null);
		}

		private void BglibOnBleEventConnectionDisconnected(object sender, ConnectionUpdateEvent e)
		{
			base.CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate(object state)
			{
				// When ConnectionHandle is 255, any disconnect completes the task; otherwise only
				// a disconnect of this connection does.
				if (this.ConnectionHandle != 255 && e.Connection != this.ConnectionHandle)
				{
					return;
				}
				this.Completed(BleResult.ConnectionTerminated, null);
			}, null);
		}

		protected override void OnCompleted(BleResult result)
		{
			if (result == BleResult.Success)
			{
				base.Log.Debug(string.Format("GATT Read (Connection:0x{0:X2} Handle:0x{1:X4} Data:{2})", this.ConnectionHandle, this.HandleValue, TextConverter.GetText(this.ReadValue)));
				return;
			}
			// On failure, the raw status is appended in four hex digits if a response supplied
			// one; for example, 26 becomes " (0x001A)".
			base.Log.Warn(string.Format("GATT Read failed (Connection:0x{0:X2} Handle:0x{1:X4} Result:{2}{3}", new object[]
			{
				this.ConnectionHandle,
				this.HandleValue,
				result,
				this.ReadValueError.HasValue ? string.Format(" (0x{0:X4})", this.ReadValueError.Value) : ""
			}));
		}

		public override string ToString()
		{
			// Uses the peripheral's current connection handle, which can differ from the one
			// captured at Start.
			return string.Format("GATT Read (Connection:0x{0:X2} Handle:0x{1:X4})", base.Peripheral.ConnectionHandle, this.HandleValue);
		}
	}
}
