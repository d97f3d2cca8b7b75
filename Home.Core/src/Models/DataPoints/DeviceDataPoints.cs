/*
 * Keeps a local cache of data points for one connected BLE product and exposes them as bindable
 * properties for device info, error flags, odour extraction, orientation light and ambient light.
 * Getters look only in the cache. On a miss they return a fallback value and start a background
 * read through ReadAndNotify, which stores the result via AddOrUpdate and raises the listed
 * property names so bindings fetch again. Setters take the cached data point with GetDataPoint,
 * change it in place, hand it to Write and raise change events. Device change notifications are
 * registered through the Toggle and error notification methods, recorded in NotificationsMapping
 * and handled by ParameterChanged, which updates the cache before refreshing properties or running
 * a custom action. Init wires the product events only when the product is Ready at construction,
 * and an Idle or TearDownLink state runs a one-time cleanup that unsubscribes and clears the
 * cache, definitions and mapping.
 */
using ComLib;
using ComLib.DataPoint;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Home.Core.Models.DataPoints
{
    /// <summary>
    /// Derives from MvxNotifyPropertyChanged so every RaisePropertyChanged call below reaches views
    /// bound to these properties by name; the name strings passed around must match the property
    /// names exactly.
    /// </summary>
    public class DeviceDataPoints : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Maps each data point id to the action ParameterChanged runs when the device reports a
        /// change. It stays null until Init or a Ready state creates it, and a non-null value is
        /// half of IsInitialized. Dictionary.Add rejects a second entry for the same id, so
        /// enabling an id twice keeps the first action and logs the exception.
        /// </summary>
        private Dictionary<DpId, NotificationAction> NotificationsMapping;
        /// <summary>
        /// Local copy of the product's definitions, taken at initialisation. It is searched by
        /// ParameterId for instance counts and for the Min/Max range used by
        /// ValueForDatapointIsValid.
        /// </summary>
        public List<IDataPointDefinition> DataPointDefinitionList { get; set; }
        /// <summary>
        /// Cache of every data point read or reported by the device. Entries are found by
        /// Address.Id (plus instance when asked), and an entry that is already present has its Data
        /// overwritten in place rather than being replaced. Access goes through dataPointsLock.
        /// </summary>
        public List<IDataPoint> ProductDataPoints { get; private set; }
        /// <summary>
        /// Guards ProductDataPoints, which is touched from thread-pool tasks started by
        /// ReadAndNotify and Write, and from product events.
        /// </summary>
        private object dataPointsLock = new object();
        /// <summary>
        /// Guards NotificationsMapping, which is changed by Enable/DisableNotification on
        /// background tasks and read by ParameterChanged.
        /// </summary>
        private object notificationsLock = new object();

        private IBleProduct _bleProduct;
        private ILocaStringCache _loca;

        private IMvxLog _log;
        /// <summary>
        /// Set once cleanup has run, so later Idle or TearDownLink transitions do not unsubscribe
        /// or clear a second time.
        /// </summary>
        private bool cleanupComplete;
        /// <summary>
        /// Limits the automatic refresh in ModelNumberString to a single attempt per instance; it
        /// is set as soon as the reads are queued, whether or not they succeed.
        /// </summary>
        private bool modelNumberStringRead = false;
        /// <summary>
        /// Same one-attempt guard for FirmwareVersionShortString.
        /// </summary>
        private bool shortFirmwareVersionSringRead = false;

        /// <summary>
        /// Init runs before _loca and _log are assigned; this order only works because Init uses
        /// neither field.
        /// </summary>
        public DeviceDataPoints(IBleProduct product, ILocaStringCache loca, IMvxLog log)
        {
            ProductDataPoints = new List<IDataPoint>();
            _bleProduct = product;
            Init(_bleProduct);
            _loca = loca;
            _log = log;
        }

        #region Datapoint Read/Write methods

        /// <summary>
        /// Reads a data point synchronously from the device and merges it into the cache. It
        /// returns null when definitions are not loaded or the read fails.
        /// </summary>
        public IDataPoint ReadSingle(DpId datapointId)
        {
            return  ReadSingle(new DataPointAddress(datapointId));
        }

        /// <summary>
        /// Cache-only lookup that never contacts the device. It throws NullReferenceException when
        /// the id has not been cached yet and InvalidCastException when the cached object is not
        /// exactly T. Setters rely on it, so setting a value before its getter has loaded it
        /// throws.
        /// </summary>
        public T GetDataPoint<T>(DpId datapointId) where T: IDataPoint
        {
            var datapoint = GetDataPointInstance(new DataPointAddress(datapointId));
            if (datapoint != null)
            {
                return DataPointOrTypeException<T>(datapoint);
            }
            throw new NullReferenceException($"Expected Datapoint with ID {datapointId} was null!");
        }

        /// <summary>
        /// Compares exact runtime types, not assignability, so an instance of a subclass of T is
        /// rejected even though a cast would succeed.
        /// </summary>
        private T DataPointOrTypeException<T>(IDataPoint dataPoint)
        {
            if (dataPoint.GetType() == typeof(T))
            {
                return (T)dataPoint;
            }
            throw new InvalidCastException($"Datapoint {dataPoint.Address.Id.ToString()}({(int)dataPoint.Address.Id}) with type {dataPoint.GetType()} doesn't match expected type {typeof(T)}!");
        }

        /// <summary>
        /// Reads a one-element address list and takes the first result. Because datapoint is
        /// assigned before AddOrUpdate runs, a failure while caching still returns the value that
        /// was read.
        /// </summary>
        private IDataPoint ReadSingle(DataPointAddress address)
        {
            IDataPoint datapoint = null;
            try
            {
                // Without definitions the product is treated as not ready, so no read is attempted
                // and null is returned.
                if (DataPointDefinitionsAvailable)
                {
                    datapoint = _bleProduct.Read(new List<DataPointAddress> { address }).FirstOrDefault();
                    if (datapoint != null)
                    {
                        AddOrUpdate(datapoint);
                    }
                }
            }
            catch (ComLib.DataPoint.ParameterException pE)
            {
                _log.DebugException($"1. Failed to read data point {pE.Address}. Status {pE.TransmissionStatus}", pE);
            }
            catch (ComLibException cE)
            {
                _log.DebugException($"2. Failed to read data point {address}. Status {cE.Cause}", cE);
            }
            catch (Exception e)
            {
                _log.DebugException($"3. Failed to read data point {address}. Status {e.Message}", e);
            }

            return datapoint;
        }

        /// <summary>
        /// Reads every instance of a multi-instance data point in one device call. The instance
        /// count comes from the local definition: with NoOfInstances 3 the addresses are (dpId,0),
        /// (dpId,1) and (dpId,2). It returns null when definitions are missing, the id is
        /// undefined, or anything throws.
        /// </summary>
        private List<IDataPoint> ReadAllInstances(DpId dpId)
        {
            IList<IDataPoint> datapoints = null;
            try
            {
                if (DataPointDefinitionsAvailable)
                {
                    var instanceAdressList = new List<DataPointAddress>();
                    int foundIndex = DataPointDefinitionList.FindIndex(def => def.ParameterId == dpId);
                    if (foundIndex >= 0)
                    {
                        var dataPointDefinition = DataPointDefinitionList[foundIndex];
                        for (var i = 0; i < dataPointDefinition.NoOfInstances; i++)
                        {
                            // Convert.ToByte throws OverflowException once i exceeds 255. The
                            // outer catch logs it and the method returns null because datapoints
                            // was never assigned.
                            byte convertedI = Convert.ToByte(i);
                            instanceAdressList.Add(new DataPointAddress(dpId, convertedI));
                        }
                        datapoints = _bleProduct.Read(instanceAdressList);
                        // Every returned instance is cached, so the cached step-value properties
                        // can later find them by instance number.
                        if (datapoints != null && datapoints.Count > 0)
                        {
                            foreach (var datapoint in datapoints)
                            {
                                AddOrUpdate(datapoint);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                _log.DebugException($"Failed to read instances of data point {dpId}. Status {e.Message}", e);
            }

            // Returns a new List built from the product's IList result, or null.
            return datapoints == null ? null : datapoints.ToList();
        }

        /// <summary>
        /// Merges a read or reported data point into the cache. When a matching entry exists only
        /// its Data is replaced, so other holders of that object see the new bytes. Otherwise the
        /// object itself is appended.
        /// </summary>
        private void AddOrUpdate(IDataPoint dataPoint)
        {
            if( dataPoint != null)
            {
                IDataPoint existingDatapoint = null;
                // When the address carries an instance, the match requires both id and instance;
                // without one, the first entry with that id is taken.
                if(dataPoint.Address.Instance != null)
                {
                    existingDatapoint = GetDataPointInstance(dataPoint.Address, Convert.ToByte(dataPoint.Address.Instance));
                } else
                {
                    existingDatapoint = GetDataPointInstance(dataPoint.Address);
                }

                // Hex text is built only for logging. For example, bytes {0x01, 0xAB} become
                // "0x010xab", with no separators between bytes.
                string newDatapointValueString = dataPoint.Data != null ? String.Concat(dataPoint.Data.Select(d => String.Format("0x{0:x2}", d))) : "null";

                if(existingDatapoint != null)
                {
                    _log.Debug("---> " + existingDatapoint.Address.Id.ToString() + ".Data = [" + newDatapointValueString + "]");
                    existingDatapoint.Data = dataPoint.Data;
                } else
                {
                    _log.Debug($"---> Adding Datapoint to list {dataPoint.Address.Id.ToString()} with type {dataPoint.GetType()} and value [{newDatapointValueString}]");
                    
                    lock (dataPointsLock)
                    {
                        ProductDataPoints.Add(dataPoint);
                    }
                }
            }
            else
            {
                _log.Debug("---> Ignoring. Datapoint trying to add was null!");
            }
        }

        /// <summary>
        /// Typed, cache-only lookup used by the getters to decide between returning a value and
        /// queuing a read. It yields default(T), which is null for the data point classes, when
        /// nothing is cached or the runtime type is not exactly T. An instance of -1 means the
        /// match is by id only.
        /// </summary>
        private T GetDataPointInstanceWithType<T>(DpId dpId, int instance = -1)
        {
            T typedDatapoint;
            typedDatapoint = default(T);
            IDataPoint datapoint = GetDataPointInstance(new DataPointAddress(dpId), instance);

            // A null datapoint maps to a null Type, which never equals typeof(T), so a missing
            // entry falls through to the default.
            if ((datapoint == null ? default(Type) : datapoint.GetType()) == typeof(T))
            {
                typedDatapoint = (T)datapoint;
            }

            return typedDatapoint;
        }

        /// <summary>
        /// Linear search of the cache under the lock; the first match wins. The null-conditional
        /// accesses let null entries or addresses be skipped instead of throwing.
        /// </summary>
        private IDataPoint GetDataPointInstance(DataPointAddress address, int instance = -1)
        {
            IDataPoint dataPoint = null;
            lock (dataPointsLock)
            {
                if (ProductDataPoints != null && ProductDataPoints.Count > 0)
                {
                    int foundIndex = -1;
                    // Only non-negative instance numbers filter by instance; the default of -1
                    // matches any instance of the id.
                    if (instance >= 0)
                    {
                        foundIndex = ProductDataPoints.FindIndex(i => i?.Address?.Id == address?.Id && i?.Address?.Instance == instance);
                    }
                    else
                    {
                        foundIndex = ProductDataPoints.FindIndex(i => i?.Address?.Id == address?.Id);
                    }

                    if (foundIndex >= 0)
                    {
                        dataPoint = ProductDataPoints[foundIndex];
                    }
                }
            }

            return dataPoint;
        }

        /// <summary>
        /// Returns a new list with every cached entry for the address id, an empty list when none
        /// match, or null when the cache itself is empty.
        /// </summary>
        private List<IDataPoint> GetAllDataPointInstances(DataPointAddress address)
        {
            List<IDataPoint> dataPoints = null;
            lock (dataPointsLock)
            {
                if (ProductDataPoints != null && ProductDataPoints.Count > 0)
                {
                    dataPoints = ProductDataPoints.FindAll(i => i?.Address?.Id == address?.Id);
                }
            }
            return dataPoints;
        }

        /// <summary>
        /// Runs the read on a thread-pool task and returns at once, so the calling getter returns
        /// its fallback value now and bindings update once the read finishes and raises the given
        /// names.
        /// </summary>
        private void ReadAndNotify(DpId datapointId, string[] variablesToRefresh = null)
        {
            Task.Run(() =>
            {
                ReadByIdAndNotify(datapointId, variablesToRefresh);
            });
        }

        /// <summary>
        /// Synchronous version of ReadAndNotify; it blocks the caller for the duration of the
        /// device read.
        /// </summary>
        private void ReadByIdAndNotify(DpId datapointId, string[] variablesToRefresh)
        {
            var datapoint = ReadSingle(new DataPointAddress(datapointId));

            // Property change notification should be raised only if the datapoint was succesfully read.
            if (datapoint != null && variablesToRefresh != null && variablesToRefresh.Length > 0)
            {
                foreach (var variableName in variablesToRefresh)
                {
                    RaisePropertyChanged(variableName);
                }
            }

            if (datapoint == null)
            {
                _log.Debug($"Reading Datapoint with ID {datapointId.ToString()} from device returned null.");
            }
        }

        /// <summary>
        /// Sends the write on a thread-pool task and returns without waiting for it. Setters
        /// therefore raise their change events before the device has acknowledged the value.
        /// </summary>
        private void Write(IDataPoint dataPoint)
        {
            try
            {
                Task.Run(() =>
                {
                    _bleProduct.Write(new List<IDataPoint> { dataPoint });
                });
            }
            catch
            {
                _log.Debug("---> Failed to write " + dataPoint.Address.Id.ToString() + ".Data = [" + String.Concat(dataPoint.Data.Select(d => String.Format("0x{0:x2} ", d))) + "] to device!");
            }
        }

        #endregion

        #region PropertyChange Notification methods

        /// <summary>
        /// Does nothing until NotificationsMapping exists. The device subscription is made before
        /// the mapping entry is added, so a throwing device call leaves the mapping unchanged.
        /// </summary>
        private void EnableNotification(DpId dpId, NotificationAction notificationAction)
        {
            if (NotificationsMapping != null)
            {
                try
                {
                    // A null product skips the device call, but the mapping entry is still added.
                    _bleProduct?.EnableParameterNotification(new List<DataPointAddress> { new DataPointAddress(dpId) });
                    lock (notificationsLock)
                    {
                        NotificationsMapping.Add(dpId, notificationAction);
                    }
                }
                catch (Exception e)
                {
                    _log.Debug($"EnableNotification for {dpId} failed with error {e.Message}");
                }
            }
        }

        /// <summary>
        /// Only ids that were previously added to the mapping are disabled on the device. The check
        /// and the removal take the lock separately, with the device call between them.
        /// </summary>
        private void DisableNotification(DpId dpId)
        {
            bool registered;
            lock (notificationsLock)
            {
                registered = NotificationsMapping != null && NotificationsMapping.ContainsKey(dpId);
            }
            if (registered)
            {
                try
                {
                    _bleProduct?.DisableParameterNotification(new List<DataPointAddress> { new DataPointAddress(dpId) });
                    lock (notificationsLock)
                    {
                        // The entry is removed only after the device call returns; if that call
                        // throws, the mapping keeps the id.
                        NotificationsMapping.Remove(dpId);
                    }
                }
                catch (Exception e)
                {
                    _log.Debug($"Disable Notification for {dpId} failed with error {e.Message}" );
                }
            } else
            {
                _log.Debug($"DisableNotification for {dpId} failed. " + "NotificationsMapping is null or you did not register for this notification.");
            }
        }

        /// <summary>
        /// Handler for the product's ParameterChanged event. The cache is updated first so the
        /// getters raised below already return the new value.
        /// </summary>
        private void ParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            _log.Debug("--> Param changed notification.");

            if (e.DataPoint != null)
            {
                AddOrUpdate(e.DataPoint);
                NotificationAction notificationAction = null;
                lock (notificationsLock)
                {
                    // Only ids registered through EnableNotification have an action; changes for
                    // other ids are cached but raise nothing.
                    NotificationsMapping.TryGetValue(e.DataPoint.Address.Id, out notificationAction);
                }

                if (notificationAction != null)
                {
                    // Property refresh takes precedence. When VariablesToRefresh is set, the
                    // method returns and any CustomAction is not run.
                    if (notificationAction.VariablesToRefresh != null)
                    {
                        foreach (var variableName in notificationAction.VariablesToRefresh)
                        {
                            RaisePropertyChanged(variableName);
                        }
                        return;
                    }

                    if (notificationAction.CustomAction != null)
                    {
                        // Custom actions from EnableErrorNotifications run on the thread pool, so
                        // they do not block the event thread.
                        Task.Run(notificationAction.CustomAction);
                    }
                }

            }
        }

        #endregion



        /// <summary>
        /// Initialises only when the product exists, is already Ready and this instance is not yet
        /// initialised. After it runs, IsInitialized is true because both the mapping and the
        /// definition copy are non-null.
        /// </summary>
        private void Init(IBleProduct bleProduct)
        {
            if (bleProduct != null && bleProduct.ConnectionState == ConnectionState.Ready && !IsInitialized)
            {
                // ConnectionStateChanged is subscribed only here, so a product that is not Ready
                // at construction leaves this instance without connection-state handling.
                _bleProduct.ConnectionStateChanged += ConnectionStateChanged;
                _bleProduct.ParameterChanged += ParameterChanged;
                NotificationsMapping = new Dictionary<DpId, NotificationAction>();


                this.DataPointDefinitionList = _bleProduct.DataPointDefinitionList.ToList();
            }
        }

        /// <summary>
        /// A Ready transition re-initialises only if the mapping or definitions are still null.
        /// Idle or TearDownLink runs cleanup, which unsubscribes this handler, so cleanup is final
        /// for the instance.
        /// </summary>
        private void ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.NewState == ConnectionState.Ready)
            {
                if (!IsInitialized)
                {
                    NotificationsMapping = new Dictionary<DpId, NotificationAction>();


                    DataPointDefinitionList = _bleProduct.DataPointDefinitionList.ToList();

                    // Only ParameterChanged is added here because this handler is already
                    // subscribed to ConnectionStateChanged.
                    _bleProduct.ParameterChanged += ParameterChanged;
                }
            }
            else if (e.NewState == ConnectionState.Idle || e.NewState == ConnectionState.TearDownLink)
            {
                cleanup();
            }
        }

        /// <summary>
        /// cleanup clears the collections but does not null them, so this stays true after cleanup.
        /// </summary>
        bool IsInitialized => NotificationsMapping != null && DataPointDefinitionList != null;

        /// <summary>
        /// Removes both event subscriptions and empties the definitions, cache and notification
        /// mapping, once per instance. Getters called afterwards find nothing cached, and reads are
        /// skipped only if the product's own definition list is empty.
        /// </summary>
        private void cleanup()
        {
            if (!cleanupComplete)
            {
                _bleProduct.ConnectionStateChanged -= ConnectionStateChanged;
                _bleProduct.ParameterChanged -= ParameterChanged;

                if (DataPointDefinitionList != null) DataPointDefinitionList.Clear();
                if (ProductDataPoints != null)
                {
                    lock (dataPointsLock)
                    {
                        ProductDataPoints.Clear();
                    }
                }

                lock (notificationsLock)
                {
                    if (NotificationsMapping != null) NotificationsMapping.Clear();
                }
                cleanupComplete = true;
            }
        }

        /// <summary>
        /// Checks the product's live definition list, not the local copy. A null product or null
        /// list makes the lifted comparison false.
        /// </summary>
        private bool DataPointDefinitionsAvailable => _bleProduct?.DataPointDefinitionList?.Count > 0;

        /// <summary>
        /// Null or empty input becomes "--", the placeholder the info properties show while values
        /// are missing.
        /// </summary>
        private string StringOrDefault(string input)
        {
            if (string.IsNullOrEmpty(input)) return "--";
            return input;
        }

        /// <summary>
        /// Inclusive range check against the definition. With Min 0 and Max 3, a value of 3 passes
        /// and 4 fails. An undefined id gives false, and an empty definition list throws from
        /// GetDataPointDefinition.
        /// </summary>
        bool ValueForDatapointIsValid(DpId dpId, int value)
        {
            var dataPointDefinition = GetDataPointDefinition(dpId);
            return dataPointDefinition != null && value >= dataPointDefinition.Min && value <= dataPointDefinition.Max;
        }

        /// <summary>
        /// Throws when the definition list is null or empty, for example before connecting or after
        /// cleanup. It returns null only when the list has entries but none for this id.
        /// </summary>
        private IDataPointDefinition GetDataPointDefinition(DpId dataPointId)
        {
            IDataPointDefinition dataPointDefinition = null;
            if (DataPointDefinitionList != null && DataPointDefinitionList.Count > 0)
            {
                int foundIndex = DataPointDefinitionList.FindIndex(i => i.ParameterId == dataPointId);
                if (foundIndex >= 0)
                {
                    dataPointDefinition = DataPointDefinitionList[foundIndex];
                }
            }
            else
            {
                throw new Exception("DatapintDefinition list should not be null. You have to initialize it after connecting to the device.");
            }
            return dataPointDefinition;
        }

        #region ErrorState Features
        /// <summary>
        /// Does a synchronous device read of the error status byte each time it is called. Bit 0 of
        /// the first byte is the flag; a missing or empty value reads as no error.
        /// </summary>
        public bool GetIsFanUnderCurrentError()
        {
            bool isUnderCurrent = false;
            var datapoint = ReadSingle(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS);
            if (datapoint != null && datapoint.Data?.Length >= 1)
            {
                isUnderCurrent = bitIsSet(datapoint.Data[0], bitPosition: 0);
            }
            return isUnderCurrent;
        }


        /// <summary>
        /// Reads the same status data point as the under-current check, using bit 1. A byte of 0x03
        /// sets both flags; 0x02 sets only this one.
        /// </summary>
        public bool GetIsFanOverCurrentError()
        {
            bool isOverCurrent = false;
            var datapoint = ReadSingle(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS);
            if (datapoint != null && datapoint.Data?.Length >= 1)
            {
                isOverCurrent = bitIsSet(datapoint.Data[0], 1);
            }
            return isOverCurrent;
        }

        /// <summary>
        /// Bit 0 of the first byte of the power supply status; false when the read fails or returns
        /// no bytes.
        /// </summary>
        public bool GetIs12VUnderVoltage()
        {
            bool is12VUnderVoltage = false;
            var datapoint = ReadSingle(DpId.DP_POWER_SUPPLY_ERROR_STATUS);
            if (datapoint != null && datapoint.Data?.Length >= 1)
            {
                is12VUnderVoltage = bitIsSet(datapoint.Data[0], 0);
            }
            return is12VUnderVoltage;
        }
        #endregion ErrorState Features



        /// <summary>
        /// Registers a custom action instead of property names, so ParameterChanged runs the action
        /// on the thread pool when the device reports this id. Registration itself happens on a
        /// background task.
        /// </summary>
        public void EnableErrorNotifications(DpId dpId, Action action)
        {
            Task.Run(() =>
            {
                EnableNotification(dpId, new NotificationAction(action));
            });
        }

        /// <summary>
        /// Unregistration also runs on a background task; the caller is not told whether the id was
        /// registered.
        /// </summary>
        public void DisableErrorNotification(DpId dpId)
        {
            Task.Run(() =>
            {
                DisableNotification(dpId);
            });
        }

        /// <summary>
        /// Masks a single bit. With b = 0x05, position 2 gives mask 0x04 and true, while position 1
        /// gives mask 0x02 and false.
        /// </summary>
        bool bitIsSet(byte b, int bitPosition)
        {
            return (b & (1 << bitPosition)) != 0;
        }

        /// <summary>
        /// The read result is discarded and the value is taken from the cache afterwards. If the
        /// read failed and nothing was cached before, GetDataPoint throws NullReferenceException; a
        /// cached object of another type throws InvalidCastException.
        /// </summary>
        public async Task<string> GetDevicePassword()
        {
            await Task.Run(() => ReadSingle(DpId.DP_ACCESS_CODE));
            string devicePassword = GetDataPoint<DataPointString>(DpId.DP_ACCESS_CODE).Value;

            return devicePassword;
        }

        #region Device INFO 

        /// <summary>
        /// Joins series as two hex digits, variant as two decimal digits and number as seven
        /// decimal digits, with no separators. For example, 26, 3 and 1234 give "1A" + "03" +
        /// "0001234" = "1A030001234". A missing part contributes nothing, and all missing gives
        /// "--".
        /// </summary>
        public string ModelNumberString
        {
            // DP_DEVICE_SERIES - DP_DEVICE_VARIANT - DP_DEVICE_NUMBER
            get
            {
                string modelNumber = null;
                var deviceSeries = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_DEVICE_SERIES);
                var deviceVariant = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_DEVICE_VARIANT);
                var deviceNumber = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_DEVICE_NUMBER);

                // The three reads are queued at most once per instance, even if some fail, so a
                // missing part is not retried by later getter calls.
                if (!modelNumberStringRead)
                {
                    if (deviceSeries == null || deviceVariant == null || deviceNumber == null)
                    {
                        _log.Debug("Refreshing $ModelNumberString (DP_DEVICE_SERIES-DP_DEVICE_VARIANT-DP_DEVICE_NUMBER)");
                        ReadAndNotify(DpId.DP_DEVICE_SERIES, new string[] { "ModelNumberString" });
                        ReadAndNotify(DpId.DP_DEVICE_VARIANT, new string[] { "ModelNumberString" });
                        ReadAndNotify(DpId.DP_DEVICE_NUMBER, new string[] { "ModelNumberString" });
                        modelNumberStringRead = true;
                    }
                }

                modelNumber = deviceSeries?.Value.ToString("X2") +
                    deviceVariant?.Value.ToString("00") +
                    deviceNumber?.Value.ToString("0000000");
                modelNumber = StringOrDefault(modelNumber);
                return modelNumber;
            }
        }

        /// <summary>
        /// Blocks the caller for two sequential device reads; each successful read raises
        /// FirmwareVersionShortString.
        /// </summary>
        public void RefreshDeviceFirmwareRsTs()
        {
            ReadByIdAndNotify(DpId.DP_FW_RS_VERSION, new string[] { "FirmwareVersionShortString" });
            ReadByIdAndNotify(DpId.DP_FW_TS_VERSION, new string[] { "FirmwareVersionShortString" });
        }

        /// <summary>
        /// Shows the RS string and the TS number joined by a dot, for example "1.2" and 7 giving
        /// "1.2.7". A missing part becomes "--", as in "--.7", and null is returned only when both
        /// parts are missing.
        /// </summary>
        public string FirmwareVersionShortString
        {
            get
            {
                var dp1 = GetDataPointInstanceWithType<DataPointString>(DpId.DP_FW_RS_VERSION);
                var dp2 = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_FW_TS_VERSION);

                if (!shortFirmwareVersionSringRead)
                {
                    if (dp1 == null || dp2 == null)
                    {
                        _log.Debug("Refreshing $FirmwareVersionShortString (DP_FW_RS_VERSION.DP_FW_TS_VERSION)");
                        ReadAndNotify(DpId.DP_FW_RS_VERSION, new string[] { "FirmwareVersionShortString" });
                        ReadAndNotify(DpId.DP_FW_TS_VERSION, new string[] { "FirmwareVersionShortString" });
                        shortFirmwareVersionSringRead = true;
                    }
                }

                if (dp1 != null || dp2 != null)
                {
                    // The trailing-NUL trim runs after StringOrDefault, so a value made only of
                    // NUL characters yields an empty RS part rather than "--".
                    string firmwareRs = StringOrDefault(dp1?.Value).Trim('\0');
                    string firmwareTs = StringOrDefault(dp2?.Value.ToString());
                    return firmwareRs + "." + firmwareTs;
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike the model and firmware strings, this has no one-time flag, so every getter call
        /// made while the value is uncached queues another read.
        /// </summary>
        public string PCBSerialNumber
        {
            get
            {
                string serialNumber = null;
                var pcb = GetDataPointInstanceWithType<DataPointString>(DpId.DP_PCB_SERIAL_NUMBER);
                if (pcb == null)
                {
                    _log.Debug("Refreshing $PCBSerialNumber (DP_PCB_SERIAL_NUMBER)");
                    ReadAndNotify(DpId.DP_PCB_SERIAL_NUMBER, new string[] { "PCBSerialNumber" });
                }

                serialNumber = pcb?.Value?.Trim();
                serialNumber = StringOrDefault(serialNumber);
                return serialNumber;
            }
        }

        /// <summary>
        /// Joins the trimmed SAP number and hardware RS version, for example "12345 " and "03"
        /// giving "12345 RS03". Because " RS" is always included, the result is never empty and
        /// StringOrDefault never returns "--"; with both parts missing it is " RS".
        /// </summary>
        public string ArticleNumber
        {
            get
            {
                string articleNumber = null;
                var dp1 = GetDataPointInstanceWithType<DataPointString>(DpId.DP_DEVICE_SAP_NUMBER);
                var dp2 = GetDataPointInstanceWithType<DataPointString>(DpId.DP_HW_RS_VERSION);
                if (dp1 == null || dp2 == null)
                {
                    _log.Debug("Refreshing $ArticleNumber (DP_DEVICE_SAP_NUMBER DP_HW_RS_VERSION)");
                    ReadAndNotify(DpId.DP_DEVICE_SAP_NUMBER, new string[] { "ArticleNumber" });
                    ReadAndNotify(DpId.DP_HW_RS_VERSION, new string[] { "ArticleNumber" });
                }

                articleNumber = dp1?.Value?.Trim() + " RS" + dp2?.Value?.Trim();
                articleNumber = StringOrDefault(articleNumber);
                return articleNumber;
            }
        }

        /// <summary>
        /// Returns the cached name string untrimmed, or "--" while it is missing or empty.
        /// </summary>
        public string ProductName
        {
            get
            {
                string productName = null;
                var dp = GetDataPointInstanceWithType<DataPointString>(DpId.DP_NAME);
                if (dp == null)
                {
                    _log.Debug("Refreshing $ProductName (DP_NAME)");
                    ReadAndNotify(DpId.DP_NAME, new string[] { "ProductName" });
                }

                productName = dp?.Value;
                productName = StringOrDefault(productName);
                return productName;
            }
        }

        /// <summary>
        /// Formats the cached timestamp with the "d" format string under the current culture; "--"
        /// while it is not cached.
        /// </summary>
        public string ProductionDateString
        {
            get
            {
                string productionDate = null;
                var dp = GetDataPointInstanceWithType<DataPointTimestampUtc>(DpId.DP_DEVICE_PRODUCTION_DATE);
                if (dp == null)
                {
                    _log.Debug("Refreshing $ProductionDateString (DP_DEVICE_PRODUCTION_DATE)");
                    ReadAndNotify(DpId.DP_DEVICE_PRODUCTION_DATE, new string[] { "ProductionDateString" });
                }

                productionDate = dp?.Value.ToString("d");
                productionDate = StringOrDefault(productionDate);
                return productionDate;
            }
        }

        #endregion Device INFO



        #region Filter Usage
        /// <summary>
        /// Only raises change events and does not read from the device. Bound views re-run the
        /// getters, which use the cache and queue a read only if the value is missing.
        /// </summary>
        public void RefreshFilterUsage()
        {
            RaisePropertyChanged(nameof(FilterUsage));
            RaisePropertyChanged(nameof(FilterUsageString));
        }

        /// <summary>
        /// Returns 0 while uncached, which FilterUsageString shows as the unknown state. The
        /// refresh raises both names because the text depends on this value.
        /// </summary>
        public int FilterUsage
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FilterUsage (DP_ODOUR_EXTRACTION_FILTER_USAGE)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, new string[] { "FilterUsage", "FilterUsageString" });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
        }

        /// <summary>
        /// Converts Filter Usage value into a string from Loca file.
        /// It converts according to spec below.
        ///EnumValue = 0 “UNKNOWN”
        ///EnumValue = 1 “NEW”
        ///EnumValue = 2 und 3 “GOOD”
        ///EnumValue > 3 “PLEASE EXCHANGE”
        /// </summary>
        public string FilterUsageString
        {
            // Calls FilterUsage, so reading the text can also queue the background read. For
            // example, a usage of 2 gives the "_key_filter_state" text, ": " and the "_key_good"
            // text.
            get
            {
                string filterState = _loca["_key_unknown"].Value;
                var filterUsage = FilterUsage;
                if (filterUsage == 1)
                {
                    filterState = _loca["_key_new"].Value;
                }
                else if (filterUsage >= 2 && filterUsage <= 3)
                {
                    filterState = _loca["_key_good"].Value;
                }
                else if (filterUsage > 3)
                {
                    filterState = _loca["_key_exchange"].Value;
                }
                return _loca["_key_filter_state"].Value + ": " + filterState;
            }
        }

        /// <summary>
        /// Builds a command from the definition of the filter change id and sends it through the
        /// asynchronous Write. GetDataPointDefinition throws if definitions are not loaded, and the
        /// device not having this id is only logged.
        /// </summary>
        public void ResetFilterUsage()
        {
            var dataPointDefinition = GetDataPointDefinition(DpId.DP_ODOUR_EXTRACTION_FILTER_CHANGE);
            if (dataPointDefinition != null)
            {
                var filterUsageReset = new DataPointCommand(dataPointDefinition);
                Write(filterUsageReset);
            }
            else
            {
                _log.Debug("ResetFilterUsage definition data point not found. Device not suporting this action!" );
            }
        }

        /// <summary>
        /// Enabling registers both the numeric and text names, so a reported change refreshes both
        /// bindings. Both directions run on background tasks.
        /// </summary>
        public void ToggleFilterUsageNotification(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, new NotificationAction(new string[] { nameof(FilterUsage), nameof(FilterUsageString) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE);
                });
            }
        }
        #endregion

        #region OdourEctration

        #region OdourExtractionMode
        /// <summary>
        /// Translates the current mode to a localised label; any value outside the three cases
        /// returns null.
        /// </summary>
        public LocalizableString OdourExtractionModeLocaString
        {
            get
            {
                LocalizableString locaString = null;
                switch (OdourExtractionMode)
                {
                    case OnOffAuto.On:
                        locaString = _loca["_key_on"];
                        break;
                    case OnOffAuto.Off:
                        locaString = _loca["_key_off"];
                        break;
                    case OnOffAuto.Auto:
                        locaString = _loca["_key_auto"];
                        break;
                }
                return locaString;
            }
        }

        /// <summary>
        /// Falls back to Off while uncached. The setter changes the cached object in place before
        /// writing it, so getters return the new value before the device confirms it, and it throws
        /// if the mode has not been cached yet.
        /// </summary>
        public OnOffAuto OdourExtractionMode
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOffAuto>(DpId.DP_ODOUR_EXTRACTION_MODE);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OdourExtractionMode (DP_ODOUR_EXTRACTION_MODE)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_MODE, new string[] { nameof(OdourExtractionMode), nameof(OdourExtractionModeLocaString) });
                }
                return datapoint != null ? datapoint.Value : OnOffAuto.Off;
            }
            set
            {
                DataPointOnOffAuto datapoint = GetDataPoint<DataPointOnOffAuto>(DpId.DP_ODOUR_EXTRACTION_MODE);
                datapoint.Value = value;
                Write(datapoint);
                RaisePropertyChanged("OdourExtractionMode");
                RaisePropertyChanged(nameof(OdourExtractionModeLocaString));
                // IsFanOn is raised as well, although it is computed from fan speed and error
                // bits, not from the mode.
                RaisePropertyChanged("IsFanOn");
            }
        }
        #endregion OdourExtractionMode

        #region FanSpeedPercent

        /// <summary>
        /// Enabling maps the fan data point to IsFanOn and FanSpeedPercent, so device reports
        /// refresh both.
        /// </summary>
        public void ToggleFanSpeedPercentNotification(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_ODOUR_EXTRACTION_FAN, new NotificationAction(new string[] { nameof(IsFanOn), nameof(FanSpeedPercent) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_ODOUR_EXTRACTION_FAN);
                });
            }
        }

        /// <summary>
        /// Each evaluation does two synchronous device reads of the error status, one per error
        /// check. For example, speed 40 with status byte 0x00 gives true, while byte 0x02 gives
        /// false.
        /// </summary>
        public bool IsFanOn => FanSpeedPercent > 0 && !GetIsFanOverCurrentError() && !GetIsFanUnderCurrentError();


        /// <summary>
        /// The cached object is looked up as DataPointPercent and its Value is read through
        /// DataPointNumber; 0 while uncached.
        /// </summary>
        public uint FanSpeedPercent
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointPercent>(DpId.DP_ODOUR_EXTRACTION_FAN);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FanSpeedPercent (DP_ODOUR_EXTRACTION_FAN)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_FAN, new string[] { nameof(FanSpeedPercent), nameof(IsFanOn) });
                }
                return datapoint != null ? ((DataPointNumber)datapoint).Value : 0;
            }
        }
        #endregion FanSpeedPercent

        #region FanPower

        /// <summary>
        /// The setter accepts only values inside the definition range and stores them as a byte.
        /// Out-of-range values are dropped with no write and no change event; with Max 4, setting 5
        /// does nothing.
        /// </summary>
        public int FanSpeed
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_POWER);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FanSpeed (DP_ODOUR_EXTRACTION_POWER)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_POWER, new string[] { nameof(FanSpeed) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                // Validation throws rather than returning false when no definitions are loaded.
                if (ValueForDatapointIsValid(DpId.DP_ODOUR_EXTRACTION_POWER, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_POWER);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(FanSpeed));
                }
            }
        }

        #endregion FanPower

        #region FanSensorSensitivity
        
        /// <summary>
        /// Same validate, mutate, write and notify pattern as FanSpeed; the setter throws from
        /// GetDataPoint if the value has not been cached yet.
        /// </summary>
        public int FanSensorSensitivity
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FanSensorSensitivity (DP_ODOUR_EXTRACTION_SENSOR_SENS)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, new string[] { nameof(FanSensorSensitivity) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(FanSensorSensitivity));
                }
            }
        }

        #endregion FanSensorSensitivity

        #region FanSensorDistance

        /// <summary>
        /// Same pattern as FanSensorSensitivity, applied to the sensor distance data point.
        /// </summary>
        public int FanSensorDistance
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FanSensorDistance (DP_ODOUR_EXTRACTION_SENSOR_DIST)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, new string[] { nameof(FanSensorDistance) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {

                if (ValueForDatapointIsValid(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(FanSensorDistance));
                }
            }
        }

        #endregion FanSensorDistance

        #region OdourExtractionSensorMove

        /// <summary>
        /// Read-only. It is true only when the value is cached and On, so it reads false while a
        /// read is pending.
        /// </summary>
        public bool IsFanExtractionSensorMove
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOff>(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $IsFanExtractionSensorMove (DP_ODOUR_EXTRACTION_SENSOR_MOVE)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE, new string[] { nameof(IsFanExtractionSensorMove) });
                }
                return datapoint != null && datapoint.Value == OnOff.On;
            }
        }

        #region PropertyChange Notification
        /// <summary>
        /// Enabling refreshes IsFanExtractionSensorMove whenever the device reports a change; both
        /// directions run on background tasks.
        /// </summary>
        public void ToggleFanExtractionSensorMoveNotifications(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE, new NotificationAction(new string[] { nameof(IsFanExtractionSensorMove) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE);
                });
            }
        }
        #endregion PropertyChange Notification

        #endregion OdourExtractionSensorMove

        #region FanFollowUpTime
        /// <summary>
        /// The getter and setter raise FanFollowUpTimeText as well, because that text is looked up
        /// from this value.
        /// </summary>
        public int FanFollowUpTime
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $FanFollowUpTime (DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, new string[] { nameof(FanFollowUpTime),nameof(FanFollowUpTimeText) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(FanFollowUpTime));
                    RaisePropertyChanged(nameof(FanFollowUpTimeText));
                }
            }
        }

        /// <summary>
        /// Searches the trailing duration items for the one whose CValue equals the current
        /// follow-up time. The predicate reads FanFollowUpTime once per item, so while the value is
        /// uncached each comparison can queue another read. It returns null when no item matches.
        /// </summary>
        public MultiLocaString FanFollowUpTimeText
        {
            get
            {
                MultiLocaString multiLocaString = null;
                var availableTrailingTimes = Models.Fan.TrailingDurationItem.GetAvailableTrailingDurationItems(_loca); 
                var foundItem = availableTrailingTimes.Find(obj => obj.CValue == FanFollowUpTime);
                if(foundItem != null)
                {
                    multiLocaString = foundItem.Text;
                }
               
                return multiLocaString;
            }
        }
        #endregion FanFollowUpTime

        #region Odour Extraction Sensitivity Options
        /// <summary>
        /// The setter raises only its own name; the bool wrapper below raises
        /// IsOdourExtractionAmbientDependent itself. The getter's refresh raises both names.
        /// </summary>
        public OnOff OdourExtractionAmbientDependent
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOff>(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OdourExtractionAmbientDependent (DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT, new string[] { nameof(OdourExtractionAmbientDependent), nameof(IsOdourExtractionAmbientDependent) });
                }
                return datapoint != null ? datapoint.Value : OnOff.Off;
            }
            set
            {
                DataPointOnOff datapoint = GetDataPoint<DataPointOnOff>(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT);
                datapoint.Value = value;
                Write(datapoint);
                RaisePropertyChanged(nameof(OdourExtractionAmbientDependent));
            }
        }

        /// <summary>
        /// Boolean view of the OnOff value; setting it goes through the OnOff setter, including its
        /// write and its exception when the value is uncached.
        /// </summary>
        public bool IsOdourExtractionAmbientDependent
        {
            get => OdourExtractionAmbientDependent == OnOff.On;
            set
            {
                OdourExtractionAmbientDependent = value ? OnOff.On : OnOff.Off;
                RaisePropertyChanged(nameof(IsOdourExtractionAmbientDependent));
            }
        }

        /// <summary>
        /// Validated against the definition range before writing, like the other enum setters.
        /// </summary>
        public int OdourExtractionAmbientThreshold
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OdourExtractionAmbientThreshold (DP_ODOUR_EXTRACTION_AMBIENT_SENS)");
                    ReadAndNotify(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS, new string[] { nameof(OdourExtractionAmbientThreshold) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OdourExtractionAmbientThreshold));
                }
            }
        }

        /// <summary>
        /// OdourExtractionAmbientSensStepValues is a spec name for reading the value ranges for that property.
        /// </summary>
        /// <returns>list of setpvalues for OdourExtractionAmbientSens property</returns>
        public List<int> ReadOdourExtractionAmbientSensStepValues()
        {
            // Reads every instance from the device, which also fills the cache for the cached
            // variant below. Each result is cast to DataPointNumber, so a different type throws.
            // Values are sorted ascending, for example 30, 10, 20 giving [10, 20, 30]. Returns
            // null when nothing was read.
            List<int> foundSensitivityValues = null;
            if (DataPointDefinitionsAvailable)
            {
                var dataPoints = ReadAllInstances(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS_STEPS);
                if (dataPoints != null && dataPoints.Count > 0)
                {
                    foundSensitivityValues = new List<int>();
                    foreach (var datapoint in dataPoints)
                    {
                        DataPointNumber dataPointNumber = (DataPointNumber)datapoint;
                        foundSensitivityValues.Add((int)dataPointNumber.Value);
                    }
                    foundSensitivityValues.Sort();
                }
            }
            return foundSensitivityValues;
        }

        /// <summary>
        /// Cache-only counterpart that never contacts the device and returns an empty list instead
        /// of null. It looks up each instance by number and skips missing ones: with NoOfInstances
        /// 3 and only instances 0 and 2 cached, two sorted values are returned.
        /// </summary>
        public List<int> OdourExtractionCachedAmbientSensStepValues
        {
            get
            {
                List<int> foundSensitivityValues = new List<int>();
                if (DataPointDefinitionsAvailable)
                {
                    int foundIndex = DataPointDefinitionList.FindIndex(def => def.ParameterId == DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS_STEPS);
                    if (foundIndex >= 0)
                    {
                        foundSensitivityValues = new List<int>();
                        var dataPointDefinition = DataPointDefinitionList[foundIndex];
                        for (var i = 0; i < dataPointDefinition.NoOfInstances; i++)
                        {
                            var dataPoint = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS_STEPS, instance: i);
                            if (dataPoint != null)
                            {
                                foundSensitivityValues.Add((int)dataPoint.Value);
                            }
                        }
                        foundSensitivityValues.Sort();
                    }
                }
                return foundSensitivityValues;
            }
        }
        #endregion Odour Extraction Sensitivity Options

        #endregion OdourEctration

        #region OrientationLight

        #region OrientationLightMode

        /// <summary>
        /// Same mapping as OdourExtractionModeLocaString, applied to the orientation light mode;
        /// unmatched values give null.
        /// </summary>
        public LocalizableString OrientationLightModeLocaString
        {
            get
            {
                LocalizableString locaString = null;
                switch (OrientationLightMode)
                {
                    case OnOffAuto.On:
                        locaString = _loca["_key_on"];
                        break;
                    case OnOffAuto.Off:
                        locaString = _loca["_key_off"];
                        break;
                    case OnOffAuto.Auto:
                        locaString = _loca["_key_auto"];
                        break;
                }
                return locaString;
            }
        }

        /// <summary>
        /// Falls back to Off while uncached. The setter throws if the mode is not cached yet and
        /// updates the cached object before the asynchronous write.
        /// </summary>
        public OnOffAuto OrientationLightMode
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOffAuto>(DpId.DP_ORIENTATION_LIGHT_MODE);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightMode(DP_ORIENTATION_LIGHT_MODE)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_MODE, new string[] { nameof(OrientationLightMode), nameof(OrientationLightModeLocaString) });
                }

                return datapoint != null ? datapoint.Value : OnOffAuto.Off;
            }
            set
            {
                DataPointOnOffAuto datapoint = GetDataPoint<DataPointOnOffAuto>(DpId.DP_ORIENTATION_LIGHT_MODE);
                datapoint.Value = value;
                Write(datapoint);
                RaisePropertyChanged(nameof(OrientationLightMode));
                RaisePropertyChanged(nameof(OrientationLightModeLocaString));
            }
        }
        #endregion OrientationLightMode

        #region OrientationLightLED

        /// <summary>
        /// Enabling maps the LED data point to IsOrientationLightOn and
        /// OrientationLightIntensityPercent, so device reports refresh both.
        /// </summary>
        public void ToggleOrientationLightIntensityNotification(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_ORIENTATION_LIGHT_LED, new NotificationAction(new string[] { nameof(IsOrientationLightOn), nameof(OrientationLightIntensityPercent) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_ORIENTATION_LIGHT_LED);
                });
            }
        }
        /// <summary>
        /// Unlike IsFanOn, this checks no error status and does no device read of its own; any
        /// non-zero cached percentage counts as on.
        /// </summary>
        public bool IsOrientationLightOn => OrientationLightIntensityPercent != 0;

        /// <summary>
        /// Reads the LED percentage through DataPointNumber as the fan speed does; 0 while
        /// uncached, which also makes IsOrientationLightOn false.
        /// </summary>
        public uint OrientationLightIntensityPercent
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointPercent>(DpId.DP_ORIENTATION_LIGHT_LED);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightIntensityPercent (DP_ORIENTATION_LIGHT_LED)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_LED, new string[] { nameof(OrientationLightIntensityPercent), nameof(IsOrientationLightOn) });
                }
                return datapoint != null ? ((DataPointNumber)datapoint).Value : 0;
            }
        }
        #endregion OrientationLightLED

        #region OrientationLightIntensity

        /// <summary>
        /// Enum-backed intensity setting. The setter keeps values within the definition range and
        /// ignores others without notice.
        /// </summary>
        public int OrientationLightIntensity
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_INTENSITY);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightIntensity (DP_ORIENTATION_LIGHT_INTENSITY)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_INTENSITY, new string[] { nameof(OrientationLightIntensity) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ORIENTATION_LIGHT_INTENSITY, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_INTENSITY);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OrientationLightIntensity));
                }
            }
        }
        #endregion OrientationLightIntensity

        #region OrientationLightSensorSensitivity

        /// <summary>
        /// Same validate and write pattern for the orientation light sensor sensitivity.
        /// </summary>
        public int OrientationLightSensorSensitivity
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightSensorSensitivity (DP_ORIENTATION_LIGHT_SENSOR_SENS)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, new string[] { nameof(OrientationLightSensorSensitivity) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OrientationLightSensorSensitivity));
                }
            }
        }
        #endregion OrientationLightSensorSensitivity

        #region OrientationLightSensorDistance

        /// <summary>
        /// Same validate and write pattern for the orientation light sensor distance.
        /// </summary>
        public int OrientationLightSensorDistance
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightSensorDistance (DP_ORIENTATION_LIGHT_SENSOR_DIST)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, new string[] { nameof(OrientationLightSensorDistance) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OrientationLightSensorDistance));
                }
            }
        }
        #endregion OrientationLightSensorDistance

        #region OrientationLightSensorMove

        /// <summary>
        /// True only when the cached value is On; false while uncached or while a read is pending.
        /// </summary>
        public bool IsOrientationLightSensorMove
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOff>(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $IsOrientationLightSensorMove (DP_ORIENTATION_LIGHT_SENSOR_MOVE)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE, new string[] { nameof(IsOrientationLightSensorMove) });
                }
                return datapoint != null && datapoint.Value == OnOff.On;
            }
        }

        #region PropertyChange Notification
        /// <summary>
        /// Registers or removes the device notification for the sensor move flag on a background
        /// task.
        /// </summary>
        public void ToggleOrientationLightSensorMoveNotifications(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE, new NotificationAction(new string[] { nameof(IsOrientationLightSensorMove) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE);
                });
            }
        }
        #endregion PropertyChange Notification

        #endregion OrientationLightSensorMove

        #region OrientationLightFollowUpTIme
        /// <summary>
        /// Its refresh, its setter and its notifications also raise
        /// OrientationLightFollowUpTimeText, which depends on this value.
        /// </summary>
        public int OrientationLightFollowUpTime
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightFollowUpTime (DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, new string[] { nameof(OrientationLightFollowUpTime), nameof(OrientationLightFollowUpTimeText) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OrientationLightFollowUpTime));
                    RaisePropertyChanged(nameof(OrientationLightFollowUpTimeText));
                }
            }
        }
        /// <summary>
        /// Looks up the afterglow period whose CValue equals the current follow-up time, reading
        /// that value once per item; null when none matches.
        /// </summary>
        public MultiLocaString OrientationLightFollowUpTimeText
        {
            get
            {
                MultiLocaString multiLocaString = null;
                var availableAfterglowPeriods = Models.Light.AfterglowPeriodItem.GetAvailableAfterglowPeriodItems(_loca);
                var foundItem = availableAfterglowPeriods.Find(obj => obj.CValue == OrientationLightFollowUpTime);
                if (foundItem != null)
                {
                    multiLocaString = foundItem.Text;
                }
                return multiLocaString;
            }
        }
        #endregion OrientationLightFollowUpTime

        #region OrientationLightSensitivity

        /// <summary>
        /// The setter raises only its own name; IsOrientationLightSensitive is raised by its
        /// wrapper setter and by this getter's refresh.
        /// </summary>
        public OnOff OrientationLightAmbientDependent
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointOnOff>(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightAmbientDependent (DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT, new string[] { nameof(OrientationLightAmbientDependent), nameof(IsOrientationLightSensitive) });
                }
                return datapoint != null ? datapoint.Value : OnOff.Off;
            }
            set
            {
                DataPointOnOff datapoint = GetDataPoint<DataPointOnOff>(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT);
                datapoint.Value = value;
                Write(datapoint);
                RaisePropertyChanged(nameof(OrientationLightAmbientDependent));

            }
        }

        /// <summary>
        /// Boolean wrapper that maps true to On and false to Off through the OnOff setter.
        /// </summary>
        public bool IsOrientationLightSensitive
        {
            get => OrientationLightAmbientDependent == OnOff.On;
            set
            {
                OrientationLightAmbientDependent = value ? OnOff.On : OnOff.Off;
                RaisePropertyChanged(nameof(IsOrientationLightSensitive));
            }
        }

        /// <summary>
        /// Range-checked like the odour extraction threshold; invalid values are ignored.
        /// </summary>
        public int OrientationLightAmbientThreshold
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $OrientationLightAmbientThreshold (DP_ORIENTATION_LIGHT_AMBIENT_SENS)");
                    ReadAndNotify(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS, new string[] { nameof(OrientationLightAmbientThreshold) });
                }
                return datapoint != null ? datapoint.Value : 0;
            }
            set
            {
                if (ValueForDatapointIsValid(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS, value))
                {
                    DataPointEnum datapoint = GetDataPoint<DataPointEnum>(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS);
                    datapoint.Value = (byte)value;
                    Write(datapoint);
                    RaisePropertyChanged(nameof(OrientationLightAmbientThreshold));
                }
            }
        }

        /// <summary>
        /// OrientationLightAmbientSensStepValues is a spec name for reading the value ranges for that property.
        /// Raw values are sorted. Availability checked before running the read
        /// </summary>
        /// <returns>list of setpvalues for OrientationLightAmbientSens property</returns>
        public List<int> ReadOrientationLightAmbientSensStepValues()
        {
            // Device read of all step instances, cast to DataPointNumber and sorted ascending;
            // null when nothing could be read.
            List<int> foundSensitivityValues = null;
            if (DataPointDefinitionsAvailable)
            {
                var dataPoints = ReadAllInstances(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS_STEPS);
                if (dataPoints != null && dataPoints.Count > 0)
                {
                    foundSensitivityValues = new List<int>();
                    foreach (var datapoint in dataPoints)
                    {
                        DataPointNumber dataPointNumber = (DataPointNumber)datapoint;
                        foundSensitivityValues.Add((int)dataPointNumber.Value);
                    }
                    foundSensitivityValues.Sort();
                }
            }
            return foundSensitivityValues;
        }

        /// <summary>
        /// Cache-only step values, empty rather than null when definitions or instances are
        /// missing; only instances already in the cache appear.
        /// </summary>
        public List<int> OrientationLightCachedAmbientSensStepValues
        {
            get
            {
                List<int> foundSensitivityValues = new List<int>();
                if (DataPointDefinitionsAvailable)
                {
                    int foundIndex = DataPointDefinitionList.FindIndex(def => def.ParameterId == DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS_STEPS);
                    if (foundIndex >= 0)
                    {
                        foundSensitivityValues = new List<int>();
                        var dataPointDefinition = DataPointDefinitionList[foundIndex];
                        for (var i = 0; i < dataPointDefinition.NoOfInstances; i++)
                        {
                            var dataPoint = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS_STEPS, instance: i);
                            if (dataPoint != null)
                            {
                                foundSensitivityValues.Add((int)dataPoint.Value);
                            }
                        }
                        foundSensitivityValues.Sort();
                    }
                }
                return foundSensitivityValues;
            }
        }
        #endregion OrientationLightSensitivity

        #endregion OrientationLight




        #region AmbientLight

        /// <summary>
        /// Read-only light status, converted to int from the cached number; 0 while uncached.
        /// </summary>
        public int AmbientLightStatus
        {
            get
            {
                var datapoint = GetDataPointInstanceWithType<DataPointNumber>(DpId.DP_AMBIENT_LIGHT_STATUS);
                if (datapoint == null)
                {
                    _log.Debug("Refreshing $AmbientLightStatus (DP_AMBIENT_LIGHT_STATUS)");
                    ReadAndNotify(DpId.DP_AMBIENT_LIGHT_STATUS, new string[] { nameof(AmbientLightStatus) });
                }
                return datapoint != null ? (int)datapoint.Value : 0;
            }
        }

        /// <summary>
        /// Enabling makes device reports of the ambient light status refresh AmbientLightStatus;
        /// both directions run on background tasks.
        /// </summary>
        public void ToggleAmbientLightNotifications(bool isEnabled)
        {
            if (isEnabled)
            {
                Task.Run(() =>
                {
                    EnableNotification(DpId.DP_AMBIENT_LIGHT_STATUS, new NotificationAction(new string[] { nameof(AmbientLightStatus) }));
                });
            }
            else
            {
                Task.Run(() =>
                {
                    DisableNotification(DpId.DP_AMBIENT_LIGHT_STATUS);
                });
            }
        }

        #endregion AmbientLight
    }
}
