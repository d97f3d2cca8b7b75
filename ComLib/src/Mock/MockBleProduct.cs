/*
 * Simulates a BLE product entirely in memory, with no radio involved. Data points are enabled from
 * a static definition table into DataMemory, and Read, Write, the notification switches and Unlock
 * act on that list after fixed blocking delays. SetValue calls raise ParameterChanged for
 * addresses whose notification was enabled, while Write instead calls the action registered for
 * that address through RegisterForDatapointChange. Connecting, tearing down and firmware updates
 * are timed sequences of state changes and progress events. A background task started in the
 * constructor publishes a random RSSI every half second. Protected points can be written only
 * after Unlock, and Teardown locks them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ComLib.DataPoint;
using ComLib.EventStorage;
using Geberit.OTA.Library;
using System.Threading;

namespace ComLib.Mock
{
    public class MockBleProduct : IBleProduct
    {
        /// <summary>
        /// Get-only, so the list object itself stays fixed; AddEventStorageStatisticMock is the
        /// only member here that appends to it.
        /// </summary>
        public IList<EventStorage.IEventStorage> EventStorageList { get; }

        /// <summary>
        /// Each event starts with an empty delegate, so the members below can raise it without a
        /// null check even when nothing has subscribed.
        /// </summary>
        public event EventHandler<OtaProgressEventArgs> OtaProgress = delegate { };
        public event EventHandler<OtaCompletedEventArgs> OtaCompleted = delegate { };

        private static Talralor.DotNETLibrary.Log.ILog Log = Talralor.DotNETLibrary.Log.LogManager.GetLogger(typeof(MockBleProduct));

        public string Name { get; set; }

        public string Uuid { get; set; }

        public byte DeviceSeries { get; set; }

        public byte DeviceVariant { get; set; }

        public int DeviceNumber { get; set; }

        public uint? DeviceUniqueId { get; set; }

        public AdvertisingFlags Flags { get; set; }

        public byte SensorState { get; }

        private int rssi;
        /// <summary>
        /// The setter is private and only the constructor's background loop assigns it. Each
        /// assignment raises RssiUpdated, even when the new value equals the old one.
        /// </summary>
        public int Rssi 
        { 
            get
            {
                return rssi;
            }
            private set
            {
                rssi = value;
                RssiUpdated(this, new RssiUpdatedEventArgs(rssi));
            }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged = delegate { };

        public event EventHandler<RssiUpdatedEventArgs> RssiUpdated = delegate { };

        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged = delegate { };

        public event EventHandler<AdvertisingFlagsChangedEventArgs> AdvertisingFlagsChanged = delegate { };
        
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };

        /// <summary>
        /// While true, Write, Read, EnableParameterNotification, DisableParameterNotification and
        /// Unlock all throw before doing anything. Establish and Teardown are not checked. Only a
        /// successful UpdateAsync sets it back to false.
        /// </summary>
        public bool IsInRecoveryMode { get; set; }

        /// <summary>
        /// Static, so the definition table is built once per type and shared by every instance;
        /// EnableDataPointWithAction searches it by id and version.
        /// </summary>
        private static readonly List<DataPointDefinitionMock> DataPointDefinitions = DataPointMockDefinitions.Get();
        private ConnectionState connectionState;
        /// <summary>
        /// Every assignment through the private setter raises ConnectionStateChanged with the old
        /// and new state, even if they are equal. The constructor writes the field directly, so the
        /// initial Idle raises no event.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                return this.connectionState;
            }
            private set
            {
                var oldValue = connectionState;
                connectionState = value;
                ConnectionStateChanged(this, new ConnectionStateChangedEventArgs(oldValue, connectionState));
            }
        }

        /// <summary>
        /// Holds the definitions that have been enabled. EnableDataPointWithAction uses it to
        /// reject enabling the same definition twice.
        /// </summary>
        public IList<IDataPointDefinition> DataPointDefinitionList { get; set; }
        /// <summary>
        /// One entry per enabled instance, in the order they were enabled. Every lookup scans it
        /// with FirstOrDefault, so the first matching entry wins.
        /// </summary>
        public IList<DataPoint.IDataPoint> DataMemory;

        /// <summary>
        /// Used as a set of addresses that currently raise ParameterChanged. Both this list and
        /// SetParameterChangedIfNotificationEnabled guard it by locking on the list itself.
        /// </summary>
        IList<DataPointAddress> EnabledNotifications;
        /// <summary>
        /// Maps an address to the single action Write calls after storing new data there.
        /// Dictionary.Add throws on a second registration for the same key.
        /// </summary>
        Dictionary<DataPointAddress, Action<IDataPoint>> DataPointChangeRegistrationDirectory;

        /// <summary>
        /// Gates writes to protected points. Unlock sets it and Teardown clears it.
        /// </summary>
        bool isUnlocked;
        public MockBleProduct()
        {
            this.isUnlocked = false;
            connectionState = ComLib.ConnectionState.Idle;
            DataPointDefinitionList = new List<IDataPointDefinition>();
            EventStorageList = new List<EventStorage.IEventStorage>();
            DataMemory = new List<IDataPoint>();
            DataPointChangeRegistrationDirectory = new Dictionary<DataPointAddress, Action<IDataPoint>>();
            EnabledNotifications = new List<DataPointAddress>();
            // Runs on a dedicated long-running task. The loop has no exit condition, so RSSI
            // updates keep arriving every 500 ms for as long as the process lives, whatever the
            // connection state is.
            Task.Factory.StartNew(() =>
            {
                Random random = new Random();
                while (true)
                {
                    Task.Delay(500).Wait();
                    // Random.Next excludes the upper bound, so values range from -100 through -41.
                    this.Rssi = random.Next(-100, -40);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Wraps the blocking method in Task.Run. The delays then run on a pool thread, and any
        /// exception reaches the caller through the returned task.
        /// </summary>
        public Task EstablishAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Establish(token));
        }



        /// <summary>
        /// Steps through four states with pauses of 200, 200 and 500 ms, about 900 ms in all. Each
        /// step raises ConnectionStateChanged.
        /// </summary>
        public void Establish(CancellationToken token = default(CancellationToken))
        {
            ConnectionState = ComLib.ConnectionState.EstablishLink;
            // If the token is cancelled, Wait throws an AggregateException wrapping the
            // cancellation, and the state stays at the last value already set.
            Task.Delay(200, token).Wait();
            ConnectionState = ComLib.ConnectionState.DiscoveringServices;
            Task.Delay(200, token).Wait();
            ConnectionState = ComLib.ConnectionState.Initialize;
            Task.Delay(500, token).Wait();
            ConnectionState = ComLib.ConnectionState.Ready;

        }
        /// <summary>
        /// Teardown a BLE Device
        /// </summary>
        public Task TeardownAsync(CancellationToken token = default(CancellationToken))
        {
            // Runs Teardown on a pool thread, so the 500 ms delay does not block the caller.
            return Task.Run(() => Teardown(token));
        }

        public void Teardown(CancellationToken token = default(CancellationToken))
        {
            // The lock is cleared before the delay, so protected writes fail as soon as teardown
            // begins, even if the delay is then cancelled.
            isUnlocked = false;
            ConnectionState = ComLib.ConnectionState.TearDownLink;
            Task.Delay(500, token).Wait();
            ConnectionState = ComLib.ConnectionState.Idle;
        }

        /// <exception cref="Exception">One of the given parameters is not writable</exception>
        public void Write(IList<IDataPoint> parameterList, CancellationToken token = default(CancellationToken))
        {
            if (IsInRecoveryMode)
            {
                throw new Exception("Mock in recovery mode!");
            }

            // Writability of the whole list is checked before anything is stored. One read-only
            // entry therefore rejects the entire call with no changes.
            var notWritable = parameterList.FirstOrDefault(d => d.Definition.IsWritable == false);
            if (notWritable != null)
            {
                throw new ArgumentException("Tried to write data point which is not writable: " + notWritable);
            }
            
            // Entries are stored one at a time. If a protected point is hit while locked, the
            // exception leaves the earlier entries in the list already written.
            foreach (IDataPoint p in parameterList)
            {
                // Addresses that were never enabled match nothing and are skipped silently, but
                // they still cost the 50 ms delay below.
                IDataPoint dp = DataMemory.FirstOrDefault(d => d.Address.Equals(p.Address));
                if (dp != null)
                {
                    if (dp.Definition.IsProtected && !this.isUnlocked)
                    {
                        throw new ParameterException(dp.Address, TransmissionStatus.Locked, "Failed to write data point");
                    }
                    // Replaces the Data directly rather than going through SetValue, so Write
                    // never raises ParameterChanged; only a registered action is called.
                    dp.Data = p.Data;
                    Action<IDataPoint> a;
                    if (DataPointChangeRegistrationDirectory.TryGetValue(dp.Address, out a))
                    {
                        a(dp);
                    }
                }
                Task.Delay(50, token).Wait();
            }
            // Total time is 50 ms per entry plus 500 ms. For example, three entries take about 150
            // + 500 = 650 ms.
            Task.Delay(500, token).Wait();
        }

        public Task EnableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => EnableParameterNotification(parameterList, token));
        }

        public void EnableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            if (IsInRecoveryMode)
            {
                throw new Exception("Mock in recovery mode!");
            }
            // The lock is shared with SetParameterChangedIfNotificationEnabled, so a notification
            // check never sees the list while it is being changed.
            lock (EnabledNotifications)
            {
                foreach (var id in parameterList)
                {
                    // Skipping addresses already present keeps each one in the list at most once,
                    // so repeated enables have no extra effect.
                    if (!EnabledNotifications.Contains(id))
                    {
                        EnabledNotifications.Add(id);
                    }
                }
            }
            Task.Delay(100, token).Wait();
        }

        public Task DisableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => DisableParameterNotification(parameterList, token));
        }

        public void DisableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            if (IsInRecoveryMode)
            {
                throw new Exception("Mock in recovery mode!");
            }
            lock (EnabledNotifications)
            {
                foreach (var id in parameterList)
                {
                    // Addresses that are not enabled are ignored, so disabling is idempotent.
                    if (EnabledNotifications.Contains(id))
                    {
                        EnabledNotifications.Remove(id);
                    }
                }
            }
            Task.Delay(100, token).Wait();
        }

        public Task UnlockAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Unlock(token));
        }

        public void Unlock(CancellationToken token = default(CancellationToken))
        {
            if (IsInRecoveryMode)
            {
                throw new Exception("Mock in recovery mode!");
            }
            // The flag is set before the delay, so a cancelled Unlock still leaves the product
            // unlocked.
            this.isUnlocked = true;
            Task.Delay(500, token).Wait();
        }

        public async Task<IList<IDataPoint>> ReadAsync(IList<DataPointAddress> parameterIdList, CancellationToken token = default(CancellationToken))
        {
            // Runs the blocking Read on a pool thread and awaits it. Any exception Read throws
            // comes back through this task.
            return await Task.Run(() => this.Read(parameterIdList, token));
        }

        public IList<IDataPoint> Read(IList<DataPointAddress> parameterIdList, CancellationToken token = default(CancellationToken))
        {
            if (IsInRecoveryMode)
            {
                throw new Exception("Mock in recovery mode!");
            }
            Task.Delay(20, token).Wait();
            // The result follows DataMemory order, not the request order, and leaves out addresses
            // that are not enabled. The list is new, but it holds the stored objects themselves,
            // so changing them changes the product's memory.
            return DataMemory.Where(d => parameterIdList.Contains(d.Address)).ToList();
        }

        /// <exception cref="Exception">One of the given parameters is not writable</exception>
        public Task WriteAsync(IList<IDataPoint> parameterList, CancellationToken token = default(CancellationToken))
        {
            // Exceptions from Write, including the non-writable and locked cases, surface when the
            // returned task is awaited.
            return Task.Run(() => Write(parameterList, token));
        }

        /// <summary>
        /// Simulates a firmware upload in four 25 % steps, one per second, reporting 25, 50, 75 and
        /// 100. The file and options are not read.
        /// </summary>
        public async Task UpdateAsync(OtaFile file, OtaOptions options, CancellationToken token)
        {
            var total = 0;
            // Cancellation is checked only between steps. Task.Delay is not given the token, so a
            // cancel takes effect after the current second ends.
            while (!token.IsCancellationRequested && total < 100)
            {
                await Task.Delay(1000);
                total += 25;
                var eventArgs = new OtaProgressEventArgs(OtaStatus.Uploading, total, 100, 25);
                this.OtaProgress(this, eventArgs);
            }
            // If the token is cancelled after the last step, the upload is still reported as a
            // file-transfer failure.
            if (!token.IsCancellationRequested)
            {
                this.OtaCompleted(this, new OtaCompletedEventArgs());
                this.IsInRecoveryMode = false;
            }
            else
            {
                this.OtaCompleted(this, new OtaCompletedEventArgs(OtaFailure.FileTransfer));
            }
            // Runs on success and failure alike with the default token, so the state ends at Idle
            // and the product is locked again.
            Teardown();
        }


        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version)
        {
            // Passing null makes EnableDataPointWithAction fall back to the defaults stored in the
            // definition.
            this.EnableDataPointWithAction(id, version, null);
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, int defaultValue)
        {
            // Each overload wraps its default in an action that calls the SetValue overload for
            // that value type. A type mismatch is therefore logged by EnableDataPointWithAction
            // instead of being thrown.
            this.EnableDataPointWithAction(id, version: version, setDefaultAction: (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, string defaultValue)
        {
            this.EnableDataPointWithAction(id, version, (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, DateTime defaultValue)
        {
            this.EnableDataPointWithAction(id, version, (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, OnOff defaultValue)
        {
            this.EnableDataPointWithAction(id, version, (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, OnOffAuto defaultValue)
        {
            this.EnableDataPointWithAction(id, version, (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <exception cref="Exception">The given instance is not existing. Is the dp enabled in the mock?</exception>
        public void EnableDataPoint(DpId id, int version, byte[] defaultValue)
        {
            this.EnableDataPointWithAction(id, version, (dp) =>
            {
                this.SetValue(dp, defaultValue);
            });
        }

        /// <summary>
        /// Builds the stored points for one definition and gives each a default value. The
        /// definition is added to DataPointDefinitionList before any point is created. If
        /// CreateDataPoint throws, the definition stays listed, and a later call for the same id
        /// and version hits the already-enabled check.
        /// </summary>
        private void EnableDataPointWithAction(DpId id, int version, Action<IDataPoint> setDefaultAction)
        {
            // Both id and version must match, so the same id can exist in the table under several
            // versions.
            DataPointDefinitionMock dataPointDef = DataPointDefinitions.FirstOrDefault(d => d.ParameterId == id && d.Version == version);

            if(dataPointDef == null)
            {
                throw new Exception(String.Format("Dp with {0} and {1} not found in list of data points", id, version));
            }
            // List.Contains uses the definition's Equals. Because definitions come from the shared
            // static table, enabling the same id and version twice on one instance is rejected
            // here.
            if (DataPointDefinitionList.Contains(dataPointDef))
            {
                throw new ArgumentException(String.Format("Datapoint with id {0} is already enabled", id));
            }
            DataPointDefinitionList.Add(dataPointDef);

            IDataPoint dataPoint;
            // A definition with one instance gets a single point with a null instance number. Any
            // other count gets one point per instance, numbered from zero.
            if (dataPointDef.NoOfInstances == 1)
            {
                dataPoint = this.CreateDataPoint(dataPointDef, null, null);
                DataMemory.Add(dataPoint);
                // Errors from setting the default are only logged. The point stays in DataMemory
                // with whatever data its constructor gave it.
                try
                {
                    if (setDefaultAction == null)
                    {
                        // String points take the definition's string default. Every other type
                        // takes DefaultValue through the SetValue overload that matches its type.
                        if (dataPoint is DataPointString)
                        {
                            this.SetValue(dataPoint, dataPointDef.DefaultString);
                        }
                        else
                        {
                            this.SetValue(dataPoint, dataPointDef.DefaultValue);
                        }
                    }
                    else
                    {
                        setDefaultAction(dataPoint);
                    }
                }
                catch(Exception e)
                {
                    Log.Error(String.Format("Failed to set datapoints {0} default value:", dataPoint) + e.Message); 
                }
            }
            else
            {
                // For example, a NoOfInstances of 3 adds three entries with instances 0, 1 and 2.
                // A count of 0 adds none, although the definition is still marked as enabled.
                for (byte i = 0; i < dataPointDef.NoOfInstances; i++)
                {
                    dataPoint = this.CreateDataPoint(dataPointDef, i, null);
                    DataMemory.Add(dataPoint);
                    try
                    {
                        if (setDefaultAction == null)
                        {
                            if (dataPoint is DataPointString)
                            {
                                this.SetValue(dataPoint, dataPointDef.DefaultString);
                            }
                            else
                            {
                                this.SetValue(dataPoint, dataPointDef.DefaultValue);
                            }
                        }
                        else
                        {
                            setDefaultAction(dataPoint);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(String.Format("Failed to set datapoints {0} default value:", dataPoint) + e.Message);
                    }
                }
            }
            
        }

        /// <summary>
        /// These DpId overloads match on Id alone, so for a multi-instance point only the first
        /// enabled instance is changed.
        /// </summary>
        public void SetValue(DpId id, int value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, byte[] value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, UInt32 value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, byte value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            // There is no private byte overload, so the value is widened to int and goes through
            // the int rules.
            this.SetValue(dataPoint, (int)value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, DateTime value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, string value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, OnOff value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        public void SetValue(DpId id, OnOffAuto value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Id == id);
            this.SetValue(dataPoint, value);
        }

        /// <summary>
        /// Each DpId overload builds an address from the id alone and relies on
        /// DataPointAddress.Equals to find the matching stored point.
        /// </summary>
        public void GetValue(DpId id, out int value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out byte[] value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out UInt32 value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out byte value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out DateTime value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out string value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out OnOff value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        public void GetValue(DpId id, out OnOffAuto value)
        {
            this.GetValue(new DataPointAddress(id), out value);
        }

        /// <summary>
        /// An address that is not found gives null, which fails every type test. A missing point
        /// and a point of another type both yield the fallback value.
        /// </summary>
        public void GetValue(DataPointAddress address, out int value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointSigned)
            {
                value = ((DataPointSigned)dataPoint).Value;
            }
            else if(dataPoint is DataPointNumber)
            {
                // Unsigned values are cast to int. In the default unchecked context, DefaultNA
                // (0xffffffff) reads back as -1.
                value = (int)((DataPointNumber)dataPoint).Value;
            }
            else if(dataPoint is DataPointEnum)
            {
                value = ((DataPointEnum)dataPoint).Value;
            }
            else
            {
                value = 0;
            }
        }

        /// <summary>
        /// Returns whatever the point's Data property gives back, with no type check.
        /// </summary>
        public void GetValue(DataPointAddress address, out byte[] value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            value = dataPoint.Data;
        }

        public void GetValue(DataPointAddress address, out UInt32 value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointNumber)
            {
                value = ((DataPointNumber)dataPoint).Value;
            }
            else if(dataPoint is DataPointEnum)
            {
                value = ((DataPointEnum)dataPoint).Value;
            }
            else if(dataPoint is DataPointSigned)
            {
                // Negative signed values wrap in the default unchecked context, so -1 reads back
                // as 4294967295.
                value = (uint)((DataPointSigned)dataPoint).Value;
            }
            else
            {
                value = 0;
            }
        }

        /// <summary>
        /// Only unsigned number points are read; enum and signed points give 0.
        /// </summary>
        public void GetValue(DataPointAddress address, out byte value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointNumber)
            {
                // The cast keeps only the low byte. For example, a stored 300 reads back as 44.
                value = (byte)((DataPointNumber)dataPoint).Value;
            }
            else
            {
                value = 0;
            }
        }

        /// <summary>
        /// Both local and UTC timestamps can be read, but the private DateTime setter accepts only
        /// UTC timestamps. Missing points yield DateTime.MinValue.
        /// </summary>
        public void GetValue(DataPointAddress address, out DateTime value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointTimestampLocal)
            {
                value = ((DataPointTimestampLocal)dataPoint).Value;
            }
            else if(dataPoint is DataPointTimestampUtc)
            {
                value = ((DataPointTimestampUtc)dataPoint).Value;
            }
            else
            {
                value = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Non-string points and missing addresses both yield an empty string, never null.
        /// </summary>
        public void GetValue(DataPointAddress address, out string value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointString)
            {
                value = ((DataPointString)dataPoint).Value;
            }
            else
            {
                value = String.Empty;
            }
        }

        /// <summary>
        /// Points of another type and missing addresses both read as OnOff.Off.
        /// </summary>
        public void GetValue(DataPointAddress address, out OnOff value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointOnOff)
            {
                value = ((DataPointOnOff)dataPoint).Value;
            }
            else
            {
                value = OnOff.Off;
            }
        }

        /// <summary>
        /// Points of another type and missing addresses both read as OnOffAuto.Off.
        /// </summary>
        public void GetValue(DataPointAddress address, out OnOffAuto value)
        {
            IDataPoint dataPoint = DataMemory.FirstOrDefault(d => d.Address.Equals(address));
            if(dataPoint is DataPointOnOffAuto)
            {
                value = ((DataPointOnOffAuto)dataPoint).Value;
            }
            else
            {
                value = OnOffAuto.Off;
            }
        }

        /// <summary>
        /// The action runs only from Write, after new Data is stored at this exact address.
        /// Registering a second action for the same address throws.
        /// </summary>
        public void RegisterForDatapointChange(DataPointAddress address, Action<IDataPoint> action)
        {
            this.DataPointChangeRegistrationDirectory.Add(address, action);
        }

        public void RegisterForDatapointChange(DpId id, Action<IDataPoint> action)
        {
            this.DataPointChangeRegistrationDirectory.Add(new DataPointAddress(id), action);
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, UInt32 value)
        {
            if(dataPoint is DataPointNumber)
            {
                ((DataPointNumber)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else if(dataPoint is DataPointEnum)
            {
                ((DataPointEnum)dataPoint).Value = (byte)value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, Int32 value)
        {
            if(dataPoint is DataPointSigned)
            {
                ((DataPointSigned)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else if(dataPoint is DataPointNumber)
            {
                ((DataPointNumber)dataPoint).Value = (UInt32)value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else if(dataPoint is DataPointOnOff)
            {
                ((DataPointOnOff)dataPoint).Value = value == 0 ? OnOff.Off : OnOff.On;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else if(dataPoint is DataPointEnum)
            {
                ((DataPointEnum)dataPoint).Value = (byte)value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, string value)
        {
            // Unlike the numeric overloads, a type mismatch here throws an ArgumentException
            // naming the value type, the point id and the point type.
            if(dataPoint is DataPointString)
            {
                ((DataPointString)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else
            {
                throw new ArgumentException(string.Format(
                        "Can not set a {0} value for datapoint {1} from type {2}",
                        value.GetType(),
                        dataPoint.Address.Id,
                        dataPoint.GetType()));
            }
        }
        

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, DateTime value)
        {
            // Only UTC timestamp points accept a DateTime; local timestamp points throw.
            if(dataPoint is DataPointTimestampUtc)
            {
                ((DataPointTimestampUtc)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else
            {
                throw new ArgumentException(string.Format(
                        "Can not set a {0} value for datapoint {1} from type {2}",
                        value.GetType(),
                        dataPoint.Address.Id,
                        dataPoint.GetType()));
            }
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, OnOff value)
        {
            if(dataPoint is DataPointOnOff)
            {
                ((DataPointOnOff)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else
            {
                throw new ArgumentException(string.Format(
                    "Can not set a {0} value for datapoint {1} from type {2}",
                    value.GetType(),
                    dataPoint.Address.Id,
                    dataPoint.GetType()));
            }
        }

        /// <exception cref="ArgumentException">If the value type does not fit the datapoint type it will throw an exception.</exception>
        private void SetValue(IDataPoint dataPoint, OnOffAuto value)
        {
            if(dataPoint is DataPointOnOffAuto)
            {
                ((DataPointOnOffAuto)dataPoint).Value = value;
                this.SetParameterChangedIfNotificationEnabled(dataPoint);
            }
            else
            {
                throw new ArgumentException(string.Format(
                    "Can not set a {0} value for datapoint {1} from type {2}",
                    value.GetType(),
                    dataPoint.Address.Id,
                    dataPoint.GetType()));
            }
        }

        /// <summary>
        /// Null, empty or wrongly sized arrays are ignored silently, with no event. For example, a
        /// two-byte value sent to a four-byte point changes nothing.
        /// </summary>
        private void SetValue(IDataPoint dataPoint, byte[] value)
        {
            if(value == null || value.Length == 0)
            {
                return;
            }
            if(value.Length != dataPoint.Data.Length)
            {
                return;
            }
            // Copies into the array that dataPoint.Data returns rather than assigning a new array,
            // so the stored length never changes.
            Array.Copy(value, dataPoint.Data, value.Length);
            this.SetParameterChangedIfNotificationEnabled(dataPoint);
        }

        /// <summary>
        /// Requires definition.Type to have a public constructor that takes the definition and a
        /// nullable instance number, because Activator.CreateInstance matches on these two
        /// arguments.
        /// </summary>
        private IDataPoint CreateDataPoint(IDataPointDefinition definition, byte? instance, byte[] data)
        {
            try
            {
                IDataPoint dataPoint = (IDataPoint)Activator.CreateInstance(definition.Type, new Object[] { definition, instance });
                if (data != null && data.Length > 0)
                {
                    dataPoint.Data = data;
                }
                return dataPoint;
            }
            catch (Exception e)
            {
                // The new exception carries only the type name and the original message; the inner
                // exception and its stack trace are not attached.
                throw new Exception(String.Format("Failed to create instance from type {0}: ", definition.Type) + e.Message);
            }
        }

        /// <summary>
        /// Every SetValue path that changes a point ends here, so ParameterChanged fires only for
        /// addresses that EnableParameterNotification has added.
        /// </summary>
        private void SetParameterChangedIfNotificationEnabled(IDataPoint dp)
        {
            lock (this.EnabledNotifications)
            {
                if (this.EnabledNotifications.Any(d => d.Equals(dp.Address)))
                {
                    // The event is raised while the lock is held, so the enabled set cannot change
                    // between the check and the raise. Handlers run inside that lock.
                    this.ParameterChanged(this, new ParameterChangedEventArgs(dp));
                }
            }
        }

        /// <summary>
        /// All arguments are passed unchanged to a new EventStorageStatisticMock, which is appended
        /// to EventStorageList.
        /// </summary>
        public void AddEventStorageStatisticMock(int count, int restartAfter, int maxEvent0, int maxEvent1, int maxEvent2, int maxEvent3, int maxEvent4, int maxEvent5, int maxEvent6)
        {
            this.EventStorageList.Add(new EventStorageStatisticMock(count, restartAfter, maxEvent0, maxEvent1, maxEvent2, maxEvent3, maxEvent4, maxEvent5, maxEvent6));
        }

        /// <summary>
        /// This is a public all-ones value. Read through the int GetValue overload in the default
        /// unchecked context, it comes back as -1.
        /// </summary>
        public const uint DefaultNA = 0xffffffff;
    }
}
