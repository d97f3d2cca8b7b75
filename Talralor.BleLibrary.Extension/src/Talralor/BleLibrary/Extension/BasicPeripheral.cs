using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Talralor.BleLibrary.Adapter;
using ITimer = Talralor.BleLibrary.Adapter.ITimer;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Extension
{
	/// <summary>
	/// Defines the <see cref="BasicPeripheral" />
	/// </summary>
	public class BasicPeripheral : ManagedPeripheral, IBasicPeripheral
	{
		/// <summary>
		/// Defines the State
		/// </summary>
		private PeripheralState state;

		/// <summary>
		/// Defines the connectionRssi
		/// </summary>
		private int connectionRssi;

		/// <summary>
		/// Defines the routineConnectionRssiInterval
		/// </summary>
		private int routineConnectionRssiInterval;

		/// <summary>
		/// Defines the isDisposed
		/// </summary>
		private bool isDisposed;

		/// <summary>
		/// Defines the connectTimeout
		/// </summary>
		private int connectTimeout;

		/// <summary>
		/// Defines the establishOrder
		/// </summary>
		private List<EstablishSteps> establishOrder;

		/// <summary>
		/// Defines the discoverServicesTimeout
		/// </summary>
		private int discoverServicesTimeout;

		/// <summary>
		/// Defines the disconnectTimeout
		/// </summary>
		private int disconnectTimeout;

		/// <summary>
		/// Defines the establishServiceDiscovery
		/// </summary>
		private bool establishServiceDiscovery;

		/// <summary>
		/// Defines the establishParameter
		/// </summary>
		private ParameterSet establishParameter;

		/// <summary>
		/// Defines the establishDataLength
		/// </summary>
		private DataLengthSet establishDataLength;

		/// <summary>
		/// Defines the establishPhy
		/// </summary>
		private PhySet establishPhy;

		/// <summary>
		/// Defines the establishAttMtu
		/// </summary>
		private int establishAttMtu;

		/// <summary>
		/// Defines the taskController
		/// </summary>
		private TaskControllerSequential taskController;

		/// <summary>
		/// Non-null only while the peripheral is Ready and RSSI polling is enabled;
		/// StopPeripheralTask clears it together with taskTokenSource.
		/// </summary>
		private Task task;
		private CancellationTokenSource taskTokenSource;
		/// <summary>
		/// Set by the routine timer to wake the polling task for one RSSI read; signals that arrive
		/// while a read runs collapse into a single pending wake-up.
		/// </summary>
		private AutoResetEvent taskTrigger;
		private ITimer routineTimer;

		/// <summary>
		/// Gets the ConnectionRssiIntervalDefault
		/// </summary>
		public int ConnectionRssiIntervalDefault => 0;

		/// <summary>
		/// Gets or sets the RSSI Interval in milliseconds
		/// </summary>
		public int ConnectionRssiInterval
		{
			get => this.routineConnectionRssiInterval;
			set
			{
				// The interval and the timer built from it change together under the same lock
				// used by Dispose and the callbacks, so a timer is never left running on a stale
				// interval.
				lock (this)
				{
					this.routineConnectionRssiInterval = value;
					// Zero or a negative value only disposes the timer, which is how Dispose stops
					// polling.
					this.RestartPeripheralRoutine();
				}
			}
		}

		/* State */

		/// <summary>
		/// The Event triggered when State changed
		/// </summary>
		public event EventHandler<PeripheralStateChangedEventArgs> StateChanged = (s, a) => { };

		/// <summary>
		/// Gets the State of the Peripheral
		/// </summary>
		public PeripheralState State
		{
			get => this.state;
			internal set
			{
				this.CheckPeripheralDisposedError();
				// Setting the same state again is a no-op: no log, no event and no task restart.
				if (this.state == value)
				{
					return;
				}

				var previousState = this.state;
				this.state = value;
				this.Log.DebugFormat($"{this.ToString()} - State: {previousState}->{this.state}");
				this.OnPeripheralStateChanged(previousState, this.state);

				// Any state other than Ready ends polling and resets the RSSI so subscribers never
				// keep a value from a link that is gone.
				if (this.state != PeripheralState.Ready)
				{
					this.StopPeripheralTask();
					this.ConnectionRssi = RssiNotAvailable;
				}
				else
				{
					// The polling task starts only once per Ready period and only when an interval
					// is set; with the default of 0 no thread is created.
					if (this.task == null && this.ConnectionRssiInterval != 0)
					{
						this.taskTokenSource = new CancellationTokenSource();
						// LongRunning gives the loop its own thread, since it blocks in WaitAny
						// for the whole Ready period.
						this.task = Task.Factory.StartNew(() => this.StartPeripheralTask(this.taskTokenSource.Token), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
					}
				}
			}
		}

		/* Rssi */

		/// <summary>
		/// The Event triggered when Rssi updated
		/// </summary>
		public event EventHandler<RssiUpdatedEventArgs> ConnectionRssiUpdated = (s, a) => { };

		/// <summary>
		/// Gets the Rssi of the connection
		/// </summary>
		public int ConnectionRssi
		{
			get => this.connectionRssi;
			set
			{
				this.CheckPeripheralDisposedError();
				// Unchanged readings raise no ConnectionRssiUpdated event.
				if (this.connectionRssi == value)
				{
					return;
				}

				this.connectionRssi = value;
				this.OnRssiUpdated(this.connectionRssi);
			}
		}

		/// <summary>
		/// Gets or sets the ConnectTimeout
		/// </summary>
		public int ConnectTimeout
		{
			get => this.connectTimeout;
			set => this.connectTimeout = value;
		}

		/// <summary>
		/// Gets or sets the EstablishOrder of the connection setup steps
		/// including Synchronize, DataLength and ConnectionParameter.
		/// </summary>
		public List<EstablishSteps> EstablishOrder
		{
			get => this.establishOrder;
			private set => this.establishOrder = value;
		}

		/// <summary>
		/// Gets or sets the DiscoverServicesTimeout
		/// </summary>
		public int DiscoverServicesTimeout
		{
			get => this.discoverServicesTimeout;
			set => this.discoverServicesTimeout = value;
		}

		/// <summary>
		/// Gets or sets the DisconnectTimeout
		/// </summary>
		public int DisconnectTimeout
		{
			get => this.disconnectTimeout;
			set => this.disconnectTimeout = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether service discovery should be automatically included when connection is established.
		/// </summary>
		public bool EstablishServiceDiscovery
		{
			get => this.establishServiceDiscovery;
			set => this.establishServiceDiscovery = value;
		}

		/// <summary>
		/// Gets or sets the established parameter set to use during Establish(). Set to null to use implementation defaults.
		/// </summary>
		public ParameterSet EstablishParameter
		{
			get => this.establishParameter;
			set => this.establishParameter = value;
		}

		/// <summary>
		/// Gets or sets the data length parameters to use during Establish(). Set to null to use implementation defaults.
		/// </summary>
		public DataLengthSet EstablishDataLength
		{
			get => this.establishDataLength;
			set => this.establishDataLength = value;
		}

		/// <summary>
		/// Gets or sets the PHY parameters to use during Establish(). Set to null to use implementation defaults.
		/// </summary>
		public PhySet EstablishPhy
		{
			get => this.establishPhy;
			set => this.establishPhy = value;
		}

		/// <summary>
		/// Gets or sets the ATT Maximum Transmission Unit to negotiate during Establish(). Updated to value negotiated by remote central.
		/// </summary>
		public int EstablishAttMtu
		{
			get => this.establishAttMtu;
			set => this.establishAttMtu = value;
		}

		/// <summary>
		/// Gets the  IsDisposed
		/// </summary>
		public bool IsDisposed => this.isDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="BasicPeripheral"/> class.
		/// </summary>
		/// <param name="central">The central<see cref="ICentral"/></param>
		/// <param name="uuid">The uuid<see cref="Uuid"/></param>
		public BasicPeripheral(ICentral central, Uuid uuid) : base(central, uuid)
		{
			this.BasicPeripheralInit();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasicPeripheral"/> class.
		/// </summary>
		/// <param name="peripheral">The peripheral<see cref="IPeripheral"/></param>
		/// <param name="advertiseInfoList">The AdvertiseInfoList<see cref="AdvertiseInfoList"/></param>
		/// <param name="rssi">The rssi<see cref="int"/></param>
		/// <param name="isConnectable">The isConnectable<see cref="bool"/></param>
		public BasicPeripheral(IPeripheral peripheral, AdvertiseInfoList advertiseInfoList = null, int rssi = int.MinValue, bool isConnectable = true)
			: base(peripheral, advertiseInfoList, rssi, isConnectable)
		{
			// Handlers are reset to empty delegates so raising the events never needs a null
			// check.
			this.StateChanged = (s, a) => { };
			this.ConnectionRssiUpdated = (s, a) => { };
			this.BasicPeripheralInit();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasicPeripheral"/> class.
		/// </summary>
		private void BasicPeripheralInit()
		{
			// Created before ConnectionRssiInterval is assigned below, because that setter can
			// start the timer whose callback sets this event.
			this.taskTrigger = new AutoResetEvent(false);

			this.state = PeripheralState.Idle;
			this.connectionRssi = RssiNotAvailable;
			this.ConnectTimeout = Constants.ConnectTimeout;
			this.DiscoverServicesTimeout = Constants.DiscoverServicesTimeout;
			this.DisconnectTimeout = Constants.DisconnectTimeout;
			this.ConnectionRssiInterval = this.ConnectionRssiIntervalDefault;

			this.EstablishServiceDiscovery = true;
			this.EstablishParameter = null;
			this.EstablishDataLength = null;
			this.EstablishPhy = null;
			this.EstablishAttMtu = 0;
			this.EstablishOrder = new List<EstablishSteps>
			{
				EstablishSteps.ServiceDiscovery,
				EstablishSteps.DataLength,
				EstablishSteps.Phy,
				EstablishSteps.AttMtu,
				EstablishSteps.ConnectionParameter,
			};

			// Requires the wrapped peripheral to already have a Central with an Adapter; a missing
			// one fails construction here.
			this.taskController = new TaskControllerSequential(this.Peripheral.Central.Adapter, this.Log);
			this.Peripheral.Disconnected += this.OnPeripheralDisconnected;
			this.RestartPeripheralRoutine();

			// Called last so overrides see a fully initialized instance with defaults and
			// subscriptions in place.
			this.Activate();
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="BasicPeripheral"/> class.
		/// </summary>
		~BasicPeripheral()
		{
			// Runs on the finalizer thread; Dispose detaches the event handler and stops the timer
			// and task that would otherwise outlive the object.
			if (!this.isDisposed)
			{
				this.Log.Warn($"Dispose of {this.GetType().FullName} was not called.");
				this.Dispose();
			}
		}

		/// <summary>
		/// Connect to peripheral
		/// </summary>
		public void Establish(CancellationToken token = default)
		{
			this.CheckPeripheralDisposedError();

			try
			{
				this.taskController.Run(new EstablishTask(this), -1, token);
			}
			catch (Exception)
			{
				try
				{
					// A failed establish is torn down so no half-open link remains; the original
					// exception is rethrown afterwards.
					this.Teardown(CancellationToken.None);
				}
				catch (BleException ex)
				{
					// A plain Failure result from teardown is expected after a failed establish
					// and is not logged.
					if (ex.Result != BleResult.Failure)
					{
						this.Log.Info($"Failed to teardown connection after failed establish ({ex.Result})");
					}
				}
				catch (Exception ex)
				{
					this.Log.Info($"Failed to teardown connection after failed establish ({ex.Message})", ex);
				}

				throw;
			}
		}

		/// <summary>
		/// Connects to peripheral Asynchonous
		/// </summary>
		/// <param name="token">The token<see cref="CancellationToken"/></param>
		/// <returns>The <see cref="Task"/></returns>
		public Task EstablishAsync(CancellationToken token = default)
		{
			return Task.Run(() => this.Establish(token), token);
		}

		/// <summary>
		/// Disconnect peripheral
		/// </summary>
		public void Teardown(CancellationToken token = default)
		{
			this.CheckPeripheralDisposedError();

			// An Idle peripheral stays Idle, but teardown still runs so leftover link state is
			// cleared.
			if (this.State != PeripheralState.Idle)
			{
				this.State = PeripheralState.TearDownLink;
			}

			try
			{
				this.taskController.Run(new TeardownTask(this), -1, token);
			}
			catch (BleException ex)
			{
				// A generic Failure during teardown is swallowed; any other result propagates to
				// the caller.
				if (ex.Result != BleResult.Failure)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Disconnect peripheral Asynchronous
		/// </summary>
		/// <param name="token">The token<see cref="CancellationToken"/></param>
		/// <returns>The <see cref="Task"/></returns>
		public Task TeardownAsync(CancellationToken token = default)
		{
			return Task.Run(() => this.Teardown(token), token);
		}

		/// <summary>
		/// Initiate update
		/// e.g.
		/// - Data Length, Phy and/or ATT MTU and Connection
		/// - Connection Upgrade to example Secure Link
		/// </summary>
		/// <param name="updateSetup">The updateSetup<see cref="UpdateSetup"/></param>
		public void Update(UpdateSetup updateSetup, CancellationToken token = default)
		{
			this.CheckPeripheralDisposedError();
			this.UpdatePeripheral(updateSetup, token);
		}

		/// <summary>
		/// Initiate update Asynchronous
		/// e.g.
		/// - Data Length, Phy and/or ATT MTU and Connection
		/// - Connection Upgrade to example Secure Link
		/// </summary>
		/// <param name="token">The token<see cref="CancellationToken"/></param>
		/// <returns>The <see cref="Task"/></returns>
		public Task UpdateAsync(UpdateSetup updateSetup, CancellationToken token = default)
		{
			return Task.Run(() => this.Update(updateSetup, token), token);
		}

		/// <summary>
		/// The Dispose
		/// </summary>
		public override void Dispose()
		{
			lock (this)
			{
				// The flag is tested and set under the lock so concurrent or finalizer calls
				// dispose only once.
				if (this.isDisposed)
				{
					return;
				}

				this.isDisposed = true;
			}

			this.Log.DebugFormat(this.ToString() + " - Dispose started");
			// Goes through the setter so the routine timer is disposed under the lock.
			this.ConnectionRssiInterval = 0;
			this.Peripheral.Disconnected -= this.OnPeripheralDisconnected;
			this.routineTimer?.Dispose();
			this.routineTimer = null;

			this.StopPeripheralTask();

			this.taskController?.Dispose();
			this.taskController = null;

			this.Log.DebugFormat(this.ToString() + " - Dispose done");
			base.Dispose();
		}

		/// <summary>
		/// Throws if the peripheral has been disposed
		/// </summary>
		private void CheckPeripheralDisposedError()
		{
			if (this.isDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName, PeripheralDisposedExceptionText);
			}
		}

		/// <summary>
		/// Occurs when peripheral disconnects
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="args">The args<see cref="DisconnectedEventArgs"/></param>
		private void OnPeripheralDisconnected(object sender, DisconnectedEventArgs args)
		{
			lock (this)
			{
				if (this.isDisposed)
				{
					return;
				}

				if (this.State == PeripheralState.Ready)
				{
					this.State = PeripheralState.Idle;
					this.Log.InfoFormat("{0} - Disconnected event", this.ToString());
				}
			}
		}

		/// <summary>
		/// Called when routine timer triggers
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		private void ConnectionRoutineCallback(object sender)
		{
			lock (this)
			{
				if (this.isDisposed)
				{
					return;
				}

				this.taskTrigger.Set();
			}
		}

		/// <summary>
		/// Starts peripheral task
		/// </summary>
		/// <param name="cancelToken">The cancelToken<see cref="CancellationToken"/></param>
		private void StartPeripheralTask(CancellationToken cancelToken)
		{
			try
			{
				// The cancel handle comes first so WaitAny reports cancellation ahead of a pending
				// trigger when both are signalled.
				var waitHandles = new WaitHandle[] { cancelToken.WaitHandle, this.taskTrigger };

				while (true)
				{
					var index = WaitHandle.WaitAny(waitHandles);
					// Turns a cancellation wake-up into OperationCanceledException, the normal
					// exit path of the loop.
					cancelToken.ThrowIfCancellationRequested();
					if (index >= 0 && index < waitHandles.Length)
					{
						if (waitHandles[index] == this.taskTrigger)
						{
							// Resets the trigger before reading so a signal during a slow read
							// still causes another read.
							this.taskTrigger.Reset();
							this.ReadPeripheralRssi(cancelToken);
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (AggregateException)
			{
			}
			catch (Exception ex)
			{
				this.Log.Fatal(this.ToString() + " - Basic Peripheral Task failed", ex);
			}
		}

		/// <summary>
		/// Stops peripheral task
		/// </summary>
		private void StopPeripheralTask()
		{
			// The fields are copied and cleared at once, so a new task can start on the next Ready
			// while the old one is still stopping in the background.
			if (this.task != null)
			{
				var cancel = this.taskTokenSource;
				var task = this.task;

				Task.Run(() =>
				{
					try
					{
						var waitTimeMs = 5000;
						this.Log.Debug(this.ToString() + " - Termination of peripheral task initiated");
						cancel.Cancel();
						// Waits up to 5000 ms on a pool thread so callers, including state changes
						// made under the lock, are never blocked.
						if (!task.Wait(waitTimeMs))
						{
							this.Log.Warn($"{this.ToString()} - Termination of peripheral task not completed within {waitTimeMs}ms");
						}
						else
						{
							this.Log.Debug(this.ToString() + " - Termination of peripheral task complete");
						}

						cancel.Dispose();
					}
					catch (Exception ex)
					{
						this.Log.Warn(this.ToString() + " - Termination of peripheral task failed with exception", ex);
					}
				});

				this.taskTokenSource = null;
				this.task = null;
			}
		}

		/// <summary>
		/// Reads Peripheral RSSI
		/// </summary>
		/// <param name="cancelToken">The cancelToken<see cref="CancellationToken"/></param>
		private void ReadPeripheralRssi(CancellationToken cancelToken)
		{
			// Polling can wake just after the state leaves Ready; no read is done then.
			if (this.State == PeripheralState.Ready)
			{
				if (this.Log.Level >= LogLevel.Debug)
				{
					this.Log.DebugFormat("{0} - Read RSSI started", this.ToString());
				}

				try
				{
					// Each read is limited to 2000 ms and stops on cancellation, so a hung read
					// cannot hold the loop past shutdown for long.
					var rssi = this.Peripheral.ReadRssi(Constants.ReadRssiTimeout, cancelToken);
					if (this.Log.Level >= LogLevel.Debug)
					{
						this.Log.Debug($"{this.ToString()} - Read RSSI done (RSSI:{rssi})");
					}

					this.ConnectionRssi = rssi;
				}
				catch (BleException ex)
				{
					this.Log.Info(this.ToString() + " - Read RSSI failed", ex);
				}
				catch (Exception ex)
				{
					this.Log.Error(this.ToString() + " - Read RSSI failed", ex);
				}
			}
		}

		/// <summary>
		/// Update peripheral
		/// </summary>
		/// <param name="updateSetup">The updateSetup<see cref="UpdateSetup"/></param>
		/// <param name="token">The token<see cref="CancellationToken"/></param>
		private void UpdatePeripheral(UpdateSetup updateSetup, CancellationToken token = default)
		{
			// Update state stops RSSI polling for the length of the update.
			this.State = PeripheralState.Update;
			var updated = false;
			try
			{
				this.taskController.Run(new UpdateTask(this, updateSetup), -1, token);
				updated = true;
			}
			catch (Exception)
			{
				// Teardown if update not successful, because the reason
				// for failing the update may be has been due to a disconnect,
				// and this ensures there is no connection left
				try
				{
					// Uses CancellationToken.None so the cleanup still runs when the caller's
					// token was what cancelled the update.
					this.taskController.Run(new TeardownTask(this), -1, CancellationToken.None);
				}
				catch (Exception ex)
				{
					this.Log.Warn("Failed to teardown connection after update", ex);
				}

				throw;
			}
			finally
			{
				// The state ends as Ready after a successful update that leaves the link up, and as
				// Idle otherwise.
				this.State = updated && this.Peripheral.IsConnected ? PeripheralState.Ready : PeripheralState.Idle;
			}
		}

		/// <summary>
		/// Restart peripheral routine timer
		/// </summary>
		private void RestartPeripheralRoutine()
		{
			if (this.isDisposed)
			{
				return;
			}

			// The old timer is always disposed first so only one timer drives the trigger.
			this.routineTimer?.Dispose();
			this.routineTimer = null;
			if (this.ConnectionRssiInterval > 0)
			{
				// Due time and period are both the interval: with 1000, the first tick comes after
				// 1000 ms, then every 1000 ms.
				this.routineTimer = this.Peripheral?.Central.Adapter.CreateTimer(this.ConnectionRoutineCallback, null, this.ConnectionRssiInterval, this.ConnectionRssiInterval);
			}
		}

		/// <summary>
		/// The OnPeripheralStateChanged
		/// </summary>
		/// <param name="previousState">The previousState<see cref="PeripheralState"/></param>
		/// <param name="currentState">The currentState<see cref="PeripheralState"/></param>
		private void OnPeripheralStateChanged(PeripheralState previousState, PeripheralState currentState)
		{
			this.Peripheral?.Central.Adapter.TriggerEvent(this.StateChanged, this, new PeripheralStateChangedEventArgs(previousState, currentState));
		}

		/// <summary>
		/// The OnRssiUpdated
		/// </summary>
		/// <param name="rssi">The rssi<see cref="int"/></param>
		private void OnRssiUpdated(int rssi)
		{
			this.Peripheral?.Central.Adapter.TriggerEvent(this.ConnectionRssiUpdated, this, new RssiUpdatedEventArgs(rssi));
		}

		/// <summary>
		/// Checks peripheral is ready
		/// </summary>
		protected void CheckReady()
		{
			if (this.State != PeripheralState.Ready)
			{
				throw new PeripheralNotReadyException();
			}
		}

		/// <summary>
		/// Initialize peripheral (Task based)
		/// </summary>
		/// <returns></returns>
		/// <exception cref="AggregateException">If operation fails.</exception>
		internal UpdateSetup InitializeBlocking(CancellationToken cancellationToken)
		{
			// A non-null synchronous result takes priority; the async path runs only when
			// Initialize returns null.
			var initSetup = this.Initialize(cancellationToken);
			if (initSetup != null)
			{
				return initSetup;
			}

			var task = this.InitializeAsync(cancellationToken);

			try
			{
				task.Wait(cancellationToken);
				initSetup = task.Result;
			}
			catch (AggregateException ex)
			{
				var innerException = ex.InnerExceptions.FirstOrDefault();
				if (innerException != null)
				{
					// Rethrows the first inner exception so callers see the real failure instead
					// of an AggregateException wrapper.
					throw innerException;
				}

				throw;
			}

			return initSetup;
		}

		/// <summary>
		/// Initialize peripheral (Task based)
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		protected virtual Task<UpdateSetup> InitializeAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult<UpdateSetup>(null);
		}

		/// <summary>
		/// Initialize peripheral
		/// </summary>
		/// <returns></returns>
		protected virtual UpdateSetup Initialize(CancellationToken cancellationToken = default)
		{
			return null;
		}

		/// <summary>
		/// Setup peripheral (Synchronous)
		/// </summary>
		protected virtual void Activate()
		{
		}

		/// <summary>
		/// The ToString
		/// </summary>
		/// <returns>The <see cref="string"/></returns>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.Name))
			{
				return $"BasicPeripheral (UUID={this.Uuid})";
			}
			else
			{
				return $"BasicPeripheral (UUID={this.Uuid} Name={this.Name})";
			}
		}
	}
}
