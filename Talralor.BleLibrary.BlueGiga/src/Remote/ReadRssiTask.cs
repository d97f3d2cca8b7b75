/*
 * Reads a connected peripheral's signal strength by sending a get-RSSI command and blocking until
 * the matching response arrives or 500 ms pass. Start subscribes a handler to the host's RSSI
 * response event, enqueues the command, then waits on an event that the handler signals after
 * storing the value in Rssi. The handler is unsubscribed in finally, so it is removed on success,
 * timeout or exception.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
	internal sealed class ReadRssiTask : GattTaskBase
	{
		private sbyte rssi;
		private byte connectionHandle;

		public sbyte Rssi { get { return rssi; } private set { rssi = value; } }

		private byte ConnectionHandle { get => connectionHandle; set => connectionHandle = value; }

		internal ReadRssiTask(Central central, Peripheral peripheral) : base(central, peripheral)
		{
		}

		protected override void Start(CancellationToken cancellationToken = default)
		{
			var state = new RssiWaitState
			{
				Owner = this,
				ResponseEvent = new AutoResetEvent(false)
			};
			// Checked before subscribing, so this early return needs no cleanup.
			if (!Peripheral.IsConnected)
			{
				Completed(BleResult.NotConnected, null);
				return;
			}

			ConnectionHandle = Peripheral.ConnectionHandle;

			var handler = new GetRssiResponseHandler(state.OnRssiResponse);
			try
			{
				// Subscribing before enqueuing ensures a fast response is not missed.
				CentralManager.BGAPIHostInternal.GetRssiResponse += handler;
				CentralManager.EnqueuePacket(CentralManager.BGAPIHostInternal.BuildGetRssiCommand(ConnectionHandle), true);

				if (!state.ResponseEvent.WaitOne(500))
				{
					CentralManager.Log.WarnFormat("Read RSSI response timeout");
					// Rssi keeps its earlier value on timeout.
					Completed(BleResult.Timeout, null);
					return;
				}
				Completed(BleResult.OK, null);
			}
			finally
			{
				CentralManager.BGAPIHostInternal.GetRssiResponse -= handler;
			}
		}
		public override String ToString()
		{
			return String.Format("Read RSSI (Connection:{0})", Peripheral.ConnectionHandle);
		}

		private sealed class RssiWaitState
		{
			public ReadRssiTask Owner;
			public AutoResetEvent ResponseEvent;

			internal void OnRssiResponse(object sender, RssiResponse response)
			{
				// Responses for other connections are ignored and never release the wait.
				if (response.Connection != Owner.ConnectionHandle)
				{
					// Wrong connection
					return;
				}

				Owner.CentralManager.Log.DebugFormat("Peripheral RSSI (Connection:0x{0:X2} RSSI:{1})", response.Connection, response.Rssi);
				Owner.Rssi = response.Rssi;
				ResponseEvent.Set();
			}
		}
	}
}
