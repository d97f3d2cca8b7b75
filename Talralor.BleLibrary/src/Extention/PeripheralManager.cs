using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Extention;

namespace Talralor.BleLibrary.Extention
{
	/// <summary>
	/// Abstract base class for a peripheral manager.
	/// </summary>
	/// <typeparam name="TPeripheral">The type of the peripheral.</typeparam>
	public abstract class PeripheralManager<TPeripheral> : IPeripheralManager<TPeripheral>, IDisposable
		where TPeripheral : IManagedPeripheral
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(PeripheralManager<TPeripheral>));

        #region Fields & Properties

		private const Uuid[]  DefaultUuidFilter                 = null;
		private const Int32   DefaultPeripheralInvisibleTimeout = 10;
		private const Boolean DefaultDisposePeripheralOnRemove  = true;
		private const Boolean DefaultUpdateNameByAdvertisedData = true;

		private readonly Func<IPeripheral, AdvertiseInfoList, Int32, TPeripheral> m_createPeripheralFunction;
		private          Boolean                                                  m_isScanning;
		private readonly List<TPeripheral>                                        m_peripherals;
		private          ITimer                                                   Timer;
		private          Boolean                                                  m_isDisposed;
		private          ICentral                                                 m_central;
		private          Uuid[]                                                   m_uuidFilter;
		private          Int32                                                    m_peripheralInvisibleTimeout;
		private          Boolean                                                  m_disposePeripheralOnRemove;
		private          Boolean                                                  m_updateNameByAdvertisedData;
		private          Boolean                                                  m_isBluetoothDisabled;
		private          Boolean                                                  m_isBluetoothEnabled;
		public event EventHandler<PeripheralAddedEventArgs<TPeripheral>> PeripheralAdded = delegate { };
		public event EventHandler<PeripheralRemovedEventArgs<TPeripheral>> PeripheralRemoved = delegate { };
		public event EventHandler BluetoothDisabled = delegate { };
		public event EventHandler BluetoothEnabled = delegate { };
		public ICentral Central
		{
			get { return m_central; }
			private set { m_central = value; }
		}

		public Boolean IsScanning
		{
			get { return m_isScanning; }
		}

		public Uuid[] UuidFilter
		{
			get { return m_uuidFilter; }
			set { m_uuidFilter = value; }
		}

		public Int32 PeripheralInvisibleTimeout
		{
			get { return m_peripheralInvisibleTimeout; }
			set { m_peripheralInvisibleTimeout = value; }
		}

		public Boolean DisposePeripheralOnRemove
		{
			get { return m_disposePeripheralOnRemove; }
			set { m_disposePeripheralOnRemove = value; }
		}

		public Boolean UpdateNameByAdvertisedData
		{
			get { return m_updateNameByAdvertisedData; }
			set { m_updateNameByAdvertisedData = value; }
		}

		public Boolean IsBluetoothDisabled
		{
			get { return m_isBluetoothDisabled; }
			private set
			{
				if (m_isBluetoothDisabled == value)
					return;
				m_isBluetoothDisabled = value;

				if (value)
				{
					BluetoothDisabled(this, EventArgs.Empty);
				}
			}
		}

		public Boolean IsBluetoothEnabled
		{
			get { return m_isBluetoothEnabled; }
			private set
			{
				if (m_isBluetoothEnabled == value)
					return;
				m_isBluetoothEnabled = value;

				if (value)
				{
					BluetoothEnabled(this, EventArgs.Empty);
				}
			}
		}

		public IEnumerable<TPeripheral> Peripherals
		{
			// A copy is returned so callers can enumerate it while discovery or the timer modifies
			// the list. The copy itself is taken under the lock on m_peripherals.
			get { lock (m_peripherals) { return new List<TPeripheral>(m_peripherals); } }
		}

		/// <summary>
		/// Gets the value indicating that the object has been disposed.
		/// </summary>
		public Boolean IsDisposed
		{
			get { return m_isDisposed; }
		}

		#endregion Fields & Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PeripheralManager{TPeripheral}"/> class.
		/// </summary>
		/// <param name="central">The central object to use for scanning.</param>
		/// <param name="createPeripheralFunction">The method to create a new instance of <see cref="TPeripheral"/>. 
		/// <br />Parameter 1 = <see cref="IPeripheral"/>, 
		/// parameter 2 = <see cref="AdvertiseInfoList"/>, 
		/// parameter 3 = Rssi, 
		/// result = <see cref="TPeripheral"/>.
		/// </param>
		public PeripheralManager
		(
			ICentral                                              central,
			Func<IPeripheral, AdvertiseInfoList, Int32, TPeripheral> createPeripheralFunction
		)
		{
			this.m_peripherals           = new List<TPeripheral>();
			this.Central                 = central;
			this.m_createPeripheralFunction = createPeripheralFunction;

			m_isScanning = false;
			UuidFilter = null;
			PeripheralInvisibleTimeout         = DefaultPeripheralInvisibleTimeout;
			DisposePeripheralOnRemove          = DefaultDisposePeripheralOnRemove;
			UpdateNameByAdvertisedData         = DefaultUpdateNameByAdvertisedData;
			
			// The initial flags are set on the fields directly, so no BluetoothDisabled or
			// BluetoothEnabled event is raised during construction.
			m_isBluetoothDisabled = central.BluetoothState == BluetoothPowerState.PoweredOff;
			m_isBluetoothEnabled  = central.BluetoothState == BluetoothPowerState.PoweredOn;

			Central.PeripheralDiscovered += CentralOnPeripheralDiscoveredAsync;
			Central.BluetoothStateChanged += CentralOnBluetoothStateChanged;

			// The expiry check runs once per second, starting one second after construction, so
			// timeouts resolve to roughly one-second granularity.
			Timer = central.Adapter.CreateTimer(TimerFunction, null, 1000, 1000);
		}

		#endregion Constructors

		#region Public methods
		/// <summary>
		/// Clears all peripherals.
		/// </summary>
		public async Task ClearAsync()
		{
			CheckDisposed();

			List<TPeripheral> peripheralsToDelete;
			lock (m_peripherals)
			{
				// A snapshot is removed, so peripherals discovered during the clear stay in the
				// list.
				peripheralsToDelete = new List<TPeripheral>(m_peripherals);
			}
			await RemoveAsync(peripheralsToDelete);
		}

		/// <summary>
		/// Adds a new peripheral.
		/// </summary>
		/// <param name="peripheral">The peripheral to add.</param>
		/// <returns>Task</returns>
		/// <exception cref="Exception">Error adding new peripheral.</exception>
		/// <remarks>This method will raise the event <see cref="PeripheralAdded"/> if the peripheral
		/// is added.</remarks>
		public async Task AddAsync(TPeripheral peripheral)
		{
			CheckDisposed();

			// The duplicate check and the insert are two separate steps under separate locks. Two
			// concurrent adds of the same Uuid can therefore both pass the check.
			TPeripheral existingPeripheral = Find(peripheral.Uuid);

			if (existingPeripheral != null)
			{
				// Adding a Uuid that is already managed throws, and PeripheralAdded is not raised.
				throw new Exception(global::a.c.a(19723));
			}

			lock (m_peripherals)
			{
				m_peripherals.Add(peripheral);
			}

			OnPeripheralAdded(peripheral);
		}

		/// <summary>
		/// Removes the specified peripheral.
		/// </summary>
		/// <param name="peripheral">The peripheral to remove.</param>
		/// <returns>Task</returns>
		public async Task RemoveAsync(TPeripheral peripheral)
		{
			CheckDisposed();

			List<TPeripheral> peripheralsToDelete = new List<TPeripheral>();
			peripheralsToDelete.Add(peripheral);
			await RemoveAsync(peripheralsToDelete);
		}

		/// <summary>
		/// Removes all specified peripherals.
		/// </summary>
		/// <param name="peripheralsToRemove">The peripherals to remove.</param>
		/// <returns>Task</returns>
		public async Task RemoveAsync(IEnumerable<TPeripheral> peripheralsToRemove)
		{
			CheckDisposed();

			foreach (TPeripheral peripheral in peripheralsToRemove)
			{
				lock (m_peripherals)
				{
					// A peripheral not in the list is skipped, and the remaining entries are
					// still removed, disposed and reported. No exception is thrown.
					if (m_peripherals.Remove(peripheral) == false)
						continue;
				}

				if (DisposePeripheralOnRemove)
					peripheral.Dispose();

				OnPeripheralRemoved(peripheral);
			}
		}

		/// <summary>
		/// Finds the <see cref="IManagedPeripheral"/> with the specified UUID.
		/// <br />If the peripheral is not found <c>null</c> is returned.
		/// </summary>
		/// <param name="uuid">The UUID to search.</param>
		/// <returns>The peripheral or <c>null</c>.</returns>
		public TPeripheral Find(Uuid uuid)
		{
			CheckDisposed();

			return Peripherals.FirstOrDefault(peripheral => peripheral.Uuid.Equals(uuid));
		}

		/// <summary>
		/// Start scanning for peripherals.
		/// </summary>
		public void StartScan()
		{
			CheckDisposed();

			// Locking on this serializes scan state against Dispose and Bluetooth state changes,
			// which take the same lock.
			lock (this)
			{
				if (m_isScanning == false)
				{
					m_isScanning = true;
					if (UuidFilter != null)
					{
						Central.StartScan(UuidFilter);
					}
					else
					{
						Central.StartScan();
					}
				}
			}
		}

		/// <summary>
		/// Stop scanning for peripherals.
		/// </summary>
		public void StopScan()
		{
			CheckDisposed();

			lock (this)
			{
				if (m_isScanning)
				{
					Central.StopScan();
					m_isScanning = false;
				}
			}
		}

		#endregion Public methods
		#region Dispose
		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		public virtual void Dispose()
		{
			// The flag is set before the lock is taken. Timer, discovery and state callbacks
			// already in flight then return early instead of touching state that is being torn
			// down.
			m_isDisposed = true;
			lock (this)
			{
				if (Timer != null)
				{
					Timer.Dispose();
					Timer = null;
				}

				Central.PeripheralDiscovered -= CentralOnPeripheralDiscoveredAsync;
				Central.BluetoothStateChanged -= CentralOnBluetoothStateChanged;

				if (m_isScanning)
				{
					Central.StopScan();
					m_isScanning = false;
				}

				// With DisposePeripheralOnRemove false, the peripherals are left in the list
				// undisposed and no PeripheralRemoved events are raised.
				if (DisposePeripheralOnRemove)
				{
					lock (m_peripherals)
					{
						foreach (TPeripheral peripheral in m_peripherals)
						{
							peripheral.Dispose();
						}
						m_peripherals.Clear();
					}
				}
			}
		}

		~PeripheralManager()
		{
			// Reaching the finalizer undisposed means Dispose was never called. It is logged as a
			// warning and cleanup runs on the finalizer thread.
			if (IsDisposed == false)
			{
				Log.Warn(string.Format(global::a.c.a(18534), GetType().FullName));
				Dispose();
			}
		}

		#endregion Dispose

		/// <summary>
		/// Checks whether a peripheral that has not been seen within the timeout may be removed.
		/// </summary>
		/// <param name="peripheral">The peripheral.</param>
		/// <returns><c>true</c> if the peripheral shall be removed.</returns>
		protected abstract Boolean CheckRemove(TPeripheral peripheral);

		private void CheckDisposed()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().FullName);
		}

		private void TimerFunction
		(
			Object state
		)
		{
			if (IsDisposed) 
				return;

			IList<TPeripheral> peripheralsToRemove = new List<TPeripheral>();

			lock (m_peripherals)
			{
				foreach (TPeripheral peripheral in m_peripherals)
				{
					if (peripheral.Peripheral != null)
					{
						// A connected peripheral sends no advertisements. Refreshing LastSeen here
						// keeps it from expiring while the connection is open.
						if (peripheral.Peripheral.IsConnected)
						{
							peripheral.LastSeen = DateTime.UtcNow;
						}
					}

					// A timeout of zero or below disables expiry entirely, so peripherals are then
					// removed only by explicit calls.
					if (PeripheralInvisibleTimeout > 0)
					{
						DateTime endTime = peripheral.LastSeen;
						endTime = endTime.AddSeconds(PeripheralInvisibleTimeout);

						// The peripheral is kept while LastSeen plus the timeout is still in the
						// future. For example, with a timeout of 10 and LastSeen at 12:00:00 UTC,
						// it becomes a candidate from 12:00:10 onward. Even then, CheckRemove has
						// the final say.
						if (endTime.CompareTo(DateTime.UtcNow) > 0)
						{
							continue;
						}

						if (CheckRemove(peripheral))
						{
							peripheralsToRemove.Add(peripheral);
						}
					}
				}
			}

			// Removal runs outside the m_peripherals lock because RemoveAsync takes that lock
			// itself and raises PeripheralRemoved. The task is not awaited, so an exception in it
			// is not observed by the timer callback.
			foreach (TPeripheral peripheral in peripheralsToRemove)
			{
				RemoveAsync(peripheral);
			}
		}

		private void CentralOnBluetoothStateChanged(Object sender, BluetoothStateChangedEventArgs e)
		{
			if (IsDisposed)
				return;

			lock (this)
			{
				switch (e.NewStatus)
				{
					case BluetoothPowerState.PoweredOn:
						// Scanning is restarted only on a transition into PoweredOn, and only if a
						// scan was requested. m_isScanning stays true while the radio is off, so
						// the request survives a power cycle.
						if (e.PrevStatus != BluetoothPowerState.PoweredOn)
						{
							if (m_isScanning)
							{
								if (UuidFilter != null)
								{
									Central.StartScan(UuidFilter);
								}
								else
								{
									Central.StartScan();
								}
							}
						}
						break;
					default:
						// Leaving PoweredOn stops the central scan but leaves m_isScanning set.
						// This is what lets the PoweredOn case above resume the same scan with the
						// same filter.
						if (e.PrevStatus == BluetoothPowerState.PoweredOn)
						{
							if (m_isScanning)
							{
								Central.StopScan();
							}
						}
						break;
				}
			}

			// The enabled flag is cleared before the disabled flag is set, and the reverse on
			// power-on. Handlers of either event therefore never see both flags true. Any state
			// other than PoweredOn or PoweredOff clears both flags and raises no event.
			switch (e.NewStatus)
			{
				case BluetoothPowerState.PoweredOff:
					IsBluetoothEnabled  = false;
					IsBluetoothDisabled = true;
					break;

				case BluetoothPowerState.PoweredOn:
					IsBluetoothDisabled = false;
					IsBluetoothEnabled  = true;
					break;

				default:
					IsBluetoothEnabled  = false;
					IsBluetoothDisabled = false;
					break;
			}
		}

		/// <summary>
		/// This event will be raised when a new <see cref="IPeripheral"/> is discovered.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PeripheralDiscoveredEventArgs"/> instance containing the event data.</param>
		#pragma warning disable 1998
		private async void CentralOnPeripheralDiscoveredAsync(Object sender, PeripheralDiscoveredEventArgs e)
		{
			if (IsDisposed)
				return;

			// Check if the class want to set this particular device
			if (CheckDiscovered(e.Peripheral, e.AdvertiseInfoList, e.Rssi) == false)
			{
				Log.InfoFormat(global::a.c.a(19772), e.Peripheral.Name);
				return;
			}

			// Try to find the peripheral in the internal list.
			TPeripheral peripheral = Find(e.Peripheral.Uuid);

			// If not found then create a new object for the peripheral.
			if (peripheral == null)
			{
				Log.Info(global::a.c.a(21200) + e.Peripheral.Name);

				try
				{
					// Without a creation function, discovered peripherals are never managed; each
					// new one only logs a fatal message.
					if (m_createPeripheralFunction != null)
					{
						peripheral = m_createPeripheralFunction(e.Peripheral, e.AdvertiseInfoList, e.Rssi);
					}
					else
					{
						Log.Fatal(global::a.c.a(21241));
						return;
					}

					// Rssi is applied without the -128 check used for known peripherals. LastSeen
					// is set before the add so the timer does not expire the peripheral
					// immediately.
					peripheral.Rssi            = e.Rssi;
					peripheral.IsConnectable   = e.IsConnectable;
					peripheral.LastSeen        = DateTime.UtcNow;

					await AddAsync(peripheral);
				}
				catch (Exception ex)
				{
					Log.Error(global::a.c.a(21138), ex);
				}
			}
			else
			{
				// A managed peripheral may have no underlying peripheral yet. The first matching
				// discovery attaches it, and later discoveries update it in place.
				if (peripheral.Peripheral == null)
				{
					peripheral.Peripheral = e.Peripheral;
				}
				else
				{
					peripheral.Peripheral.Update(e.Peripheral);
				}

				AdvertiseInfo advertiseInfo;
				// CompleteLocalName is preferred and ShortenedLocalName is used only when it is
				// absent. When neither is advertised, the current name is kept. This runs only when
				// UpdateNameByAdvertisedData is true.
				if (UpdateNameByAdvertisedData && ((advertiseInfo = e.AdvertiseInfoList.Find(AdvertiseInfoType.CompleteLocalName)) != null || (advertiseInfo = e.AdvertiseInfoList.Find(AdvertiseInfoType.ShortenedLocalName)) != null))
				{
					String advertisedName = Converter.ByteArrayToUtf8(advertiseInfo.Data);

					if (advertisedName.Equals(peripheral.Name) == false)
					{
						peripheral.Name = advertisedName;
					}
				}

				// An Rssi of -128 or lower is not applied, so the last usable signal strength is
				// kept. A newly created peripheral takes e.Rssi as it comes.
				if (e.Rssi > -128)
				{
					peripheral.Rssi = e.Rssi;
				}

				if (peripheral.IsConnectable != e.IsConnectable)
				{
					peripheral.IsConnectable = e.IsConnectable;
				}

				peripheral.LastSeen = DateTime.UtcNow;
			}
		}
		#pragma warning restore 1998

		/// <summary>
		/// Verifies that a discovered <see cref="IPeripheral"/> can be distinguished 
		/// as the type of <see cref="IManagedPeripheral"/> of this manager. This method will
		/// be called from the method <see cref="CentralOnPeripheralDiscoveredAsync"/> for 
		/// every discovered peripheral.
		/// </summary>
		/// <param name="peripheral">The peripheral.</param>
		/// <param name="advertiseInfoList">The advertise information list.</param>
		/// <param name="rssi">The Rssi value.</param>
		/// <returns>
		/// <c>true</c> if the peripheral can be recognized to be the correct type or <c>false</c> if not.
		/// </returns>
		protected virtual Boolean CheckDiscovered
		(
			IPeripheral     peripheral,
			AdvertiseInfoList advertiseInfoList,
			Int32           rssi
		)
		{
			// The default accepts every discovered peripheral. Overrides filter by advertisement
			// or Rssi before any object is created.
			return true;
		}

		private void OnPeripheralAdded
		(
			TPeripheral peripheral
		)
		{
			// Events are raised through the adapter rather than invoked directly, so the thread on
			// which handlers run is decided by the adapter.
			Central.Adapter.TriggerEvent(PeripheralAdded, this, new PeripheralAddedEventArgs<TPeripheral>(peripheral));
		}

		private void OnPeripheralRemoved
		(
			TPeripheral peripheral
		)
		{
			Central.Adapter.TriggerEvent(PeripheralRemoved, this, new PeripheralRemovedEventArgs<TPeripheral>(peripheral));
		}
	}
}
