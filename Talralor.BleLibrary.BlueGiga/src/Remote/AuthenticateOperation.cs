/*
 * Runs security setup on a connected peripheral as a chain of BGAPI commands. The chain sets
 * security parameters, then bondable mode, deletes any recorded bond, and starts encryption. Each
 * command is enqueued and then awaited for up to 500 ms on one shared AutoResetEvent, which the
 * local response lambdas set after writing the shared result. Those lambdas are detached in
 * Start's finally block. The connection, disconnect, bonding-failure and passkey event handlers
 * stay attached until Cleanup and complete the task from the dispatcher queue. Success comes only
 * from a status event for this connection with bit 0x02 set.
 */
using Talralor.BleLibrary.Local;
using System;
using System.Threading;
using BLE = Talralor.BleLibrary.BlueGiga.BGAPI.BLE;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
	internal sealed class AuthenticateOperation : GattTaskBase
	{
		public bool Bonding { get; private set; }
		public bool Mitm { get; private set; }
		public IoCapabilities IoCapabilities { get; private set; }
		/// <summary>
		/// Holds 0xFF until a status event with bit 0x02 supplies the bonding value.
		/// </summary>
		public byte BondHandle { get; private set; }

		//Attributes
		private byte _connectionHandle;

		/// <summary>
		/// Raw nonzero code from a response or bonding-failure event; OnCompleted uses it only to
		/// append a hex code to the failure log, and null means none was captured.
		/// </summary>
		private ushort? _authenticationResultCode;
		/// <summary>
		/// Set by the passkey entry and display work items so OnCompleted knows to raise the
		/// passkey-complete notification.
		/// </summary>
		private bool _authenticated;

		internal AuthenticateOperation(BlueGiga.Local.Central central, Peripheral peripheral, bool bonding, bool mitm, IoCapabilities ioCapabilities) :
			base(central, peripheral)
		{
			this.Bonding = bonding;
			this.Mitm = mitm;
			this.IoCapabilities = ioCapabilities;
		}

		protected override void Start(CancellationToken cancelToken = default(CancellationToken))
		{
			// Reset on each Start so values from an earlier run cannot reach the log or the
			// passkey-complete notification.
			BondHandle = 0xFF;
			_authenticationResultCode = null;
			_authenticated = false;
			var result = BleResult.Unknown;
			// One event serves all four steps; each step resets it before sending so a late Set
			// from the previous response cannot satisfy the next wait.
			var signal = new AutoResetEvent(false);

			if (!Peripheral.IsConnected)
			{
				Completed(BleResult.PeripheralDisconnected, null);
				return;
			}

			// The event handlers filter on this captured handle.
			_connectionHandle = Peripheral.ConnectionHandle;

			// Neither configuration response is inspected: any arrival counts as success.
			BLE.Responses.SM.SetParametersResponseHandler setParametersResponse = (object sender, BLE.Responses.SM.BondClearResponse e) =>
			{
				result = BleResult.Success;
				signal.Set();
			};

			BLE.Responses.SM.SetBondableModeResponseHandler setBondableModeResponse = (object sender, BLE.Responses.SM.PairingStartResponse e) =>
			{
				result = BleResult.Success;
				signal.Set();
			};

			// Maps the response code through ToBleResult and keeps nonzero codes for the failure
			// log.
			BLE.Responses.SM.DeleteBondingResponseHandler deleteBondingResponse = (object sender, BLE.Responses.SM.BondedDevicesResponse e) =>
			{
				result = BlueGiga.Local.Central.ToBleResult(e.Result);
				if (e.Result != 0)
				{
					_authenticationResultCode = e.Result;
				}

				signal.Set();
			};

			BLE.Responses.SM.EncryptStartResponseHandler encryptStartResponse = (object sender, BLE.Responses.SM.PasskeyResponse e) =>
			{
				// Responses for other connections are ignored, so the wait can run out and report
				// a timeout.
				if (e.Handle != Peripheral.ConnectionHandle)
				{
					return;
				}

				result = BlueGiga.Local.Central.ToBleResult(e.Result);
				if (e.Result != 0)
				{
					_authenticationResultCode = e.Result;
				}

				signal.Set();
			};

			try
			{
				CentralManager.BGAPIHostInternal.SetParametersResponse += setParametersResponse;
				CentralManager.BGAPIHostInternal.SetBondableModeResponse += setBondableModeResponse;
				CentralManager.BGAPIHostInternal.DeleteBondingResponse += deleteBondingResponse;
				CentralManager.BGAPIHostInternal.EncryptStartResponse += encryptStartResponse;
				// These five stay attached past Start, until Cleanup, because the final outcome
				// arrives as events after encryption starts.
				CentralManager.BGAPIHostInternal.ConnectionStatusChanged += OnConnectionEstablished;
				CentralManager.BGAPIHostInternal.Disconnected += OnDisconnected;
				CentralManager.BGAPIHostInternal.BondingFail += OnBondingFail;
				CentralManager.BGAPIHostInternal.PasskeyRequest += OnPasskeyRequest;
				CentralManager.BGAPIHostInternal.PasskeyDisplay += OnPasskeyDisplay;

				signal.Reset();
				// Mitm true sends 0x01 and false sends 0x00, followed by the configured minimum
				// key size and the IoCapabilities value cast to a byte.
				var setParametersCommandBytes = CentralManager.BGAPIHostInternal.BuildSetParametersCommand(Mitm ? (byte)0x01 : (byte)0x00, (byte)BleConfiguration.MinKeySize, (byte)IoCapabilities);
				CentralManager.EnqueuePacket(setParametersCommandBytes, true);
				// A timeout overrides whatever result holds, so a missing response fails the step.
				if (!signal.WaitOne(500))
				{
					result = BleResult.OperationTimeout;
				}
				if (result != BleResult.Success)
				{
					Completed(result, null);
					return;
				}

				signal.Reset();
				var setBondableModeCommandBytes = CentralManager.BGAPIHostInternal.BuildSetBondableModeCommand(Bonding ? (byte)0x01 : (byte)0x00);
				CentralManager.EnqueuePacket(setBondableModeCommandBytes, true);
				if (!signal.WaitOne(500))
				{
					result = BleResult.OperationTimeout;
				}
				if (result != BleResult.Success)
				{
					Completed(result, null);
					return;
				}

				// The delete step runs only when the peripheral's bond is a BlueGiga.Local.Bond;
				// otherwise it is skipped.
				var bond = Peripheral.Bond as BlueGiga.Local.Bond;
				if (bond != null)
				{
					signal.Reset();
					var replaceBondingCommandBytes = CentralManager.BGAPIHostInternal.BuildDeleteBondingCommand(bond.Index);
					CentralManager.EnqueuePacket(replaceBondingCommandBytes, true);
					if (!signal.WaitOne(500))
					{
						result = BleResult.OperationTimeout;
					}
					if (result != BleResult.Success)
					{
						Completed(result, null);
						return;
					}
				}

				signal.Reset();
				// Success here only means the command was accepted; the task stays open until an
				// event calls Completed.
				var encryptStartCommandBytes = CentralManager.BGAPIHostInternal.BuildEncryptStartCommand(Peripheral.ConnectionHandle, 0x01);
				CentralManager.EnqueuePacket(encryptStartCommandBytes, true);
				if (!signal.WaitOne(500))
				{
					result = BleResult.OperationTimeout;
				}
				if (result != BleResult.Success)
				{
					Completed(result, null);
				}
			}
			finally
			{
				// Runs on every exit, including the early returns, so later responses cannot write
				// into this run's locals.
				CentralManager.BGAPIHostInternal.SetParametersResponse -= setParametersResponse;
				CentralManager.BGAPIHostInternal.SetBondableModeResponse -= setBondableModeResponse;
				CentralManager.BGAPIHostInternal.DeleteBondingResponse -= deleteBondingResponse;
				CentralManager.BGAPIHostInternal.EncryptStartResponse -= encryptStartResponse;
			}
		}

		private void OnPasskeyRequest(object sender, BLE.Events.SM.EncryptionChangedEvent e)
		{
			if (e.Handle != _connectionHandle)
			{
				return;
			}

			Log.Info($"Peripheral passkey entry request (Connection:0x{e.Handle:X2})");
			// The entry request is raised on the dispatcher queue rather than on the thread
			// delivering the event.
			CentralManager.BGAPIDispatcher.QueueUserWorkItem(PasskeyEntryWorkItem, null);
		}

		private void OnPasskeyDisplay(object sender, BLE.Events.SM.PasskeyDisplayEvent e)
		{
			if (e.Handle != _connectionHandle)
			{
				return;
			}

			Log.Info($"Peripheral passkey display request (Connection:0x{e.Handle:X2})");
			CentralManager.BGAPIDispatcher.QueueUserWorkItem((state) =>
			{
				// Set before raising so OnCompleted later pairs this with RaisePasskeyComplete.
				_authenticated = true;
				// CreatePasskeyString may return null.
				Peripheral.RaisePasskeyDisplay(CreatePasskeyString(e.Passkey));
			}, null);
		}

		private void OnBondingFail(object sender, BLE.Events.SM.PasskeyRequestEvent e)
		{
			if (e.Handle != _connectionHandle)
			{
				return;
			}

			// Stored before queuing so the failure log can include the raw code.
			_authenticationResultCode = e.Result;
			Log.Info($"Peripheral bonding failed (Connection: 0x{e.Handle:X2} Result: 0x{e.Result:X4})");
			CentralManager.BGAPIDispatcher.QueueUserWorkItem((state) =>
			{
				Completed(BlueGiga.Local.Central.ToBleResult(e.Result), null);
			}, null);
		}

		private void OnDisconnected(object sender, BLE.Events.Connection.ConnectionUpdateEvent e)
		{
			CentralManager.BGAPIDispatcher.QueueUserWorkItem((state) =>
			{
				// While the handle is still 0xFF, a disconnection of any connection completes the task.
				if (_connectionHandle != 0xFF && e.Connection != _connectionHandle)
				{
					return;
				}
				Completed(BleResult.ConnectionLost, null);
			}, null);
		}

		private void OnConnectionEstablished(object sender, BLE.Events.Connection.ConnectionEstablishedEvent e)
		{
			if (e.Handle != _connectionHandle)
			{
				return;
			}

			CentralManager.BGAPIDispatcher.QueueUserWorkItem((state) =>
			{
				// Only bit 0x02 matters: flags 0x03 complete the task, while flags 0x01 are
				// ignored and leave it waiting.
				if (BitMask(e.Flags, 0x02))
				{
					BondHandle = e.Bonding;
					Completed(BleResult.Success, null);
				}
			}, null);
		}

		protected override void OnCompleted(BleResult result)
		{
			if (_authenticated)
			{
				Peripheral.RaisePasskeyComplete();
			}
			if (result == BleResult.Success)
			{
				Log.Info($"Authenticated (Connection:0x{_connectionHandle:X2})");
			}
			else
			{
				// The hex suffix is appended only when a raw code was captured.
				Log.Error($"Authenticate failed (Connection:0x{_connectionHandle:X2} Result:{result}{(_authenticationResultCode.HasValue ? $" (0x{_authenticationResultCode.Value:X4})" : "")}");
			}
		}

		protected override void Cleanup()
		{
			// Removes the event handlers attached in Start; the response handlers were already
			// removed in Start's finally block.
			CentralManager.BGAPIHostInternal.ConnectionStatusChanged -= OnConnectionEstablished;
			CentralManager.BGAPIHostInternal.Disconnected -= OnDisconnected;
			CentralManager.BGAPIHostInternal.BondingFail -= OnBondingFail;
			CentralManager.BGAPIHostInternal.PasskeyRequest -= OnPasskeyRequest;
			CentralManager.BGAPIHostInternal.PasskeyDisplay -= OnPasskeyDisplay;
			base.Cleanup();
		}

		public override string ToString()
		{
			return $"Authenticate (Address:{Peripheral.Address.ToExtendedString()})";
		}

		/// <summary>
		/// True only when every bit of mask is set: flags 0x06 with mask 0x02 gives true, and flags
		/// 0x04 gives false.
		/// </summary>
		private bool BitMask(byte flags, byte mask)
		{
			return (flags & mask) == mask;
		}

		private string CreatePasskeyString(uint passkey)
		{
			try
			{
				// "D6" pads to at least six digits, so 42 becomes "000042"; values above 999999
				// produce more digits and yield null.
				var text = passkey.ToString("D6");
				if (text.Length != 6)
				{
					return null;
				}

				return text;
			}
			catch (Exception ex)
			{
				Log.Debug("Failed to convert passkey", ex);
			}

			return null;
		}

		private void PasskeyEntryWorkItem(object state)
		{
			// This is the same flag the passkey display path sets.
			_authenticated = true;
			Peripheral.RaisePasskeyEntry();
		}
	}
}
