using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Adapter;
using ITimer = Talralor.BleLibrary.Adapter.ITimer;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extention
{
    /// <summary>
    /// Turns the Mode setting into a single background loop that owns connect, teardown, update and
    /// RSSI work, so those steps never overlap; public calls only raise events that the loop
    /// consumes.
    /// </summary>
    public class EnhancedPeripheral : ManagedPeripheral, IEnhancedPeripheral
    {
        private readonly static ILog Log = LogManager.GetLogger(typeof(EnhancedPeripheral));
        #region Private members
        /// <summary>
        /// Background task
        /// </summary>
        private Task backgroundTask;

        /// <summary>
        /// Manual reset event for connection
        /// </summary>
        private ManualResetEvent evConnectionActivate;

        /// <summary>
        /// Manual reset event for teardown
        /// </summary>
        private ManualResetEvent evTeardown;

        /// <summary>
        /// Manual reset event for updates
        /// </summary>
        private ManualResetEvent evUpdateActivate;

        /// <summary>
        /// Manual reset event for exit
        /// </summary>
        private ManualResetEvent evExit;

        /// <summary>
        /// Manual reset event for RSSI reading
        /// </summary>
        private ManualResetEvent evRssiReading;
        
        /// <summary>
        /// Cancellation source for a running connect; null otherwise
        /// </summary>
        private CancellationTokenSource cancellationSource;

        /// <summary>
        /// Requested peripheral mode
        /// </summary>
        private PeripheralMode mode;

        /// <summary>
        /// Actual peripheral mode
        /// </summary>
        private PeripheralMode modeActual;

        /// <summary>
        /// Current peripheral state
        /// </summary>
        private PeripheralState state;

        /// <summary>
        /// Interval for reading RSSI (ms); 0 turns reading off
        /// </summary>
        private int rssiInterval;

        /// <summary>
        /// Timer for RSSI reading; null when off
        /// </summary>
        private ITimer rssiReadingTimer;

        /// <summary>
        /// Timer for delayed re-connect; null when no timer has been started
        /// </summary>
        private ITimer reconnectTimer;

        /// <summary>
        /// Update setup for the pending update
        /// </summary>
        private UpdateSetup updateSetup;

        /// <summary>
        /// True when disposed
        /// </summary>
        private bool disposed;
        #endregion

        #region Defaults
        /// <summary>
        /// Define how long the peripheral will wait before reconnecting after a failed connect
        /// </summary>
        public int ReconnectAfterFailedConnectTimeoutDefault => 10000;

        /// <summary>
        /// Define how long before peripheral will start the connect phase after connection has been lost; 0 means immediately
        /// </summary>
        public int ReconnectAfterDisconnectTimeoutDefault => 0;

        /// <summary>
        /// Interval for reading Rssi
        /// </summary>
        public int RssiIntervalDefault => 5000;
        #endregion
        
        #region IManagedPeripheral implementation
        /// <summary>
        /// Peripheral state; Events will be triggered if available
        /// </summary>
        public PeripheralState State
        {
            // Always use the property to change state, so StateChanged fires exactly once per real
            // change.
            get => state;
            private set
            {
                CheckDisposed();
                // Setting the same value again is ignored, so no StateChanged event is raised for
                // it.
                if (state == value)
                {
                    return;
                }

                PeripheralState oldState = state;
                state = value;
                Log.DebugFormat("{0}: PeripheralState: {1} --> {2}", ToString(), oldState, state);
                OnStateChanged(oldState, state);
            }
        }
        #endregion

        #region IEnhancedPeripheral implementation
        /// <summary>
        /// Peripheral mode; Can be changed
        /// </summary>
        public PeripheralMode Mode
        {
            get => mode;
            set
            {
                CheckDisposed();
                SetMode(value);
            }
        }

        /// <summary>
        /// The amount of time in ms the connect procedure will wait until it considered the step as failed
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// The amount of time in ms the discover procedure will wait until it considered the step as failed
        /// </summary>
        public int DiscoverServicesTimeout { get; set; }

        /// <summary>
        /// The amount of time in ms the disconnect procedure will wait until it considered the step as failed
        /// </summary>
        public int DisconnectTimeout { get; set; }

        /// <summary>
        /// Define how long the peripheral will wait after a disconnect ; 0: immediately
        /// </summary>
        public int ReconnectAfterDisconnectTimeout { get; set; }

        /// <summary>
        /// Define how long the peripheral will wait before reconnecting after a failed connect; 0: immediately
        /// </summary>
        public int ReconnectAfterFailedConnectTimeout { get; set; }

        /// <summary>
        /// Interval for reading Rssi
        /// </summary>
        public int RssiInterval
        {
            get => rssiInterval;
            set
            {
                // The lock keeps the timer swap consistent with the timer callbacks, which lock on
                // the same instance.
                lock (this)
                {
                    rssiInterval = value;
                    InitRssiReadingTimer();
                }
            }
        }

        /// <summary>
        /// Peripheral disposed?
        /// </summary>
        public bool IsDisposed => disposed;

        /// <summary>
        /// Triggered when peripheral state changes
        /// </summary>
        public event EventHandler<PeripheralStateChangedEventArgs> StateChanged = delegate { };

        /// <summary>
        /// Triggered when peripheral started to establish an connection
        /// </summary>
        public event EventHandler<EstablishStartedEventArgs> EstablishStarted = delegate { };

        /// <summary>
        /// Triggered when peripheral successfully established an connection
        /// </summary>
        public event EventHandler<EstablishSucceededEventArgs> EstablishSucceeded = delegate { };

        /// <summary>
        /// Triggered when peripheral failed to establish an connection
        /// </summary>
        public event EventHandler<EstablishFailedEventArgs> EstablishFailed = delegate { };

        /// <summary>
        /// Triggered when peripheral started to tear an connection down
        /// </summary>
        public event EventHandler<TeardownStartedEventArgs> TeardownStarted = delegate { };

        /// <summary>
        /// Triggered when peripheral successfully tore an connection down
        /// </summary>
        public event EventHandler<TeardownSucceededEventArgs> TeardownSucceeded = delegate { };

        /// <summary>
        /// Triggered when peripheral failed to tear an connection down
        /// </summary>
        public event EventHandler<TeardownFailedEventArgs> TeardownFailed = delegate { };

        /// <summary>
        /// Triggered when peripheral started an update
        /// </summary>
        public event EventHandler<UpdateStartedEventArgs> UpdateStarted = delegate { };

        /// <summary>
        /// Triggered when peripheral successfully updated
        /// </summary>
        public event EventHandler<UpdateSucceededEventArgs> UpdateSucceeded = delegate { };

        /// <summary>
        /// Triggered when peripheral failed to update
        /// </summary>
        public event EventHandler<UpdateFailedEventArgs> UpdateFailed = delegate { };

        /// <summary>
        /// Triggered when pending establish requests are canceled by a mode change
        /// </summary>
        private event EventHandler EstablishCanceled = delegate { };

        /// <summary>
        /// Triggered when pending teardown requests are canceled by a mode change
        /// </summary>
        private event EventHandler TeardownCanceled = delegate { };

        /// <summary>
        /// Triggered when pending update requests are canceled by a mode change
        /// </summary>
        private event EventHandler UpdateCanceled = delegate { };
        #endregion

        #region Constructors/destructor
        protected EnhancedPeripheral(Uuid uuid) : base(uuid)
        {
            Init();
        }
        protected EnhancedPeripheral(IPeripheral peripheral) : base(peripheral)
        {
            Init();
        }

        /// <summary>
        /// Init this instance
        /// </summary>
        private void Init()
        {
            // All events start reset, so nothing runs until a mode, a call or a timer sets one.
            evConnectionActivate = new ManualResetEvent(false);
            evRssiReading = new ManualResetEvent(false);
            evTeardown = new ManualResetEvent(false);
            evExit = new ManualResetEvent(false);
            evUpdateActivate = new ManualResetEvent(false);
                
            cancellationSource = null;
            mode = PeripheralMode.Inactive;
            modeActual = PeripheralMode.Inactive;
            state = PeripheralState.Idle;
            ConnectTimeout = 10000;
            DiscoverServicesTimeout = 15000;
            DisconnectTimeout = 2000;
            ReconnectAfterDisconnectTimeout = ReconnectAfterDisconnectTimeoutDefault;
            ReconnectAfterFailedConnectTimeout = ReconnectAfterFailedConnectTimeoutDefault;
            // Called before the peripheral exists, so InitRssiReadingTimer creates no timer yet;
            // InitPeripheral creates it later.
            RssiInterval = RssiIntervalDefault;
            // If the peripheral is not known yet, setup waits for the first PeripheralUpdated
            // event.
            IPeripheral peripheral = Peripheral;
            if (peripheral != null)
            {
                InitPeripheral();
            }
            else
            {
                // OnPeripheralUpdated removes itself, so this runs at most once.
                PeripheralUpdated += OnPeripheralUpdated;
            }
        }
        #endregion

        #region IEnhancedPeripheral implementation
        /// <summary>
        /// Activates connection (connection to peripheral gets established)
        /// </summary>
        public void Establish()
        {
            CheckDisposed();

            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            //Mode valid?
            if (Mode == PeripheralMode.Inactive)
            {
                throw new NotSupportedException(string.Format("Establish not allowed in {0}", Mode));
            }

            // Only raises the request; the background loop does the connect, and the result
            // arrives through the Establish events.
            evConnectionActivate.Set();
        }

        /// <summary>
        /// Activates connection (connection to peripheral gets established)         
        /// </summary>
        /// <param name="timeout">The time (in ms) after which the blocked method returns</param>
        /// <exception cref="BleException">Thrown when establish failed, timed out or was canceled</exception>
        public async Task EstablishAsync(int timeout = 25000)
        {
            // The handlers capture this variable; the last event before the wait ends decides the
            // outcome.
            Exception exception = null;

            //Async signal
            AutoResetEvent evSignal = new AutoResetEvent(false);

            //Monitor incoming events for async signalling
            EventHandler<EstablishSucceededEventArgs> eventHandlerEstablishSucceeded = (o, e) =>
            {
                exception = null;
                evSignal.Set();
            };
            EventHandler<EstablishFailedEventArgs> eventHandlerEstablishFailed = (o, e) =>
            {
                exception = e.Exception;
                evSignal.Set();
            };
            EventHandler eventHandlerCancellation = (o, e) =>
            {
                exception = new BleException(BleResult.OperationCanceled, "Operation canceled");
                evSignal.Set();
            };

            CheckDisposed();

            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            //Mode valid?
            if (Mode == PeripheralMode.Inactive)
            {
                throw new NotSupportedException($"Operation not allowed in {nameof(PeripheralMode)}.{Mode}");
            }

            try
            {
                EstablishSucceeded += eventHandlerEstablishSucceeded;
                EstablishFailed += eventHandlerEstablishFailed;
                // Handlers are attached before the request is raised, so a connect that finishes
                // quickly cannot fire its event before anyone is listening.
                EstablishCanceled += eventHandlerCancellation;

                //Launch connect task
                evConnectionActivate.Set();

                //Wait for signal
                int result = await Task.Factory.StartNew(() =>
                    {
                        //Await first event
                        return WaitHandle.WaitAny(new WaitHandle[]
                        {
                            //Async signal?
                            evSignal,

                            //Exit?
                            evExit
                        }, timeout);
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
                // A timeout does not stop the connect; it carries on in the background and may
                // still succeed later.
                if (result == WaitHandle.WaitTimeout)
                {
                    exception = new BleException(BleResult.Timeout, "Establish timed out");
                }
                else if (result == 1)
                {
                    exception = new BleException(BleResult.OperationCanceled, "Establish canceled");
                }
            }
            finally
            {
                //Remove monitors
                EstablishSucceeded -= eventHandlerEstablishSucceeded;
                EstablishFailed -= eventHandlerEstablishFailed;
                EstablishCanceled -= eventHandlerCancellation;
            }

            //Check result
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Closes the connection to the peripheral
        /// </summary>
        public void Teardown()
        {
            CheckDisposed();

            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            //Mode valid?
            if (Mode == PeripheralMode.Inactive)
            {
                throw new NotSupportedException($"Operation not allowed in {nameof(PeripheralMode)}.{Mode}");
            }

            //Request Teardown
            Log.Debug("TEARDOWN requested!");
            // Cancels a connect that is still running so the loop can get to the teardown; without
            // this the teardown waits up to the full connect and discovery timeouts.
            cancellationSource?.Cancel();     
            evTeardown.Set();
        }

        /// <summary>
        /// Closes the connection to the peripheral
        /// </summary>
        /// <param name="timeout">The time (in ms) after which the blocked method returns</param>
        /// <exception cref="BleException">Thrown when teardown failed, timed out or was canceled</exception>
        public async Task TeardownAsync(int timeout = 3000)
        {
            Exception exception = null;

            //Async signal
            AutoResetEvent evSignal = new AutoResetEvent(false);

            //Monitor incoming events for async signalling
            EventHandler<TeardownSucceededEventArgs> eventHandlerTeardownSucceeded = (o, e) =>
            {
                exception = null;
                evSignal.Set();
            };
            EventHandler<TeardownFailedEventArgs> eventHandlerTeardownFailed = (o, e) =>
            {
                exception = e.Exception;
                evSignal.Set();
            };
            EventHandler eventHandlerCancellation = (o, e) =>
            {
                exception = new BleException(BleResult.OperationCanceled, "Operation canceled");
                evSignal.Set();
            };

            CheckDisposed();

            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            //Mode valid?
            if (Mode == PeripheralMode.Inactive)
            {
                throw new NotSupportedException($"Operation not allowed in {nameof(PeripheralMode)}.{Mode}");
            }

            try
            {
                TeardownSucceeded += eventHandlerTeardownSucceeded;
                TeardownFailed += eventHandlerTeardownFailed;
                TeardownCanceled += eventHandlerCancellation;

                //Launch teardown task
                Log.Debug("TEARDOWN requested (async)!");
                // Same as in Teardown: an active connect is cancelled first so the teardown can
                // start.
                cancellationSource?.Cancel();
                evTeardown.Set();
                
                //Wait for signal
                int result = await Task.Factory.StartNew(() =>
                    {
                        //Await first event
                        return WaitHandle.WaitAny(new WaitHandle[]
                        {
                            //Async signal?
                            evSignal,

                            //Exit?
                            evExit
                        }, timeout);
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
                if (result == WaitHandle.WaitTimeout)
                {
                    exception = new BleException(BleResult.Timeout, "Teardown timed out");
                }
                else if (result == 1)
                {
                    exception = new BleException(BleResult.OperationCanceled, "Teardown canceled");
                }
            }
            finally
            {
                //Remove monitors
                TeardownSucceeded -= eventHandlerTeardownSucceeded;
                TeardownFailed -= eventHandlerTeardownFailed;
                TeardownCanceled -= eventHandlerCancellation;
            }

            //Check result
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Activates update (new peripheral data get written to the peripheral)
        /// </summary>
        /// <param name="updateSetup">Update setup</param>
        public void Update(UpdateSetup updateSetup)
        {
            CheckDisposed();
            
            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            //Update
            this.updateSetup = updateSetup;
            evUpdateActivate.Set();
        }
        
        /// <summary>
        /// Activates update (new peripheral data get written to the peripheral)
        /// </summary>
        /// <param name="updateSetup">Update setup</param>
        /// <param name="timeout">The amount of time in ms the procedure will wait until it considered the step as failed</param>
        /// <returns>Awaitable task</returns>
        /// <exception cref="BleException">Thrown when update failed, timed out or was canceled</exception>
        public async Task UpdateAsync(UpdateSetup updateSetup, int timeout = 60000)
        {
            Exception exception = null;

            //Async signal
            AutoResetEvent evSignal = new AutoResetEvent(false);

            //Monitor incoming events for async signalling
            EventHandler<UpdateSucceededEventArgs> eventHandlerUpdateSucceeded = (o, e) =>
            {
                exception = null;
                evSignal.Set();
            };
            EventHandler<UpdateFailedEventArgs> eventHandlerUpdateFailed = (o, e) =>
            {
                exception = e.Exception;
                evSignal.Set();
            };
            EventHandler eventHandlerCancellation = (o, e) =>
            {
                exception = new BleException(BleResult.OperationCanceled, "Operation canceled");
                evSignal.Set();
            };

            CheckDisposed();

            //Get peripheral
            if (Peripheral == null)
            {
                throw new Exception($"{nameof(Peripheral)} must be valid");
            }

            try
            {
                UpdateSucceeded += eventHandlerUpdateSucceeded;
                UpdateFailed += eventHandlerUpdateFailed;
                UpdateCanceled += eventHandlerCancellation;

                //Launch update task
                this.updateSetup = updateSetup;
                evUpdateActivate.Set();
                
                //Wait for signal
                int result = await Task.Factory.StartNew(() =>
                    {
                        //Await first event
                        return WaitHandle.WaitAny(new WaitHandle[]
                        {
                            //Async signal?
                            evSignal,

                            //Exit?
                            evExit
                        }, timeout);
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
                if (result == WaitHandle.WaitTimeout)
                {
                    exception = new BleException(BleResult.Timeout, "Update timed out");
                }
                else if (result == 1)
                {
                    exception = new BleException(BleResult.OperationCanceled, "Update canceled");
                }
            }
            finally
            {
                //Remove monitors
                UpdateSucceeded -= eventHandlerUpdateSucceeded;
                UpdateFailed -= eventHandlerUpdateFailed;
                UpdateCanceled -= eventHandlerCancellation;
            }

            //Check result
            if (exception != null)
            {
                throw exception;
            }
        }
        #endregion

        #region IPeripheral implementation
        /// <summary>
        /// Disposes this instance 
        /// </summary>
        public override void Dispose()
        {
            // Set first so timer and Bluetooth callbacks that arrive during disposal return early.
            disposed = true;
            PeripheralUpdated -= OnPeripheralUpdated;
            if (Peripheral != null)
            {
                Log.DebugFormat("{0}: Disposing...", ToString());
                // Goes through the setter so the RSSI timer is disposed; with an interval of 0 no
                // new timer is made.
                RssiInterval = 0; //Ensure timer is disposed
                Peripheral.Disconnected -= OnPeripheralDisconnected;
                Peripheral.Central.BluetoothStateChanged -= OnBluetoothStateChanged;
                cancellationSource?.Cancel();
                // Ends the background loop and releases every Async caller still waiting, which
                // then gets OperationCanceled.
                evExit.Set();
                backgroundTask = null;
                Log.DebugFormat("{0} disposed", ToString());
            }
            base.Dispose();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Check whether the instance is disposed
        /// </summary>
        ~EnhancedPeripheral()
        {
            // Only runs if Dispose was never called; it uses the same path as Dispose.
            if (!disposed)
            {
                Log.Warn(string.Format("Destructor called and {0} is not Disposed! Forcing Dispose...", GetType().FullName));
                Dispose();
            }
        }

        /// <summary>
        /// Text representation of the peripheral
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return string.Format("[{0}]", Uuid);
            }
            return string.Format("[{0}] {1}", Uuid, Name);
        }
        #endregion
        
        #region Private methods
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "Instance is already disposed");
            }
        }
        
        /// <summary>
        /// Called when the peripheral is updated
        /// </summary>
        private void OnPeripheralUpdated(object sender, EventArgs e)
        {
            PeripheralUpdated -= OnPeripheralUpdated;
            InitPeripheral();
        }

        /// <summary>
        /// Initializes the instance once the peripheral is available
        /// </summary>
        private void InitPeripheral()
        {
            // Order: event hooks, then the loop, then the RSSI timer, then the Activate hook, and
            // the mode is applied last, so that any connect it triggers already has a running
            // loop.
            Peripheral.Disconnected += OnPeripheralDisconnected;
            Peripheral.Central.BluetoothStateChanged += OnBluetoothStateChanged;
            // Drops any update raised before the peripheral existed.
            evUpdateActivate.Reset();
            // Keeps a single background loop even if this is called a second time.
            if (backgroundTask == null)
            {
                backgroundTask = Task.Factory.StartNew(OnBackgroundTask, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            InitRssiReadingTimer();
            Activate();
            UpdateBackgroundState();
        }

        /// <summary>
        /// Handles background actions for peripheral
        /// </summary>
        private void OnBackgroundTask()
        {
            // One long-running loop runs every BLE step in sequence; any exception other than the
            // caught kinds ends it for good, and after that requests are signalled but never
            // served.
            try
            {
                bool exit = false;

                //Prepare wait handles
                WaitHandle[] handles =
                {
                    evTeardown,
                    evExit,
                    evConnectionActivate,
                    evRssiReading,
                    evUpdateActivate
                };

                //Loop until exit
                do
                {
                    //Await handle
                    int index = WaitHandle.WaitAny(handles);
                    // WaitAny returns the index of the signalled handle, so the check keeps the
                    // handles[index] lookup in range.
                    if (index >= 0 && index < handles.Length)
                    {
                        //Exit
                        if (handles[index] == evExit)
                        {
                            exit = true;
                        }

                        //Activate
                        else if (handles[index] == evConnectionActivate)
                        {
                            // Manual reset events stay set until reset, so each branch resets its
                            // own event first; a request raised while the step runs sets it again
                            // and is served on the next pass.
                            evConnectionActivate.Reset();
                            ReconnectTimerStop();
                            // Teardown, Dispose and a switch to Inactive cancel this source to
                            // abort a connect that is still running; it is null again once the
                            // connect returns.
                            cancellationSource = new CancellationTokenSource();
                            // Blocks the loop until the connect has finished, so no other step
                            // starts in the middle of it.
                            Connect(cancellationSource.Token).Wait();
                            cancellationSource = null;
                        }

                        //Teardown
                        else if (handles[index] == evTeardown)
                        {
                            evTeardown.Reset();
                            ReconnectTimerStop();
                            // Uses a fresh token so the disconnect itself cannot be cancelled by
                            // the request that asked for it.
                            Teardown(new CancellationToken()).Wait();

                            //Re-establish in active mode
                            if (modeActual == PeripheralMode.Active)
                            {
                                if (ReconnectAfterDisconnectTimeout > 0)
                                {
                                    ReconnectTimerStart(ReconnectAfterDisconnectTimeout);
                                }
                                else
                                {
                                    evConnectionActivate.Set();
                                }
                            }
                        }

                        //RSSI reading
                        else if (handles[index] == evRssiReading)
                        {
                            evRssiReading.Reset();
                            ReadRssi().Wait();
                        }

                        //Update
                        else if (handles[index] == evUpdateActivate)
                        {
                            evUpdateActivate.Reset();
                            // Runs the setup stored by the last Update/UpdateAsync call; an
                            // earlier setup that has not yet run is replaced, not queued.
                            Update(updateSetup, new CancellationToken()).Wait();

                            //Re-establish in active mode
                            if (modeActual == PeripheralMode.Active)
                            {
                                ReconnectTimerStop();
                                evConnectionActivate.Set();
                            }
                        }
                    }
                } while (!exit);
                Log.Debug("OnBackgroundTask got an exit request");
            }
            catch (ObjectDisposedException)
            {
                //nop: Do default behavior and shut background task down
            }
            catch (AggregateException)
            {
                //nop: Do default behavior and shut background task down
            }
            catch (Exception exception)
            {
                Log.Fatal(string.Format("{0}: Internal error! Shutting down...", ToString()), exception);
            }
        }

        /// <summary>
        /// Read RSSI from peripheral
        /// </summary>
        private async Task ReadRssi()
        {
            //Connected?
            if (State != PeripheralState.Ready)
            {
                return;
            }

            Log.DebugFormat("{0}: Reading RSSI...", ToString());
            try
            {
                //Get new Rssi value
                int rssi = await Peripheral.ReadRssiAsync(1000, new CancellationToken());
                Log.Debug($"{this}: Rssi reading: {rssi}db");
                Rssi = rssi;
            }
            catch (BleException exception)
            {
                Log.Info($"{this}: Rssi reading failed", exception);
            }
            catch (Exception exception)
            {
                Log.Error($"{this}: Rssi reading failed", exception);
            }
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        private async Task Connect(CancellationToken cancellationToken)
        {
            Exception exception = null;
            Log.Debug($"{this}: Connecting...");
            // Events are raised through the adapter, not invoked directly.
            Peripheral?.Central.Adapter.TriggerEvent(EstablishStarted, this, new EstablishStartedEventArgs());
            try
            {
                UpdateSetup updateSetup = null;
                // Repeats the whole connect when InitializeAsync returns a setup, because Update
                // ends in Idle; the loop stops once it returns null. A subclass that always
                // returns a setup never reaches Ready.
                do
                {
                    //Connecting
                    State = PeripheralState.ConnectBusyConnecting;
                    await Peripheral.ConnectAsync(ConnectTimeout, cancellationToken);

                    //Waiting for service discovery
                    State = PeripheralState.ConnectBusyDiscoveringServices;
                    await Peripheral.DiscoverServicesAsync(DiscoverServicesTimeout, cancellationToken);

                    //Initializing
                    State = PeripheralState.ConnectBusyInitializing;
                    updateSetup = await InitializeAsync(cancellationToken);
                    if (updateSetup != null)
                    {
                        // Runs inline, not through the loop. An update failure only raises
                        // UpdateFailed and the connect carries on with the next round.
                        await Update(updateSetup, cancellationToken);
                    }
                } while (updateSetup != null);

                //Ready
                State = PeripheralState.Ready;
            }
            catch (BleException bleException)
            {
                exception = bleException;
                Log.Info($"{this}: Connect failed ({bleException.Result})");
            }
            catch (Exception otherException)
            {
                exception = otherException;
                Log.Error($"{this}: Connect failed ({nameof(Exception)})", otherException);
            }

            // The link is checked again because it may have dropped between Ready and here.
            if (State == PeripheralState.Ready && exception == null && Peripheral.IsConnected)
            {
                Peripheral?.Central.Adapter.TriggerEvent(EstablishSucceeded, this, new EstablishSucceededEventArgs());
            }
            else
            {
                // Disconnecting is only entered from a busy state; from Idle there is no change.
                if (State != PeripheralState.Idle)
                {
                    State = PeripheralState.Disconnecting;
                }
                try
                {
                    // A failed disconnect is only logged: the state becomes Idle and
                    // EstablishFailed fires anyway.
                    if (Peripheral.IsConnected)
                    {
                        // Uses the connect token, so a cancelled connect may cancel this
                        // disconnect too; the catch below absorbs that.
                        await Peripheral.DisconnectAsync(DisconnectTimeout, cancellationToken); 
                    }
                }
                catch (Exception disconnectException)
                {
                    Log.Debug($"{this}: Disconnect after failed connect failed", disconnectException);
                }
                State = PeripheralState.Idle;
                Peripheral?.Central.Adapter.TriggerEvent(EstablishFailed, this, new EstablishFailedEventArgs(exception));
                if (modeActual == PeripheralMode.Active)
                {
                    // A dropped link during connect uses the disconnect delay (0 by default, so it
                    // retries at once); any other failure uses the failed-connect delay, 10000 ms
                    // by default. With 0 it retries at once.
                    if (exception is BleException ble && ble.Result == BleResult.Disconnected)
                    {
                        //Connection lost while connecting
                        if (ReconnectAfterDisconnectTimeout > 0)
                        {
                            ReconnectTimerStart(ReconnectAfterDisconnectTimeout);
                        }
                        else
                        {
                            evConnectionActivate.Set();
                        }
                    }
                    else
                    {
                        //Failed during connecting
                        if (ReconnectAfterFailedConnectTimeout > 0)
                        {
                            ReconnectTimerStart(ReconnectAfterFailedConnectTimeout);
                        }
                        else
                        {
                            evConnectionActivate.Set();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Teardown
        /// </summary>
        private async Task Teardown(CancellationToken cancellationToken = new CancellationToken())
        {
            Exception exception = null;

            //Teardown started
            Log.DebugFormat("{0}: Teardown...", ToString());
            Peripheral?.Central.Adapter.TriggerEvent(TeardownStarted, this, new TeardownStartedEventArgs());
            if (State != PeripheralState.Idle)
            {
                State = PeripheralState.Disconnecting;
            }
            try
            {
                //Disconnect
                await Peripheral.DisconnectAsync(DisconnectTimeout, cancellationToken);
                // The log text names notifications, but this line only runs after the disconnect
                // has already finished.
                Log.DebugFormat("{0}: TEARDOWN: Stopping GATT notifications and indications...", ToString());
            }
            catch (BleException bleException)
            {
                exception = bleException;
                Log.Info($"{this}: Teardown failed ({bleException.Result})");
            }
            catch (Exception otherException)
            {
                exception = otherException;
                Log.Error($"{this}: Teardown failed ({nameof(Exception)})", otherException);
            }

            //Teardown done
            if (exception != null)
            {
                Peripheral?.Central.Adapter.TriggerEvent(TeardownFailed, this, new TeardownFailedEventArgs(exception));
            }
            else
            {
                Peripheral?.Central.Adapter.TriggerEvent(TeardownSucceeded, this, new TeardownSucceededEventArgs());
            }
            // Ends in Idle even when the disconnect failed.
            State = PeripheralState.Idle;
        }
        
        /// <summary>
        /// Update 
        /// </summary>
        /// <returns>Awaitable task</returns>
        private async Task Update(UpdateSetup updateSetup, CancellationToken cancellationToken = new CancellationToken())
        {
            Exception exception = null;
            Log.Debug($"{this}: Update...");
            Peripheral?.Central.Adapter.TriggerEvent(UpdateStarted, this, new UpdateStartedEventArgs());
            try
            {
                //Update peripheral
                PeripheralState updateState = State;
                State = PeripheralState.Updating;
                await updateSetup.Provider.UpdateAsync(this, updateSetup.Source, updateSetup.Options, updateState);
                Log.Debug($"{this}: Update done");
            }
            catch (BleException bleException)
            {
                exception = bleException;
                Log.Info($"{this}: Update failed ({bleException.Result})");
            }
            catch (Exception otherException)
            {
                exception = otherException;
                Log.Error($"{this}: Update failed ({nameof(Exception)})", otherException);
            }

            //Update done
            if (exception != null)
            {
                Peripheral?.Central.Adapter.TriggerEvent(UpdateFailed, this, new UpdateFailedEventArgs(exception));
            }
            else
            {
                Peripheral?.Central.Adapter.TriggerEvent(UpdateSucceeded, this, new UpdateSucceededEventArgs());
            }
            // Always ends in Idle, even after a successful update started from Ready; callers that
            // need a connection must connect again.
            State = PeripheralState.Idle;
        }

        /// <summary>
        /// Throws when the peripheral is not ready
        /// </summary>
        protected void CheckReady()
        {
            if (State != PeripheralState.Ready)
            {
                throw new PeripheralNotReadyException();
            }
        }

        /// <summary>
        /// Initialize before ready; A returned update setup gets applied before the peripheral is connected again
        /// </summary>
        protected virtual async Task<UpdateSetup> InitializeAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return null;
        }

        /// <summary>
        /// Called once the peripheral is available
        /// </summary>
        protected virtual void Activate()
        {
        }
        
        /// <summary>
        /// Called when peripheral is disconnected
        /// </summary>
        private void OnPeripheralDisconnected(object sender, DisconnectedEventArgs e)
        {
            // Runs on the platform's callback thread; the lock matches the timer callbacks and
            // mode changes.
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                //Connection lost?
                if (State == PeripheralState.Ready)
                {
                    //Consider peripheral as disconnected
                    State = PeripheralState.Idle;
                    Log.InfoFormat("{0}: Connection lost", ToString());

                    //Attempt to connect
                    if (modeActual == PeripheralMode.Active)
                    {
                        if (ReconnectAfterDisconnectTimeout > 0)
                        {
                            ReconnectTimerStart(ReconnectAfterDisconnectTimeout);
                        }
                        else
                        {
                            evConnectionActivate.Set();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Called when Bluetooth state changes
        /// </summary>
        private void OnBluetoothStateChanged(object sender, BluetoothStateChangedEventArgs e)
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                //Bluetooth switched on or off
                if (e.NewStatus == BluetoothState.On || e.PrevStatus == BluetoothState.On)
                {
                    UpdateBackgroundState();
                }
            }
        }
        
        /// <summary>
        /// Timer elapsed
        /// </summary>
        private void OnReconnectTimer(object dummy)
        {
            //Lock
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                //Mode = Active?
                if (modeActual == PeripheralMode.Active)
                {
                    Log.DebugFormat("{0}: Delayed reconnect", ToString());

                    //Trigger reconnect signal
                    evConnectionActivate.Set();
                }
                else
                {
                    Log.DebugFormat("{0}: Delayed reconnect skipped", ToString());
                }
            }
        }

        /// <summary>
        /// RSSI reading timer elapsed
        /// </summary>
        private void OnRssiReadingTimer(object dummy)
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                //Trigger RSSI reading signal
                evRssiReading.Set();
            }
        }

        /// <summary>
        /// Set mode
        /// </summary>
        private void SetMode(PeripheralMode value)
        {
            //Value changed?
            if (value == mode)
            {
                return;
            }

            //Lock
            lock (this)
            {
                Log.DebugFormat("{0}: Mode = {1} --> {2}", ToString(), mode, value);
                mode = value;

                //If peripheral already exists: Verify whether to act on changes
                if (Peripheral != null)
                {
                    UpdateBackgroundState();
                }
            }
        }

        /// <summary>
        /// Stops/starts background activities based on current mode setting and Bluetooth state
        /// </summary>
        private void UpdateBackgroundState()
        {
            // Every change of mode or Bluetooth state cancels a pending delayed reconnect.
            ReconnectTimerStop();

            //Bluetooth off: Treated as inactive
            PeripheralMode newMode = Peripheral.Central.BluetoothState == BluetoothState.On ? Mode : PeripheralMode.Inactive;
            if (modeActual == newMode)
            {
                return;
            }
            modeActual = newMode;

            switch (modeActual)
            {
                case PeripheralMode.Inactive:

                    //Tear connection down and reset all other signals
                    cancellationSource?.Cancel();
                    evTeardown.Set();
                    evConnectionActivate.Reset();
                    evUpdateActivate.Reset();
                    evRssiReading.Reset();
                    EstablishCanceled(this, EventArgs.Empty);
                    UpdateCanceled(this, EventArgs.Empty);
                    break;

                case PeripheralMode.Active:

                    //Request initial connect
                    evConnectionActivate.Set();
                    evTeardown.Reset();
                    evUpdateActivate.Reset();
                    evRssiReading.Reset();
                    TeardownCanceled(this, EventArgs.Empty);
                    UpdateCanceled(this, EventArgs.Empty);
                    break;

                case PeripheralMode.Manual:

                    //Stop activities
                    evConnectionActivate.Reset();
                    evTeardown.Reset();
                    evUpdateActivate.Reset();
                    evRssiReading.Reset();
                    EstablishCanceled(this, EventArgs.Empty);
                    TeardownCanceled(this, EventArgs.Empty);
                    UpdateCanceled(this, EventArgs.Empty);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Initialize/dispose RSSI reading timer
        /// </summary>
        private void InitRssiReadingTimer()
        {
            //Dispose timer
            if (rssiReadingTimer != null)
            {
                rssiReadingTimer.Dispose();
                rssiReadingTimer = null;
            }

            //Turn off?
            if (rssiInterval <= 0)
            {
                return;
            }

            //RSSI reading timer (only activated when periphal is available)
            rssiReadingTimer = Peripheral?.Central.Adapter.CreateTimer(OnRssiReadingTimer, null, rssiInterval, rssiInterval);
        }

        /// <summary>
        /// Starts the timer for delayed re-connection process
        /// </summary>
        private void ReconnectTimerStart(int dueTime)
        {
            Log.Debug($"{this}: ReconnectTimerStart: {dueTime}");
            // Only one delayed reconnect can be pending; starting a new one replaces the old one.
            reconnectTimer?.Dispose();
            // -1 as the period makes it fire once. With no peripheral no timer is made.
            reconnectTimer = Peripheral?.Central.Adapter.CreateTimer(OnReconnectTimer, null, dueTime, -1);
        }

        /// <summary>
        /// Stops the timer for delayed re-connection process
        /// </summary>
        private void ReconnectTimerStop()
        {
            if (reconnectTimer != null)
            {
                Log.Debug($"{this}: ReconnectTimerStop");
                reconnectTimer.Dispose();
                reconnectTimer = null;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// PeripheralStateChanged event
        /// </summary>
        private void OnStateChanged(PeripheralState prevState, PeripheralState newState)
        {
            //Get peripheral
            IPeripheral peripheral = Peripheral;
            if (peripheral == null)
            {
                return;
            }
            
            //Publish event
            peripheral.Central.Adapter.TriggerEvent(StateChanged, this, new PeripheralStateChangedEventArgs(prevState, newState));
        }
        #endregion
    }
}
