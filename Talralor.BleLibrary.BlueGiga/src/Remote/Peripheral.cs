/*
 * Represents a remote BLE peripheral on the BlueGiga adapter. Each request, whether connect,
 * disconnect, service discovery, RSSI read, encryption, bonding or parameter update, becomes a
 * task object run through one lazily created task controller. The controller's started and
 * completed events come back to OnTaskStarted and OnTaskCompleted, which copy results from the
 * finished task into the connection handle, parameter and security sets, bond handle and state,
 * and raise the base class events. Adapter connection-status and disconnect events are subscribed
 * when a connect task starts and filtered by connection handle. Their work is queued on the
 * adapter dispatcher. Bond manager events refresh the cached bond.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;

using Talralor.DotNETLibrary;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.BleLibrary.BlueGiga.Service;
using Talralor.BleLibrary.BlueGiga.Local;

using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
	/// <summary>
	/// Per-connection state lives in connectionHandle, which holds InvalidConnectionHandle while no
	/// link exists. The bond handle survives disconnects because ResetConnection never clears it.
	/// </summary>
	internal sealed class Peripheral : RemoteDeviceBase
	{
		#region Organizational

			#region Constants

				/// <summary>
				/// In milliseconds, that is 45 seconds.
				/// </summary>
				public const int TaskTimeoutMs = 45000;

				// Status flags
				internal const byte ConnectedFlag = 1 << 0;
				internal const byte EncryptedFlag = 1 << 1;
				/// <summary>
				/// FormatFlags gives no text for the Bonded and Pairing bits, so a byte with only
				/// these set prints as hex with empty parentheses; for example, 4 gives "0x04 ()".
				/// </summary>
				internal const byte BondedFlag = 1 << 2;
				internal const byte PairingFlag = 1 << 3;

				// Indicates an unknown connection handle
				internal const byte InvalidConnectionHandle = byte.MaxValue;

				// Indicates an unknown bond handle
				internal const byte InvalidBondHandle = byte.MaxValue;

			#endregion

			#region Members

				// Task controller for operations that should be executed one at a time
				private Talralor.BleLibrary.Utility.TaskControllerParallel taskController;

				/// <summary>
				/// Cached result of the last UpdateBond. It is compared by reference to decide
				/// whether BondChanged must be raised.
				/// </summary>
				private Talralor.BleLibrary.Local.IBond currentBond;

				/// <summary>
				/// Holds InvalidConnectionHandle until a connect task succeeds, and again after
				/// ResetConnection.
				/// </summary>
				private byte connectionHandle;
				/// <summary>
				/// Holds InvalidBondHandle when no bond is known. It is otherwise used as the index
				/// passed to the bond manager's FindBond.
				/// </summary>
				private byte bondHandle;

			#endregion

			#region Properties

				/// <summary>
				/// Reads the cached currentBond, which changes only in UpdateBond. Right after
				/// construction it is false even when a bond handle was given, until UpdateBond
				/// runs.
				/// </summary>
				public bool HasBond
				{
					get { return currentBond != null; }
				}

				// Handle of the connection to the peripheral
				internal byte ConnectionHandle
				{
					get { return connectionHandle; }
					private set { connectionHandle = value; }
				}

				// Bond handle associated with this connection
				private byte BondHandle
				{
					get { return bondHandle; }
					set { bondHandle = value; }
				}

				// Central
				internal Talralor.BleLibrary.BlueGiga.Local.Central Adapter
				{
					// The cast relies on the base Central being the BlueGiga Central handed to the
					// constructor.
					get { return (Talralor.BleLibrary.BlueGiga.Local.Central)Central; }
				}

				// Task controller
				internal TaskControllerParallel TaskController
				{
					get
					{
						// The lock makes sure concurrent first callers create one controller and
						// attach the handlers only once.
						lock (this) {
							if (taskController == null) {
								taskController = new TaskControllerParallel(Central.Adapter, Log);
								taskController.TaskStarted += OnTaskStarted;
								taskController.TaskCompleted += OnTaskCompleted;
							}
						}

						return taskController;
					}
				}

				public override IBond Bond
				{
					// Looked up again on every call instead of using currentBond, so it reflects
					// the bond manager's contents right now.
					get { return (BondHandle != InvalidBondHandle) ? ((Talralor.BleLibrary.BlueGiga.Local.BondManager)Adapter.BondManager).FindBond(BondHandle) : null; }
				}

			#endregion

			#region Routed

				protected override string ComponentName
				{
					get { return "Talralor.BleLibrary.BlueGiga.Remote.Peripheral"; }
				}

			#endregion

			#region Constructors

				/// <summary>
				/// bondHandle may be InvalidBondHandle for an unbonded device. The parameter and
				/// security sets start empty because no link exists yet.
				/// </summary>
				internal Peripheral(Talralor.BleLibrary.BlueGiga.Local.Central central, Uuid id, BluetoothAddress address, string name, byte bondHandle)
					: base(central, id, address, name)
				{
					// Initialize variables
					this.ConnectionHandle = InvalidConnectionHandle;
					this.BondHandle = bondHandle;
					this.SetParameterSet(null);
					this.SetSecuritySet(null);
				}

			#endregion

			#region Begins

				/// <summary>
				/// The Core methods only build a task and hand it to the controller. State changes
				/// caused by the result happen in OnTaskCompleted through the TaskCompleted event.
				/// </summary>
				protected override void ConnectCore(int timeout, CancellationToken cancellationToken)
				{
					ConnectTask task = new ConnectTask(Adapter, this);
					TaskController.Run(task, timeout, cancellationToken);
				}

				protected override void DisconnectCore(int timeout, CancellationToken cancellationToken)
				{
					DisconnectTask task = new DisconnectTask(Adapter, this);
					TaskController.Run(task, timeout, cancellationToken);
				}

			#endregion

			#region Finishes

				protected override List<IService> DiscoverServicesCore(int timeout, CancellationToken cancellationToken)
				{
					ServiceDiscovery task = new ServiceDiscovery(Adapter, this);
					TaskController.Run(task, timeout, cancellationToken);
					// Reads the task's Services right after Run returns and copies them into a new
					// list for the caller.
					return new List<IService>(task.Services);
				}

				protected override int ReadRssiCore(int timeout, CancellationToken cancellationToken)
				{
					ReadRssiTask task = new ReadRssiTask(Adapter, this);
					TaskController.Run(task, timeout, cancellationToken);
					return task.Rssi;
				}

				protected override void EncryptCore(bool passkeyEntry, bool passkeyDisplay, bool secureConnections, IoCapabilities ioCapabilities, int timeout, CancellationToken cancellationToken)
				{
					// Rejected before any task is created, so nothing is sent to the adapter.
					if (secureConnections) { throw new BleException(BleResult.Failed, "This adapter doesn't support LE secure connections."); }

					AuthenticateOperation task = new AuthenticateOperation(Adapter, this, passkeyEntry, passkeyDisplay, ioCapabilities);
					TaskController.Run(task, timeout, cancellationToken);
				}

				protected override void BondCore(IBond bond, int timeout, CancellationToken cancellationToken)
				{
					// EncryptOperation needs the BlueGiga Bond type, so other IBond
					// implementations are refused here.
					if (!(bond is Talralor.BleLibrary.BlueGiga.Local.Bond)) { throw new ArgumentException("Bond has invalid type"); }

					EncryptOperation task = new EncryptOperation(Adapter, this, (Talralor.BleLibrary.BlueGiga.Local.Bond)bond);
					TaskController.Run(task, timeout, cancellationToken);
				}

				protected override void UpdateParametersCore(ParameterSet parameterSet, int timeout, CancellationToken cancellationToken)
				{
					// Each value is cast to ushort, so in an unchecked context a value above 65535
					// wraps; for example, 70000 becomes 4464.
					ConnectionParameterUpdate task = new ConnectionParameterUpdate(Adapter, this, new ParameterSet((ushort)parameterSet.Interval, (ushort)parameterSet.SlaveLatency, (ushort)parameterSet.SupervisionTimeout));
					TaskController.Run(task, timeout, cancellationToken);
				}

			#endregion

			#region Factories

				protected override ICharacteristic CreateCharacteristicCore(Uuid id, CharacteristicProperties properties, ushort commandHandle, ushort declarationHandle)
				{
					// The declaration handle supplied by the caller is stored as the
					// characteristic's CccdHandle.
					return new BlueGigaCharacteristic(this, properties, commandHandle, id) { CccdHandle = declarationHandle };
				}

			#endregion

			#region Authentication

				// Handles the passkey entry authentication method
				protected override void EnterPasskeyCore(string passkey)
				{
					// A null passkey is only logged, and no response packet is sent.
					if (passkey == null)
                    {
                        Log.InfoFormat("No passkey has been entered");
                        return;
                    }

					// Respond with the passkey entered by the user
					uint value;
					// Text that is not an unsigned integer, such as "12a4" or "-1", sends nothing
					// and logs nothing. "000123" is sent as 123.
					if (uint.TryParse(passkey, out value)) {
						Adapter.EnqueuePacket(Adapter.BGAPIHostInternal.BuildPasskeyEntryCommand(ConnectionHandle, value), true);
					}
				}

			#endregion

		#endregion

		#region Codes

			#region Connection

				/// <summary>
				/// Unsubscribes first so that late adapter events cannot act on the handle being
				/// cleared. The state becomes Disconnected last, after services, handle and sets
				/// are cleared.
				/// </summary>
				private void ResetConnection()
				{
					UnsubscribeConnectionEvents();

					ClearServices();

					ConnectionHandle = InvalidConnectionHandle;
					SetParameterSet(null);
					SetSecuritySet(null);

					SetState(State.Disconnected);
				}
                /// <summary>
                /// Called on every connect task start. Any earlier connection ends through
                /// ResetConnection, which removes these subscriptions.
                /// </summary>
                private void SubscribeConnectionEvents()
				{
                    Adapter.BGAPIHostInternal.ConnectionStatusChanged += new ConnectionStatusEventHandler(HandleConnectionStatus);
                    Adapter.BGAPIHostInternal.Disconnected += new DisconnectedEventHandler(HandleDisconnected);
                }
                private void UnsubscribeConnectionEvents()
				{
					// Removing with a newly created delegate works because delegates for the same
					// method and target compare equal.
					Adapter.BGAPIHostInternal.ConnectionStatusChanged -= new ConnectionStatusEventHandler(HandleConnectionStatus);
					Adapter.BGAPIHostInternal.Disconnected -= new DisconnectedEventHandler(HandleDisconnected);
                }

			#endregion

			#region Helpers

				/// <summary>
				/// These helpers raise the base authentication events with this peripheral as
				/// sender.
				/// </summary>
				internal void RaisePasskeyDisplay(string pinCode)
				{
					OnAuthenticationPasskeyDisplay(this, new AuthenticationPasskeyDisplayEventArgs(pinCode, false));
				}
				internal void RaisePasskeyEntry()
				{
					OnAuthenticationPasskeyEntry(this, new AuthenticationPasskeyEntryEventArgs());
				}
				internal void RaisePasskeyComplete()
				{
					OnAuthenticationPasskeyComplete(this, new AuthenticationPasskeyCompleteEventArgs());
				}

			#endregion

			#region Asynchronous operations

				/// <summary>
				/// The connect branch subscribes to adapter events before the connection handle is
				/// known. A disconnect started while already Disconnected leaves the state
				/// unchanged.
				/// </summary>
				private void OnTaskStarted(object sender, TaskStartedEventArgs args)
				{
					if (args.Task is ConnectTask)
					{
                        // Register for the remote connection and disconnection events
                        SubscribeConnectionEvents();

						// Change the state 
						SetState(State.Connecting);
					}
					if (args.Task is DisconnectTask && State != State.Disconnected)
					{
						// Change the state 
						SetState(State.Disconnecting);
					}
				}

				/// <summary>
				/// One handler serves every task type. Each block below tests the task's type and
				/// acts on its result.
				/// </summary>
				private void OnTaskCompleted(object sender, TaskCompletedEventArgs args)
				{
                    ConnectTask connectTask = args.Task as ConnectTask;
					if (connectTask != null)
					{
						if (args.Result == BleResult.Success)
						{
							// The handle and the default parameter, security, data length, PHY and
							// MTU values are set before the state becomes Connected, so
							// subscribers reacting to the state see them in place.
							ConnectionHandle = connectTask.ConnectionHandle;
							SetParameterSet(connectTask.ParameterSet);

							// The second security value starts at 1 here. It is raised to 2, or to
							// 3 with MITM protection, after a successful authentication or
							// encryption.
							SetSecuritySet(new Talralor.BleLibrary.Remote.SecuritySet(1, 1));
							SetDataLengthSet(new Talralor.BleLibrary.Remote.DataLengthSet(Constants.DataLengthDefault, Constants.DataLengthDefault));
							SetPhySet(new Talralor.BleLibrary.Remote.PhySet(Phy.Le1M, Phy.Le1M));
							SetMtu(Constants.AttMtuDefault);

							SetState(State.Connected);
						}
						else if (args.Result == BleResult.AlreadyConnected)
						{
							// The handle and sets are left untouched here, and Connected is not
							// raised, because that happens only on Success.
							Log.InfoFormat("The peripheral is already connected");
							SetState(State.Connected);
						}
						else
						{
							// ResetConnection also removes the adapter subscriptions added when
							// the connect task started.
							Log.Error(string.Format("Connect failed (Result:{0})", args.Result));

							// Remove handle for the ongoing connection attempt
							ResetConnection();
						}

						// Only inform subscribers if the connection attempt was successful
						if (args.Result == BleResult.Success)
						{
							// Inform subscribers that a connection attempt has finished
							OnConnected(this, new ConnectedEventArgs());
						}

						// Scanning is resumed after every connect attempt, whatever the result.
						Adapter.ResumeScan();
					}

					// A failed disconnect is only logged. This handler does not change the state.
					if (args.Task is DisconnectTask && args.Result != BleResult.Success)
					{
						Log.Error(string.Format("Disconnect failed (Result:{0})", args.Result));
					}

					ServiceDiscovery discoveryTask = args.Task as ServiceDiscovery;
					// Services are replaced only on success, so a failed discovery keeps the
					// earlier list.
					if (discoveryTask != null && args.Result == BleResult.Success)
					{
						ClearServices();
						AddServices(discoveryTask.Services);
					}

					AuthenticateOperation authenticateTask = args.Task as AuthenticateOperation;
					if (authenticateTask != null)
					{
						if (args.Result == BleResult.Success)
						{
							// Bond is looked up again after UpdateBond. If the bond manager has no
							// entry for the new handle, the task's own Mitm flag decides the
							// security value.
							BondHandle = authenticateTask.BondHandle;
                            UpdateBond();

                            if (Bond != null) { SetSecuritySet(new Talralor.BleLibrary.Remote.SecuritySet(1, Bond.Mitm ? 3 : 2)); }
                            else { SetSecuritySet(new Talralor.BleLibrary.Remote.SecuritySet(1, authenticateTask.Mitm ? 3 : 2)); }

						}

						// Encrypted is raised for every result, carrying that result.
						OnEncrypted(this, new EncryptedEventArgs(args.Result));
					}

					EncryptOperation encryptTask = args.Task as EncryptOperation;
					if (encryptTask != null)
					{
						if (args.Result == BleResult.Success)
						{
							BondHandle = encryptTask.BondHandle;
                            UpdateBond();

                            // Unlike authentication, the MITM level comes from the bond that was
                            // passed to BondCore.
                            SetSecuritySet(new Talralor.BleLibrary.Remote.SecuritySet(1, encryptTask.Bond.Mitm ? 3 : 2));
						}

						OnEncrypted(this, new EncryptedEventArgs(args.Result));
					}
				}


				/// <summary>
				/// The event fires only when the looked-up bond differs by reference. For example,
				/// if handle 3 resolves to bond B twice, the second call raises nothing; switching
				/// to InvalidBondHandle gives null and raises BondChanged with null.
				/// </summary>
				private void UpdateBond()
				{
					IBond bond = BondHandle != InvalidBondHandle ? ((Talralor.BleLibrary.BlueGiga.Local.BondManager)Adapter.BondManager).FindBond(BondHandle) : null;

					if (currentBond == bond) { return; }

					currentBond = bond;

					OnBondChanged(this, new Talralor.BleLibrary.Remote.BondChangedEventArgs(bond));
				}

			#endregion

			#region Bond

				protected override void SubscribeBondEvents()
				{
					Adapter.BondManager.BondAdded += OnBondAdded;
					Adapter.BondManager.BondRemoved += OnBondRemoved;
					Adapter.BondManager.BondUpdated += OnBondUpdated;
				}

				protected override void UnsubscribeBondEvents()
				{
					Adapter.BondManager.BondAdded -= OnBondAdded;
					Adapter.BondManager.BondRemoved -= OnBondRemoved;
					Adapter.BondManager.BondUpdated -= OnBondUpdated;
				}

				/// <summary>
				/// A bond that is not the BlueGiga type yields a null Index, which never equals
				/// BondHandle, so it is ignored.
				/// </summary>
				private void OnBondAdded(object sender, BondAddedEventArgs args)
				{
					// We must update the bond if it belongs to us
					if ((args.Bond as Talralor.BleLibrary.BlueGiga.Local.Bond)?.Index == BondHandle) { UpdateBond(); }
				}

				/// <summary>
				/// The removed bond is compared by reference with the bond currently found for
				/// BondHandle.
				/// </summary>
				private void OnBondRemoved(object sender, BondRemovedEventArgs args)
				{
					// We must update the bond if it belongs to us
					if ((object)(args.Bond as Talralor.BleLibrary.BlueGiga.Local.Bond) == (object)this.Bond) { UpdateBond(); }
				}

				/// <summary>
				/// Updates to an existing bond leave currentBond and the security set unchanged.
				/// </summary>
				private void OnBondUpdated(object sender, BondUpdatedEventArgs args)
				{
				}

			#endregion

			#region Adapter

				/// <summary>
				/// The handle check runs inside the queued work, so it compares against
				/// ConnectionHandle as it is when the work executes.
				/// </summary>
				private void HandleConnectionStatus(object sender, ConnectionEstablishedEvent args)
				{
					// Process the connection status in another thread
					Adapter.BGAPIDispatcher.QueueUserWorkItem((context) =>
                    {
						if (args.Handle != ConnectionHandle) { return; }

                        // Only the log converts units: interval × 1.25 ms and timeout × 10 ms, so
                        // interval 24 shows 30ms and timeout 400 shows 4000ms. ParameterSet keeps
                        // the raw values.
                        Log.Debug(string.Format("Connection Update (Connection:0x{0:X2} Flags:{1} Interval:{2}ms Latency:{3} Timeout:{4}ms Bond Handle:0x{5:X2})"
                            , args.Handle
                            , FormatFlags(args.Flags)
                            , 1.25f * args.Interval
                            , args.Latency
                            , 10 * args.Timeout
                            , args.Bonding));

						// Update the connection parameters
						SetParameterSet(new ParameterSet((int)args.Interval, (int)args.Latency, (int)args.Timeout));

						// Update the bond handle
						if (BondHandle != args.Bonding) { BondHandle = args.Bonding; UpdateBond(); }
					}, null);
				}

				private void HandleDisconnected(object sender, ConnectionUpdateEvent args)
				{
                    // The state is captured before ResetConnection sets Disconnected, so the
                    // default reason below can tell whether a local disconnect was in progress.
                    var state = State;

					if (args.Connection != ConnectionHandle) { return; }

					// Process the disconnection in another thread
					Adapter.BGAPIDispatcher.QueueUserWorkItem((context) =>
					{
						Log.Debug(string.Format("Peripheral disconnected (Connection:0x{0:X2} Reason:0x{1:X2})", args.Connection, args.Reason));

						// Remove service and characteristic handles for the connection
						ResetConnection();

						// Map the error code to a disconnect reason
						DisconnectReason reason;
						// Codes not listed fall back on the captured state: Disconnecting gives
						// ControlDisconnect, and any other state gives RemoteDeviceDisconnect.
						switch (args.Reason)
						{
							case 0x0208: reason = DisconnectReason.TimedOut; break;
							case 0x0216: reason = DisconnectReason.ControlDisconnect; break;
							case 0x0213: reason = DisconnectReason.RemoteDeviceDisconnect; break;
							case 0x0222: reason = DisconnectReason.ResponseTimeout; break;
							case 0x023b: reason = DisconnectReason.UnacceptableConnectionInterval; break;
							case 0x023d: reason = DisconnectReason.FailedToAuthenticate; break;
							case 0x023e: reason = DisconnectReason.FailedToEstablish; break;
							default: reason = state == State.Disconnecting ? DisconnectReason.ControlDisconnect : DisconnectReason.RemoteDeviceDisconnect; break;
						}

						// Inform subscribers that a disconnect has finished
						OnDisconnected(this, new DisconnectedEventArgs(reason));

						Adapter.ResumeScan();
					}, null);
				}

				/// <summary>
				/// For example, 3 gives "0x03 (Connected/Encrypted)" and 0 gives "0x00".
				/// </summary>
				internal static string FormatFlags(byte flag)
				{
					if (flag == 0) { return string.Format("0x{0:X2}", flag); }

					StringBuilder s = new StringBuilder();

					if ((flag & ConnectedFlag) != 0)
					{
						if (s.Length > 0) { s.Append("/"); }
						s.Append("Connected");
					}
					if ((flag & EncryptedFlag) != 0)
					{
						if (s.Length > 0) { s.Append("/"); }
						s.Append("Encrypted");
					}

					return string.Format("0x{0:X2} ({1})", flag, s);
				}

			#endregion

			#region Disposal

				protected override void Dispose(bool dispose)
				{
					if (dispose)
					{
						UnsubscribeConnectionEvents();

						if (taskController != null)
						{
							// The handlers are detached before disposal so the controller holds no
							// reference back to this peripheral.
							taskController.TaskStarted -= OnTaskStarted;
							taskController.TaskCompleted -= OnTaskCompleted;

							taskController.Dispose();
							taskController = null;
						}

						// This repeats UnsubscribeBondEvents directly rather than calling the
						// override.
						Adapter.BondManager.BondAdded -= OnBondAdded;
						Adapter.BondManager.BondRemoved -= OnBondRemoved;
						Adapter.BondManager.BondUpdated -= OnBondUpdated;
					}

					base.Dispose(dispose);
				}

			#endregion

		#endregion
	}
}
