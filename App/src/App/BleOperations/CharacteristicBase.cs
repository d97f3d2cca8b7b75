using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;
using Utility = Talralor.BleLibrary.Utility;

namespace App.BleOperations
{
	/// <summary>
	/// A GenericAttribute Service Charateristic 
	/// base class
	/// </summary>
	internal abstract class CharacteristicBase<T> : ICharacteristic, IDisposable where T : IPeripheral
	{
		/// <summary>
		/// Shared by every closed type that derives from this base; the logger is keyed on
		/// CharacteristicBase&lt;T&gt;, not on the subclass.
		/// </summary>
		protected static readonly ILog log = LogManager.GetLogger(typeof(CharacteristicBase<T>));

		#region Properties

		/// <summary>
		/// Characteristic UUID (Universal Unique Identifier)
		/// </summary>
		public Uuid Uuid
		{
			get;
			private set;
		}

		/// <summary>
		/// Get's and sets Permission for this characteristic
		/// </summary>
		public CharacteristicPermissions Permission
		{
			get;
			protected set;
		}

		/// <summary>
		/// Get's and sets Property for this characteristic
		/// </summary>
		public CharacteristicProperties Property
		{
			get;
			protected set;
		}

		/// <summary>
		/// Get's and sets list for all descriptors onboard
		/// </summary>
		public Dictionary<DescriptorType, IDescriptor> Descriptors
		{
			get;
			protected set;
		}

		/// <summary>
		/// Characteristic's value.
		/// </summary>
		public abstract byte[] Value
		{
			get;
		}

		/// <summary>
		/// Gets or sets the peripheral that we are connected to.
		/// </summary>
		/// <value>
		/// The peripheral.
		/// </value>
		public IPeripheral Peripheral
		{
			get;
			private set;
		}

		/// <summary>
		/// Get's or sets the BLE device that implements this characteristic.
		/// </summary>
		protected T TypedPeripheral
		{
			get;
			private set;
		}

        #endregion

        public event EventHandler<DataReadEventArgs> DataRead;
        public event EventHandler<DataWrittenEventArgs> DataWritten;
        public event EventHandler<NotificationChangedEventArgs> NotificationChanged;
        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<IndicationChangedEventArgs> IndicationChanged;
        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        protected void OnDataRead(object sender, DataReadEventArgs e)
        {
            SafeEventInvoker.Raise(DataRead, sender, e);
        }

        protected void OnDataWritten(object sender, DataWrittenEventArgs e)
        {
            SafeEventInvoker.Raise(DataWritten, sender, e);
        }

        protected void OnNotificationChanged(object sender, NotificationChangedEventArgs e)
        {
            SafeEventInvoker.Raise(NotificationChanged, sender, e);
        }

        protected void OnNotificationReceived(object sender, NotificationReceivedEventArgs e)
        {
            SafeEventInvoker.Raise(NotificationReceived, sender, e);
        }

        protected void OnIndicationChanged(object sender, IndicationChangedEventArgs e)
        {
            SafeEventInvoker.Raise(IndicationChanged, sender, e);
        }

        protected void OnIndicationReceived(object sender, IndicationReceivedEventArgs e)
        {
            SafeEventInvoker.Raise(IndicationReceived, sender, e);
        }

        public override string ToString()
		{
			return string.Format("GattCharacteristic : {0}", Uuid); 
		}

		#region Methods


		/// <summary>
		/// Starts a read for the subclass. The awaitable form treats Success here only as "request
		/// accepted" and waits for a DataRead event to carry the actual result and bytes.
		/// </summary>
		protected abstract BleResult ReadValue(int timeout, CancellationToken cancellationToken);
		
		/// <summary>
		/// Reads the data from this characteristic. This method will block until data is read or a timeout occurs.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public BleResult ReadData(int timeout)
		{
			// The session check comes before every other test, so an invalid session fails here
			// even when the device is disconnected or the property is missing.
			SessionProvider.GetSession().EnsureValid();

			// A disconnected device is reported as InvalidParams, not as NotConnected, and it is
			// tested before the property flags.
			if (!Peripheral.IsConnected)
			{
				log.Warn("Cannot read data from characteristic, remote device is not connected");
				return BleResult.InvalidParams;
			}
			
			// Property is a flag set; the read bit alone decides, whatever other bits are set.
			if ((Property & CharacteristicProperties.Read) == 0)
			{
				log.Warn("Cannot read data from characteristic, characteristic does not support reading data");
				return BleResult.NotSupported;
			}

			// The blocking form cannot be cancelled; it always passes CancellationToken.None to
			// the subclass.
			return ReadValue(timeout, System.Threading.CancellationToken.None);
		}


		/// <summary>
		/// Starts a write. As with ReadValue, the awaitable form waits afterwards for a DataWritten
		/// event to give the final result.
		/// </summary>
		protected abstract BleResult WriteValue(byte[] data, int timeout, CancellationToken cancellationToken);
		
		/// <summary>
		/// Writes the data to this characteristic. This method will block until data is written or a timeout occurs.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public BleResult WriteData(byte[] data, int timeout)
		{
			SessionProvider.GetSession().EnsureValid();

			if (!Peripheral.IsConnected)
			{
				log.Warn("Cannot write data to characteristic, remote device is not connected");
				return BleResult.InvalidParams;
			}

			// Only the Write bit is tested, whatever other bits Property holds.
			if ((Property & CharacteristicProperties.Write) == 0)
			{
				log.Warn("Cannot write data to characteristic, characteristic does not support writing data");
				return BleResult.NotSupported;
			}

			return WriteValue(data, timeout, CancellationToken.None);
		}


		/// <summary>
		/// Starts a notification change. The awaitable form waits afterwards for a
		/// NotificationChanged event to give the final result.
		/// </summary>
		protected abstract BleResult SetNotification(bool enable, int timeout, CancellationToken cancellationToken);

		/// <summary>
		/// Enables or disbles notification on this characteristic. This method will block until notification state is changed or a timeout occurs.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> then enable.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public BleResult ChangeNotification(bool enable, int timeout)
		{
			SessionProvider.GetSession().EnsureValid();

			if (!Peripheral.IsConnected)
			{
				log.Warn("Cannot change notification on characteristic, remote device is not connected");
				return BleResult.InvalidParams;
			}

			// Indicate alone does not allow this call; only the Notify bit is tested.
			if ((Property & CharacteristicProperties.Notify) == 0)
			{
				log.Warn("Cannot change notification on characteristic, characteristic does not support notification");
				return BleResult.NotSupported;
			}

			return SetNotification(enable, timeout, CancellationToken.None);
		}

		/// <summary>
		/// Starts an indication change. The awaitable form waits afterwards for an
		/// IndicationChanged event to give the final result.
		/// </summary>
		protected abstract BleResult SetIndication(bool enable, int timeout, CancellationToken cancellationToken);

		/// <summary>
		/// Enables or disbles indcation on this characteristic. This method will block until indication state is changed or a timeout occurs.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> then enable.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public BleResult ChangeIndication(bool enable, int timeout)
		{
			SessionProvider.GetSession().EnsureValid();

			if (!Peripheral.IsConnected)
			{
				log.Warn("Cannot change indication on characteristic, remote device is not connected");
				return BleResult.InvalidParams;
			}

			// Notify alone does not allow this call; only the Indicate bit is tested.
			if ((Property & CharacteristicProperties.Indicate) == 0)
			{
				log.Warn("Cannot change indication on characteristic, characteristic does not support indication");
				return BleResult.NotSupported;
			}

			return SetIndication(enable, timeout, CancellationToken.None);
		}


		/// <summary>
		/// Reads the data using async / await pattern.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;System.Byte[]&gt;.</returns>
		/// <exception cref="System.Exception">
		/// Cannot read data from characteristic, remote device is not connected
		/// or
		/// Cannot read data from characteristic, characteristic does not support reading data
		/// or
		/// Failed to read data from characteristic
		/// </exception>
		public async Task<byte[]> ReadDataAsync(int timeout, CancellationToken cancellationToken)
        {
            // Uses the same precondition order as ReadData, but every failure is thrown through
            // ExceptionHelper instead of being returned.
            SessionProvider.GetSession().EnsureValid();

            if (!Peripheral.IsConnected)
            {
                log.Warn("Cannot read data from characteristic, remote device is not connected");
                throw Utility.ExceptionHelper.ResultToException(BleResult.InvalidParams, "Cannot read data from characteristic, remote device is not connected");
            }

            if ((Property & CharacteristicProperties.Read) == 0)
            {
                log.Warn("Cannot read data from characteristic, characteristic does not support reading data");
                throw Utility.ExceptionHelper.ResultToException(BleResult.NotSupported, "Cannot read data from characteristic, characteristic does not support reading data");
            }

            // AutoResetEvent keeps the signal if the event fires before WaitOne starts, so a fast
            // reply is not lost.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            DataReadEventArgs dataReadEventArgs = null;
            int _timeout = timeout;
            // The handler runs on whichever thread raises DataRead. It stores the arguments before
            // Set, so the waiter sees them once WaitOne returns true.
            EventHandler<DataReadEventArgs> h = (s, e) =>
            {
                dataReadEventArgs = e;
                autoEvent.Set();
            };

            try
            {
                // The handler must be subscribed before ReadValue is called; otherwise a reply
                // raised during or right after the call would be missed.
                DataRead += h;

                // cancellationToken reaches only the subclass call. The wait below ignores it.
                BleResult result = ReadValue(_timeout, cancellationToken);
                if (result != BleResult.Success)
                {
                    log.WarnFormat("ReadData returned result : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(result, "Failed to read data from characteristic");
                }

                // The blocking WaitOne runs on its own long-running thread so the awaiting caller
                // is not blocked. The same timeout is spent again here, so the call can last about
                // twice the timeout, for example up to about 10000 ms for a timeout of 5000 ms.
                bool dataReceived = await System.Threading.Tasks.Task.Factory.StartNew(() => autoEvent.WaitOne(_timeout), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                // False means no DataRead event arrived within the timeout; this is reported as
                // Timeout, whatever ReadValue returned.
                if (!dataReceived)
                {
                    log.WarnFormat("WaitOne  : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(BleResult.Timeout, "Failed to read data from characteristic");
                }
                // A true wait guarantees that dataReadEventArgs was assigned, because the handler
                // sets it before signalling.
                if(dataReadEventArgs.Result != BleResult.Success)
                {
                    log.WarnFormat("DataRead Result : {0}", dataReadEventArgs.Result);
                    throw Utility.ExceptionHelper.ResultToException(dataReadEventArgs.Result, "Failed to read data from characteristic");
                }                  
            }
            finally
            {
                // Removing the handler in every case keeps later events from overwriting this
                // call's locals or signalling an event that is no longer waited on.
                DataRead -= h;
            }

            // Only reached after a successful wait with a Success result, so the arguments are
            // never null here.
            return dataReadEventArgs.Data;
        }


        /// <summary>
        /// Writes the data using async / await.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.Exception">
        /// Cannot write data to characteristic, remote device is not connected
        /// or
        /// Cannot write data to characteristic, characteristic does not support writing data
        /// or
        /// Failed to write data to characteristic
        /// </exception>
        public async Task WriteDataAsync(byte[] data, int timeout, CancellationToken cancellationToken)
        {
            SessionProvider.GetSession().EnsureValid();

            if (!Peripheral.IsConnected)
            {
                log.Warn("Cannot write data to characteristic, remote device is not connected");
                throw Utility.ExceptionHelper.ResultToException(BleResult.InvalidParams, "Cannot write data to characteristic, remote device is not connected");
            }

            if ((Property & CharacteristicProperties.Write) == 0)
            {
                log.Warn("Cannot write data to characteristic, characteristic does not support writing data");
                throw Utility.ExceptionHelper.ResultToException(BleResult.NotSupported, "Cannot write data to characteristic, characteristic does not support writing data");
            }

            // The same handshake as ReadDataAsync: the signal is kept if DataWritten fires before
            // the wait starts.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            DataWrittenEventArgs dataWrittenEventArgs = null;
            int _timeout = timeout;
            EventHandler<DataWrittenEventArgs> _h = (s, e) =>
            {
                dataWrittenEventArgs = e;
                autoEvent.Set();
            };

            try
            {
                // Subscribe before WriteValue so a reply raised during the call is still caught.
                DataWritten += _h;

                BleResult result = WriteValue(data, _timeout, cancellationToken);
                if (result != BleResult.Success)
                {
                    log.WarnFormat("WriteData returned result : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(result, "Failed to write data to characteristic");
                }

                // Waits up to the timeout a second time on a dedicated thread, so the total can be
                // about twice the timeout. The caller's token does not end this wait.
                bool dataWritten = await System.Threading.Tasks.Task.Factory.StartNew(() => autoEvent.WaitOne(_timeout), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                if (!dataWritten)
                {
                    log.WarnFormat("WaitOne  : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(BleResult.Timeout, "Failed to write data to characteristic");
                }
                if (dataWrittenEventArgs.Result != BleResult.Success)
                {
                    log.WarnFormat("DataRead Result : {0}", dataWrittenEventArgs.Result);
                    throw Utility.ExceptionHelper.ResultToException(dataWrittenEventArgs.Result, "Failed to write data to characteristic");
                }
            }
            finally
            {
                // Always unsubscribed, including after a timeout, so a late DataWritten cannot
                // reach this handler.
                DataWritten -= _h;
            }
        }


        /// <summary>
        /// Enables or disables notifications using async / await.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> then enable.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.Exception">
        /// Cannot change notification on characteristic, remote device is not connected
        /// or
        /// Cannot change notification on characteristic, characteristic does not support notification
        /// or
        /// Failed to change notification
        /// </exception>
        public async Task ChangeNotificationAsync(bool enable, int timeout, CancellationToken cancellationToken)
        {
            SessionProvider.GetSession().EnsureValid();

            if (!Peripheral.IsConnected)
            {
                log.Warn("Cannot change notification on characteristic, remote device is not connected");
                throw Utility.ExceptionHelper.ResultToException(BleResult.InvalidParams, "Cannot change notification on characteristic, remote device is not connected");
            }

            if ((Property & CharacteristicProperties.Notify) == 0)
            {
                log.Warn("Cannot change notification on characteristic, characteristic does not support notification");
                throw Utility.ExceptionHelper.ResultToException(BleResult.NotSupported, "Cannot change notification on characteristic, characteristic does not support notification");
            }

            // The same subscribe, start and wait sequence as the read and write forms, keyed on
            // NotificationChanged.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            NotificationChangedEventArgs notificationChangedEventArgs = null;
            int _timeout = timeout;
            EventHandler<NotificationChangedEventArgs> h = (s, e) =>
            {
                notificationChangedEventArgs = e;
                autoEvent.Set();
            };

            try
            {
                // Must come before SetNotification so an immediate NotificationChanged is not
                // missed.
                NotificationChanged += h;

                BleResult result = SetNotification(enable, _timeout, cancellationToken);
                if (result != BleResult.Success)
                {
                    log.WarnFormat("WriteData returned result : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(result, "Failed to change notification");
                }

                // A second full timeout is spent waiting here; cancelling the token does not end
                // it.
                bool notificationChanged = await System.Threading.Tasks.Task.Factory.StartNew(() => autoEvent.WaitOne(_timeout), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                if (!notificationChanged)
                {
                    log.WarnFormat("WaitOne  : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(BleResult.Timeout, "Failed to change notification");
                }
                if (notificationChangedEventArgs.Result != BleResult.Success)
                {
                    log.WarnFormat("DataRead Result : {0}", notificationChangedEventArgs.Result);
                    throw Utility.ExceptionHelper.ResultToException(notificationChangedEventArgs.Result, "Failed to change notification");
                }
            }
            finally
            {
                // Unsubscribed on every path so a late change event cannot reach a finished call.
                NotificationChanged -= h;
            }
        }
        /// <summary>
        /// Enables or disables indication using async / await.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> enables indications; otherwise disables indications.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.Exception">
        /// Cannot change indication on characteristic, remote device is not connected
        /// or
        /// Cannot change indication on characteristic, characteristic does not support indication
        /// or
        /// Failed to change indication
        /// </exception>
        public async Task ChangeIndicationAsync(bool enable, int timeout, CancellationToken cancellationToken)
        {
            SessionProvider.GetSession().EnsureValid();

            if (!Peripheral.IsConnected)
            {
                log.Warn("Cannot change indication on characteristic, remote device is not connected");
                throw Utility.ExceptionHelper.ResultToException(BleResult.InvalidParams, "Cannot change indication on characteristic, remote device is not connected");
            }

            if ((Property & CharacteristicProperties.Indicate) == 0)
            {
                log.Warn("Cannot change indication on characteristic, characteristic does not support indication");
                throw Utility.ExceptionHelper.ResultToException(BleResult.NotSupported, "Cannot change indication on characteristic, characteristic does not support indication");
            }

            // The same handshake again, keyed on IndicationChanged.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            IndicationChangedEventArgs indicationChangedEventArgs = null;
            int _timeout = timeout;
            EventHandler<IndicationChangedEventArgs> h = (s, e) =>
            {
                indicationChangedEventArgs = e;
                autoEvent.Set();
            };

            try
            {
                // Must come before SetIndication so an immediate IndicationChanged is not missed.
                IndicationChanged += h;

                BleResult result = SetIndication(enable, _timeout, cancellationToken);
                if (result != BleResult.Success)
                {
                    log.WarnFormat("WriteData returned result : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(result, "Failed to change indication");
                }

                // Waits up to the timeout once more on a long-running thread; cancellation is not
                // observed here.
                bool indicationChanged = await System.Threading.Tasks.Task.Factory.StartNew(() => autoEvent.WaitOne(_timeout), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                if (!indicationChanged)
                {
                    log.WarnFormat("WaitOne  : {0}", result);
                    throw Utility.ExceptionHelper.ResultToException(BleResult.Timeout, "Failed to change indication");
                }
                if (indicationChangedEventArgs.Result != BleResult.Success)
                {
                    log.WarnFormat("IndicationChangedEventArgs Result : {0}", indicationChangedEventArgs.Result);
                    throw Utility.ExceptionHelper.ResultToException(indicationChangedEventArgs.Result, "Failed to change indication");
                }
            }
            finally
            {
                // Unsubscribed on every path so a late change event cannot reach a finished call.
                IndicationChanged -= h;
            }           
        }
        #endregion

        /// <summary>
        /// Disposes every descriptor in Descriptors. Subclasses that override this should call the
        /// base method so descriptors are still released.
        /// </summary>
        public virtual void Dispose()
		{
			foreach(KeyValuePair<DescriptorType, IDescriptor> keyValuePair in Descriptors)
				keyValuePair.Value.Dispose();
		}

	}
}
