/*
 * Writes a value to one attribute handle on a connected peripheral, as a task the central runs, in
 * one of three modes. Primary sends a write command and completes as soon as its response arrives.
 * Secondary sends an attribute write and, on success, waits for the procedure-completed event.
 * Tertiary splits the value into segments that are sent as prepare writes at growing offsets, each
 * further segment started from the procedure-completed handler, and then sends an execute write.
 * Start subscribes the disconnect and procedure-completed handlers, which Cleanup removes, while
 * each response handler lives only around its own command.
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
	internal class GattWriteTask : GattTaskBase
	{
		private readonly RemoteMode operationValue;

		internal GattWriteTask(Central central, Peripheral peripheral, ushort handle, byte[] value, RemoteMode operation) : base(central, peripheral)
		{
			this.HandleValue = handle;
			this.WriteValue = value;
			this.operationValue = operation;
		}

		public ushort HandleValue { get; private set; }

		public byte[] WriteValue { get; private set; }

		public RemoteMode OperationValue
		{
			get
			{
				return this.operationValue;
			}
		}

		private byte ConnectionHandle { get; set; }

		/// <summary>
		/// Only the Primary response handler sets this, so only Write Command failures carry a raw
		/// status suffix in the log.
		/// </summary>
		private ushort? ReadValueError { get; set; }

		private bool UseQueuedWrite { get; set; }

		/// <summary>
		/// Byte offset of the next segment in WriteValue; it is also sent with each prepare write.
		/// </summary>
		private ushort PrepareWriteHandleOffset { get; set; }

		private int PrepareWriteSegmentLength { get; set; }

		/// <summary>
		/// False while segments are being prepared and true once the execute write is sent; the
		/// procedure-completed handler uses it to tell a segment's completion from the final one.
		/// </summary>
		private bool ExecuteWrite { get; set; }

		protected override void Start(CancellationToken cancelToken = default(CancellationToken))
		{
			this.ReadValueError = null;
			if (!base.Peripheral.IsConnected)
			{
				base.Completed(BleResult.Disconnected, null);
				return;
			}
			this.ConnectionHandle = base.Peripheral.ConnectionHandle;
			// A queued write (Tertiary mode) is flagged for segmented handling, which the
			// completion handler relies on to send the next segment.
			this.UseQueuedWrite = (this.OperationValue == RemoteMode.Tertiary);
			if (this.UseQueuedWrite)
			{
				this.PrepareWriteHandleOffset = 0;
				// Segment size example: a MaxWriteLength of 20 gives 18-byte segments.
				this.PrepareWriteSegmentLength = base.Peripheral.MaxWriteLength - 2;
			}
			// These two stay attached across all segments of a queued write, because every later
			// call to BglibStart comes from the procedure-completed handler.
			base.CentralManager.BGAPIHostInternal.Disconnected += this.BglibOnBleEventConnectionDisconnected;
			base.CentralManager.BGAPIHostInternal.ProcedureCompleted += this.BglibOnBleEventAttClientProcedureCompleted;
			this.BglibStart();
		}

		private void BglibStart()
		{
			// A fresh result and event are made on each call, so each segment of a queued write
			// waits on its own response.
			BleResult result = BleResult.Failure;
			AutoResetEvent responseReceived = new AutoResetEvent(false);
			switch (this.OperationValue)
			{
			case RemoteMode.Primary:
			{
				WriteCommandResponseHandler onWriteCommandResponse = delegate(object sender, ExecuteWriteResponse e)
				{
					if (e.Connection != this.ConnectionHandle)
					{
						return;
					}
					this.ReadValueError = e.Result;
					result = Central.ToBleResult(e.Result);
					if (result != BleResult.Success)
					{
						this.Log.Debug(string.Format("Write handle failed (Handle:0x{0:X4} Result:{1}(0x{2:X4}))", this.HandleValue, result, e.Result));
					}
					responseReceived.Set();
				};
				try
				{
					base.CentralManager.BGAPIHostInternal.WriteCommandResponse += onWriteCommandResponse;
					base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildWriteCommandCommand(this.ConnectionHandle, this.HandleValue, this.WriteValue), true);
					if (!responseReceived.WaitOne(500))
					{
						base.Log.InfoFormat("Write handle response timeout", new object[0]);
						base.Completed(BleResult.TimeoutError, null);
					}
					// Unlike the other modes, Primary completes here with the response status,
					// whether it succeeded or not, without waiting for procedure-completed.
					base.Completed(result, null);
				}
				finally
				{
					base.CentralManager.BGAPIHostInternal.WriteCommandResponse -= onWriteCommandResponse;
				}
				break;
			}
			case RemoteMode.Secondary:
			{
				AttributeWriteResponseHandler onAttributeWriteResponse = delegate(object sender, PrepareWriteResponse e)
				{
					if (e.Connection != this.ConnectionHandle)
					{
						return;
					}
					result = Central.ToBleResult(e.Result);
					if (result != BleResult.Success)
					{
						this.Log.Debug(string.Format("Write handle failed (Handle:0x{0:X4} Result:{1})", this.HandleValue, result));
					}
					responseReceived.Set();
				};
				try
				{
					base.CentralManager.BGAPIHostInternal.AttributeWriteResponse += onAttributeWriteResponse;
					base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildAttributeWriteCommand(this.ConnectionHandle, this.HandleValue, this.WriteValue), true);
					if (!responseReceived.WaitOne(500))
					{
						base.Log.DebugFormat("Write handle response timeout", new object[0]);
						base.Completed(BleResult.TimeoutError, null);
					}
					// Success leaves the task open; the procedure-completed handler finishes it
					// when the event for this handle arrives.
					if (result != BleResult.Success)
					{
						base.Completed(result, null);
					}
				}
				finally
				{
					base.CentralManager.BGAPIHostInternal.AttributeWriteResponse -= onAttributeWriteResponse;
				}
				break;
			}
			case RemoteMode.Tertiary:
				// Empty value: offset 0 is not below length 0, so no segment is sent and the
				// execute write goes out directly.
				if (this.PrepareWriteHandleOffset < this.WriteValue.Length)
				{
					this.ExecuteWrite = false;
					PrepareWriteResponseHandler onPrepareWriteHandleResponse = delegate(object sender, IndicateResponse e)
					{
						if (e.Connection != this.ConnectionHandle)
						{
							return;
						}
						result = Central.ToBleResult(e.Result);
						if (result != BleResult.Success)
						{
							this.Log.Debug(string.Format("Write prepare failed (Handle:0x{0:X4} Result:{1})", this.HandleValue, result));
						}
						responseReceived.Set();
					};
					try
					{
						// Segment trace for 40 bytes with 18-byte segments: offsets 0, 18 and 36
						// send 18, 18 and 4 bytes; then offset 40 equals the length and the
						// execute write follows.
						int num = Math.Min(this.PrepareWriteSegmentLength, this.WriteValue.Length - this.PrepareWriteHandleOffset);
						byte[] array = new byte[num];
						Array.Copy(this.WriteValue, (int)this.PrepareWriteHandleOffset, array, 0, num);
						base.CentralManager.BGAPIHostInternal.PrepareWriteResponse += onPrepareWriteHandleResponse;
						base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildPrepareWriteCommand(this.ConnectionHandle, this.HandleValue, this.PrepareWriteHandleOffset, array), true);
						if (!responseReceived.WaitOne(500))
						{
							base.Log.DebugFormat("Write prepare response timeout", new object[0]);
							base.Completed(BleResult.TimeoutError, null);
						}
						// The offset advances before the status check; a failed status completes
						// the task here, while success waits for procedure-completed to start the
						// next segment.
						this.PrepareWriteHandleOffset += (ushort)num;
						if (result != BleResult.Success)
						{
							base.Completed(result, null);
						}
					}
					finally
					{
						base.CentralManager.BGAPIHostInternal.PrepareWriteResponse -= onPrepareWriteHandleResponse;
					}
				}
				else
				{
					this.ExecuteWrite = true;
					ExecuteWriteResponseHandler onExecuteWriteHandleResponse = delegate(object sender, NotifyResponse e)
					{
						if (e.Connection != this.ConnectionHandle)
						{
							return;
						}
						result = Central.ToBleResult(e.Result);
						if (result != BleResult.Success)
						{
							this.Log.Debug(string.Format("Execute write failed (Handle:0x{0:X4} Result:{1})", this.HandleValue, result));
						}
						responseReceived.Set();
					};
					try
					{
						base.CentralManager.BGAPIHostInternal.ExecuteWriteResponse += onExecuteWriteHandleResponse;
						// ExecuteWrite was set before sending, so the procedure-completed event
						// for this command ends the task instead of starting another segment.
						base.CentralManager.EnqueuePacket(base.CentralManager.BGAPIHostInternal.BuildExecuteWriteCommand(this.ConnectionHandle, 1), true);
						if (!responseReceived.WaitOne(500))
						{
							base.Log.DebugFormat("Execute write response timeout", new object[0]);
							base.Completed(BleResult.TimeoutError, null);
						}
						if (result != BleResult.Success)
						{
							base.Completed(result, null);
						}
					}
					finally
					{
						base.CentralManager.BGAPIHostInternal.ExecuteWriteResponse -= onExecuteWriteHandleResponse;
					}
				}
				break;
			default:
				// Any RemoteMode value other than the three handled ones throws.
				throw new ArgumentOutOfRangeException();
			}
		}

		protected override void Cleanup()
		{
			base.CentralManager.BGAPIHostInternal.ProcedureCompleted -= this.BglibOnBleEventAttClientProcedureCompleted;
			base.CentralManager.BGAPIHostInternal.Disconnected -= this.BglibOnBleEventConnectionDisconnected;
			base.Cleanup();
		}

		protected override void OnCompleted(BleResult result)
		{
			if (result == BleResult.Success)
			{
				base.Log.Debug(string.Format("GATT {0} (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3})", new object[]
				{
					GattWriteTask.OperationKindToString(this.OperationValue),
					this.ConnectionHandle,
					this.HandleValue,
					TextConverter.GetText(this.WriteValue)
				}));
				return;
			}
			base.Log.Warn(string.Format("GATT {0} failed (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3} Result:{4}{5})", new object[]
			{
				GattWriteTask.OperationKindToString(this.OperationValue),
				this.ConnectionHandle,
				this.HandleValue,
				TextConverter.GetText(this.WriteValue),
				result,
				this.ReadValueError.HasValue ? string.Format(" (0x{0:X4})", this.ReadValueError.Value) : ""
			}));
		}

		/// <summary>
		/// Same rule as the read task: this task does not run in parallel with any read or write
		/// task.
		/// </summary>
		public override bool IsParallelExecutionProhibited(ITask task)
		{
			return task.GetType() == typeof(GattReadTask) || task.GetType() == typeof(GattWriteTask);
		}

		private void BglibOnBleEventAttClientProcedureCompleted(object sender, FindInformationFoundEvent e)
		{
			if (e.Connection != this.ConnectionHandle)
			{
				return;
			}
			base.Log.Debug(string.Format("BglibOnBleEventAttClientProcedureCompleted (Connection:0x{0:X2} Handle:0x{1:X4})", e.Connection, e.CharacteristicHandle));
			base.CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate(object state)
			{
				if (this.UseQueuedWrite)
				{
					// While segments are pending, events for other handles are skipped; after the
					// execute write, any event on this connection is accepted.
					if (e.CharacteristicHandle != this.HandleValue && !this.ExecuteWrite)
					{
						return;
					}
					// Zero is the only success status accepted here; any other value ends the task
					// with its converted result.
					if (e.Result == 0)
					{
						if (!this.ExecuteWrite)
						{
							// Sends the next segment from the dispatcher thread, reusing the
							// offset advanced by the previous BglibStart call.
							this.BglibStart();
							return;
						}
						this.Completed(BleResult.Success, null);
						return;
					}
					this.Completed(Central.ToBleResult(e.Result), null);
				}
				else if (e.CharacteristicHandle == this.HandleValue)
				{
					// In Primary and Secondary modes, only an event for the task's own handle
					// completes the task.
					this.Completed(Central.ToBleResult(e.Result), null);
				}
			}, null);
		}

		private void BglibOnBleEventConnectionDisconnected(object sender, ConnectionUpdateEvent e)
		{
			base.CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate(object state)
			{
				// Same disconnect rule as the read task: a captured handle of 255 matches any
				// connection.
				if (this.ConnectionHandle != 255 && e.Connection != this.ConnectionHandle)
				{
					return;
				}
				this.Completed(BleResult.ConnectionTerminated, null);
			}, null);
		}

		/// <summary>
		/// Maps the mode to the label used in log messages and ToString; undefined modes throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static string OperationKindToString(RemoteMode operation)
		{
			switch (operation)
			{
			case RemoteMode.Primary:
				return "Write Command";
			case RemoteMode.Secondary:
				return "Write Request";
			case RemoteMode.Tertiary:
				return "Queued Write";
			default:
				throw new ArgumentOutOfRangeException("operation", operation, null);
			}
		}

		public override string ToString()
		{
			// Includes the full write data, rendered by TextConverter, and the peripheral's
			// current connection handle.
			return string.Format("GATT {0} (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3})", new object[]
			{
				GattWriteTask.OperationKindToString(this.OperationValue),
				base.Peripheral.ConnectionHandle,
				this.HandleValue,
				TextConverter.GetText(this.WriteValue)
			});
		}
	}
}
