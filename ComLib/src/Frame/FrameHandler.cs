/*
 * Translates between the device's byte-level command frames and the library's data point and event
 * storage objects, on top of an IDataExchange that sends raw bytes and raises DataReceived for
 * each received frame. Requests go through Transmit, which attaches a temporary handler, sends the
 * frames and blocks until one matching reply per frame arrives, the token is cancelled or a
 * timeout passes. The inventory and event storage reads attach a second temporary handler before
 * calling Transmit, because the device first answers with a count and then streams data frames
 * that this handler collects until the count is reached. A permanent handler attached in the
 * constructor turns unsolicited NotifyData and LinkTestNotify frames into the ParameterChanged and
 * LinkTestNotified events. Read and the notification methods validate addresses against the
 * definition list, so DataPointInventory has to have filled it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using ComLib.Protocol;
using ComLib.DataPoint;
using ComLib.EventStorage;

namespace ComLib.Frame
{
    /// <summary>
    /// Per-request state lives in locals captured by handler lambdas rather than in fields; every
    /// attached handler parses each received frame on its own and keeps only the command IDs it is
    /// waiting for.
    /// </summary>
    internal class FrameHandler : IDisposable
    {
        /// <summary>
        /// Shared by all instances; every failure inside the receive handlers is logged here
        /// instead of being thrown back to the protocol layer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("FrameHandler");
        /// <summary>
        /// Milliseconds that Transmit waits for the full set of replies, independent of how many
        /// frames were sent; ReadEventStorage also adds it to its own wait.
        /// </summary>
        private const int TransmissionTimeout = 5000;
        /// <summary>
        /// Milliseconds allowed per announced entry when waiting for streamed inventory or storage
        /// data, so the wait grows with the count, e.g. 50 entries give 20000 ms.
        /// </summary>
        private const int InventoryTimeout = 400;
        private readonly IDataExchange protocol;
        private readonly DataPointManager dataPointManager;
        private readonly EventStorageManager eventStorageManager;
        /// <summary>
        /// Maps the first byte of a received frame, read as a CommandId, to the factory that parses
        /// the whole byte array; a byte with no entry makes the lookup throw, which every handler
        /// catches and logs before dropping the frame.
        /// </summary>
        private readonly Dictionary<CommandId, Func<byte[], IFrame>> frameDefinition;

        public event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        public event EventHandler<LinkTestNotifiedEventArgs> LinkTestNotified;

        public FrameHandler(IDataExchange dataExchange, DataPointManager dpManager, EventStorageManager esManager)
        {
            // Starting both events with empty delegates lets them be raised without a null check
            // while nobody has subscribed.
            ParameterChanged = (a, b) => { };
            LinkTestNotified = (a, b) => { };
            frameDefinition = new Dictionary<CommandId, Func<byte[], IFrame>>
            {
                {CommandId.InventoryStart, b => new RawFrame(b)},
                {CommandId.InventoryCount, b => new RawFrame(b)},
                {CommandId.InventoryData, b => new AddressFrame(b)},
                {CommandId.Read, b => new AddressFrame(b)},
                {CommandId.ReadAns, b => new AddressFrame(b)},
                {CommandId.ReadError, b => new StatusFrame(b)},
                {CommandId.Write, b => new AddressFrame(b)},
                {CommandId.WriteAck, b => new AddressFrame(b)},
                {CommandId.WriteError, b => new StatusFrame(b)},
                {CommandId.Notify, b => new AddressFrame(b)},
                {CommandId.NotifyAll, b => new AddressFrame(b)},
                {CommandId.NotifyAck, b => new AddressFrame(b)},
                {CommandId.NotifyError, b => new StatusFrame(b)},
                {CommandId.NotifyData, b => new AddressFrame(b)},
                {CommandId.UnlockCmd, b => new RawFrame(b)},
                {CommandId.UnlockAck, b => new RawFrame(b)},
                {CommandId.UnlockError, b => new RawFrame(b)},
                {CommandId.EventStorageInventoryStart, b => new RawFrame(b)},
                {CommandId.EventStorageInventoryCount, b => new RawFrame(b)},
                {CommandId.EventStorageInventoryData, b => new RawFrame(b)},
                {CommandId.ReadEventStorage, b => new RawFrame(b)},
                {CommandId.ReadEventStorageCount, b => new RawFrame(b)},
                {CommandId.ReadEventStorageData, b => new RawFrame(b)},
                {CommandId.ReadEventStorageError, b => new RawFrame(b)},
                {CommandId.LinkTestWrite, b => new RawFrame(b)},
                {CommandId.LinkTestNotify, b => new RawFrame(b)}
            };

            protocol = dataExchange;
            this.dataPointManager = dpManager;
            this.eventStorageManager = esManager;

            // This subscription stays for the object's lifetime and runs alongside the temporary
            // handlers that the request methods attach and remove.
            protocol.DataReceived += ProtocolOnDataReceived;
        }

        /// <summary>
        /// Handles only the two unsolicited command IDs; replies to requests are ignored here
        /// because the temporary handler of the waiting request picks them up.
        /// </summary>
        private void ProtocolOnDataReceived(object o, DataReceivedEventArgs args)
        {
            // An empty or unknown frame throws inside this block and is only logged, so one bad
            // frame does not stop later frames from being delivered.
            try
            {
                if (args.Data[0] == (byte)CommandId.NotifyData)
                {
                    var frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                    HandleNotifyData(frame);
                }
                else if (args.Data[0] == (byte)CommandId.LinkTestNotify)
                {
                    var frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                    HandleLinkTestNotify(frame);
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception in ProtocolOnDataReceived: " + e.Message);
            }
        }

        /// <summary>
        /// Builds a data point from the notified address and payload via the DataPointManager and
        /// raises ParameterChanged with it; a wrong frame type or a null data point is logged and
        /// nothing is raised.
        /// </summary>
        private void HandleNotifyData(IFrame frame)
        {
            try
            {
                var frameAddress = frame as AddressFrame;
                if (frameAddress == null)
                {
                    Log.Error(string.Format("AddressFrame expected but {0} received", frame.GetType()));
                    return;
                }
                var dp = dataPointManager.CreateDataPoint(frameAddress.Address, frameAddress.Payload);
                if (dp == null)
                {
                    Log.Error(string.Format("Failed to create data point from frame: {0} {1}", frameAddress.Id, frameAddress.Address));
                    return;
                }
                ParameterChanged(this, new ParameterChangedEventArgs(dp));
            }
            catch (Exception e)
            {
                Log.Error("Exception in HandleNotifyData: " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the payload of a LinkTestNotify frame to LinkTestNotified subscribers; a frame
        /// that is not a RawFrame is dropped silently.
        /// </summary>
        private void HandleLinkTestNotify(IFrame frame)
        {
            try
            {
                var rawFrame = frame as RawFrame;
                if (rawFrame == null)
                {
                    return;
                }
                LinkTestNotified(this, new LinkTestNotifiedEventArgs(rawFrame.Payload));
            }
            catch (Exception e)
            {
                Log.Error("Exception in HandleNotifyData: " + e.Message);
            }
        }

        /// <summary>
        /// Inventory inserts DataPointDefinitions into the DataPointManager.DataPointDefinitionList collection
        /// </summary>
        public void DataPointInventory(CancellationToken token = default(CancellationToken))
        {
            // A one-element array holding the announced count, shared with the handler lambda; it
            // starts at ushort.MaxValue so the handler cannot signal completion before the real
            // count has been read from the InventoryCount reply.
            ushort[] inventoryCount = { ushort.MaxValue };
            var allDataReceivedSemaphore = new AutoResetEvent(false);
            // Runs for every received frame while the inventory is in progress and turns each
            // InventoryData frame into one DataPointDefinition.
            EventHandler<DataReceivedEventArgs> dataReceivedHandler = (sender, args) =>
            {
                IFrame frame;
                try
                {
                    frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to create Frame with id {0}: {1}", (CommandId)args.Data[0], e.Message));
                    return;
                }
                // Other frames, including the InventoryCount reply that Transmit is waiting for,
                // pass through this handler and are skipped here.
                if (frame.Id != CommandId.InventoryData)
                    return;
                var frameAddress = frame as AddressFrame;
                if (frameAddress == null)
                {
                    Log.Warn(string.Format("Invalid frame type {0} received for InventoryData Frame", frame.GetType()));
                    return;
                }
                // Payload layout is 11 bytes: [0] version, [1] type byte, [2..5] minimum and
                // [6..9] maximum as little-endian Int32, [10] behavior.
                if (frameAddress.Payload.Length != 11)
                {
                    Log.Warn(string.Format("Invalid payload length of {0} for InventoryData Frame (Expected 11)", frameAddress.Payload.Length));
                    return;
                }

                // An address without an instance part counts as a single instance; otherwise the
                // instance field of the address is taken as the instance count.
                int noOfInstances = 1;
                if (frameAddress.Address.Instance.HasValue)
                    noOfInstances = frameAddress.Address.Instance.Value;
                DataPointDefinition dataPointDefinition = new DataPointDefinition
                {
                    ParameterId = frameAddress.Address.Id,
                    NoOfInstances = noOfInstances,
                    Version = frameAddress.Payload[0],
                    Type = GetTypeFromByte(frameAddress.Payload[1]),
                    Min = BufferAccess.ReadInt32LittleEndian(frameAddress.Payload, 2),
                    Max = BufferAccess.ReadInt32LittleEndian(frameAddress.Payload, 6),
                    Behavior = (DpBehavior)frameAddress.Payload[10]
                };
                // For these types the device's own min and max are replaced by fixed ranges:
                // on/off/auto 0..2, on/off 0..1, percent 0..100, permill 0..1000.
                if (dataPointDefinition.Type == typeof(DataPointOnOffAuto))
                {
                    dataPointDefinition.Min = 0;
                    dataPointDefinition.Max = 2;
                }
                else if (dataPointDefinition.Type == typeof(DataPointOnOff))
                {
                    dataPointDefinition.Min = 0;
                    dataPointDefinition.Max = 1;
                }
                else if (dataPointDefinition.Type == typeof(DataPointPercent))
                {
                    dataPointDefinition.Min = 0;
                    dataPointDefinition.Max = 100;
                }
                else if (dataPointDefinition.Type == typeof (DataPointPermill))
                {
                    dataPointDefinition.Min = 0;
                    dataPointDefinition.Max = 1000;
                }
                dataPointManager.DataPointDefinitionList.Add(dataPointDefinition);
                // The count check runs under the same lock as the check after the count reply, so
                // exactly one of the two sees the list reach the announced size.
                lock (dataPointManager)
                {
                    if (dataPointManager.DataPointDefinitionList.Count == inventoryCount[0])
                        allDataReceivedSemaphore.Set();
                }
            };
            try
            {
                // Clearing before the start command is sent means the list ends up holding only
                // the definitions of this run.
                dataPointManager.DataPointDefinitionList.Clear();
                // The handler is attached before the start command goes out so that data frames
                // arriving right after the count reply are not lost.
                protocol.DataReceived += dataReceivedHandler;
                var inventoryStartCommand = new RawFrame(CommandId.InventoryStart);
                var responseIds = new[] { CommandId.InventoryCount };
                var response = Transmit(new List<IFrame>{inventoryStartCommand}, responseIds, token);
                if (response == null || response.Count != 1)
                    throw new ComLibException(ComLibCause.Timeout, "Failed to get inventory");
                // The reply's byte 0 is the command ID; bytes 1 and 2 hold the entry count as a
                // little-endian UInt16.
                inventoryCount[0] = BufferAccess.ReadUInt16LittleEndian(response[0].Data, 1);
                Log.Info(string.Format("DataPointInventory has {0} entries", inventoryCount[0]));

                // If all data frames arrived before the count was known, the handler compared
                // against ushort.MaxValue and never signalled, so this check is what ends the
                // method in that case; a count of 0 also returns here.
                lock (dataPointManager)
                {
                    if (dataPointManager.DataPointDefinitionList.Count == inventoryCount[0])
                        return;
                }

                // Allows 400 ms per announced entry; if the wait runs out, a timeout
                // ComLibException is thrown and the partly filled list is kept.
                if (!allDataReceivedSemaphore.WaitOne(InventoryTimeout * inventoryCount[0]))
                    throw new ComLibException(ComLibCause.Timeout, "Timeout while receiving inventory");
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                // Every failure is logged once here and rethrown unchanged, so callers still see
                // the ComLibException cause.
                throw;
            }
            finally
            {
                // Detaching in finally keeps this closure from handling frames after the method
                // returns, whether it succeeded, failed or timed out.
                protocol.DataReceived -= dataReceivedHandler;
            }
        }

        /// <summary>
        /// Inventory inserts EventStorages into the EventStorageManager.EventStorageList collection because creation of an EventStorage instance needs access to methods of FrameHandler
        /// </summary>
        public void EventStorageInventory(CancellationToken token = default(CancellationToken))
        {
            // Same count-then-stream pattern as DataPointInventory, with EventStorageInventoryData
            // frames that each describe one storage.
            ushort[] inventoryCount = { ushort.MaxValue };
            var allDataReceivedSemaphore = new AutoResetEvent(false);
            EventHandler<DataReceivedEventArgs> dataReceivedHandler = (sender, args) =>
            {
                IFrame frame;
                try
                {
                    frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to create Frame with id {0}: {1}", (CommandId)args.Data[0], e.Message));
                    return;
                }
                if (frame.Id != CommandId.EventStorageInventoryData)
                    return;
                var frameAddress = frame as RawFrame;
                if (frameAddress == null)
                {
                    Log.Warn(string.Format("Invalid frame type {0} received for EventStorageInventoryData Frame", frame.GetType()));
                    return;
                }
                // Each storage descriptor is exactly 5 payload bytes; any other length is logged
                // and dropped without counting towards the total.
                if (frameAddress.Payload.Length != 5)
                {
                    Log.Warn(string.Format("Invalid payload length of {0} for EventStorageInventoryData Frame (Expected 5)", frameAddress.Payload.Length));
                    return;
                }
                try
                {
                    // The EventStorage is built from the raw descriptor and given this handler so
                    // it can issue its own reads later.
                    lock (eventStorageManager)
                        eventStorageManager.EventStorageList.Add(new EventStorage.EventStorage(frameAddress.Payload, this));
                }
                catch (Exception e)
                {
                    Log.Error("Failed to create EventStorage: " + e.Message);
                    // A construction failure releases the wait at once, so the method returns
                    // normally with fewer storages in the list than the device announced.
                    allDataReceivedSemaphore.Set();
                    return;
                }
                lock (eventStorageManager)
                {
                    if (eventStorageManager.EventStorageList.Count == inventoryCount[0])
                        allDataReceivedSemaphore.Set();
                }
            };
            try
            {
                // Access to EventStorageList is taken under the manager's lock here and in the
                // handler, since the handler runs on the protocol's receive side.
                lock (eventStorageManager)
                    eventStorageManager.EventStorageList.Clear();
                protocol.DataReceived += dataReceivedHandler;
                var inventoryStartCommand = new RawFrame(CommandId.EventStorageInventoryStart);
                var responseIds = new[] { CommandId.EventStorageInventoryCount };
                var response = Transmit(new List<IFrame> { inventoryStartCommand }, responseIds, token);
                if (response == null || response.Count != 1)
                    throw new ComLibException(ComLibCause.Timeout, "Failed to get event storage inventory");
                // The count sits in bytes 1..2 of the EventStorageInventoryCount reply as a
                // little-endian UInt16.
                inventoryCount[0] = BufferAccess.ReadUInt16LittleEndian(response[0].Data, 1);
                Log.Info(string.Format("Event Storage Inventory has {0} entries", inventoryCount[0]));

                // Covers data frames that all arrived before the count was stored, and a count of
                // 0.
                lock (eventStorageManager)
                {
                    if (eventStorageManager.EventStorageList.Count == inventoryCount[0])
                        return;
                }

                // Allows 400 ms per announced storage before failing with a timeout.
                if (!allDataReceivedSemaphore.WaitOne(InventoryTimeout * inventoryCount[0]))
                    throw new ComLibException(ComLibCause.Timeout, "Timeout while receiving event storage inventory");
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                throw;
            }
            finally
            {
                protocol.DataReceived -= dataReceivedHandler;
            }
        }

        /// <summary>
        /// Checks every address against the loaded definitions and sends one Read frame per address
        /// in a single Transmit, then turns each ReadAns into a data point; the returned list
        /// follows reply arrival order, not request order.
        /// </summary>
        public IList<IDataPoint> Read(IList<DataPointAddress> parameterIdList, CancellationToken token = default(CancellationToken))
        {
            var frameList = new List<IFrame>();
            var parameterList = new List<IDataPoint>();
            // Null or empty input is rejected before anything is sent.
            if (parameterIdList == null || parameterIdList.Count == 0)
                throw new ArgumentException("No data point to read");
            foreach (var address in parameterIdList)
            {
                // The lookup matches only the parameter ID, so any instance of a readable
                // parameter passes; one unknown or unreadable ID aborts the whole batch before
                // transmission.
                var dp = dataPointManager.DataPointDefinitionList.FirstOrDefault(d => d.ParameterId == address.Id);
                if (dp == null || !dp.IsReadable)
                    throw new ArgumentException(string.Format("Tried to read data point which is not readable: {0}", address));
                frameList.Add(new AddressFrame(CommandId.Read, address));
            }

            var responseList = Transmit(frameList, new[] { CommandId.ReadAns, CommandId.ReadError }, token);
            foreach (var frame in responseList)
            {
                var frameStatus = frame as StatusFrame;
                // Any ReadError in the batch throws, discarding the values already converted from
                // other replies.
                if (frameStatus != null && frameStatus.Id == CommandId.ReadError)
                    throw new ParameterException(frameStatus.Address, frameStatus.Status, "Failed to read data point");

                var frameAddress = frame as AddressFrame;
                if (frameAddress == null)
                    throw new ComLibException(ComLibCause.Unknown, "Failed to read data point");
                parameterList.Add(dataPointManager.CreateDataPoint(frameAddress.Address, frameAddress.Payload));
            }

            return parameterList;
        }

        /// <summary>
        /// Asks the device for entries from index from up to to of one storage and fills
        /// storage.Entries: log storages parse entries per frame, other storages gather raw bytes
        /// and decode them into statistic entries once all bytes have arrived.
        /// </summary>
        public void ReadEventStorage(EventStorage.EventStorage storage, int from, int to, CancellationToken token)
        {
            // A captured local, so the buffer the handler allocates is the one GenerateStatistic
            // receives after the wait.
            byte[] statisticsList = null;
            // One-element array for the write position in the statistics buffer, shared between
            // handler invocations.
            var statisticsListPos = new int[1];
            // Starts at ushort.MaxValue so no completion test matches before the
            // ReadEventStorageCount reply sets the real count.
            ushort[] entryCount = { ushort.MaxValue };
            var allDataReceivedSemaphore = new AutoResetEvent(false);
            EventHandler<DataReceivedEventArgs> dataReceivedHandler = (sender, args) =>
            {
                if (token.IsCancellationRequested)
                {
                    allDataReceivedSemaphore.Set();
                }
                IFrame frame;
                try
                {
                    frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to create Frame with id {0}: {1}", (CommandId)args.Data[0], e.Message));
                    return;
                }
                if (frame.Id != CommandId.ReadEventStorageData)
                    return;
                var rawFrame = frame as RawFrame;
                if (rawFrame == null)
                {
                    Log.Warn(string.Format("Invalid frame type {0} received for ReadEventStorageData Frame", frame.GetType()));
                    return;
                }
                try
                {
                    // Every data frame has a 2-byte header before its events, and the rest must be
                    // a whole number of events, e.g. EventSize 8 needs 2, 10, 18, … bytes.
                    if ((rawFrame.Payload.Length-2) % storage.EventSize != 0)
                    {
                        Log.Error(string.Format("ReadEventStorageData: Invalid payload length of {0}", rawFrame.Payload.Length));
                        return;
                    }
                    // With EventSize 8 and a 34-byte payload this gives 4 entries starting at
                    // offsets 2, 10, 18 and 26.
                    int entries = (rawFrame.Payload.Length - 2) / storage.EventSize;
                    if (storage.Id == EsId.EsLog)
                    {
                        for (int i = 0; i < entries; i++)
                        {
                            storage.Entries.Add(CreateEventStorageEntry(storage.Id, rawFrame.Payload, i*storage.EventSize + 2, storage.EventSize));
                        }
                        // Progress for log storages is measured in entries against the announced
                        // entry count.
                        storage.UpdateProgress(storage.Entries.Count, entryCount[0]);
                    }
                    else
                    {
                        if (statisticsList == null)
                        {
                            statisticsListPos[0] = 0;
                            // The buffer holds the announced count times EventSize bytes, e.g. 100
                            // entries of 1 byte give 100 bytes; later frames append after the
                            // previous ones.
                            statisticsList = new byte[entryCount[0] * storage.EventSize];
                        }
                        for (int i = 2; i < rawFrame.Payload.Length; i++)
                        {
                            statisticsList[statisticsListPos[0]++] = rawFrame.Payload[i];
                        }
                        // Progress for statistic storages is measured in bytes received against
                        // the buffer size.
                        storage.UpdateProgress(statisticsListPos[0] , statisticsList.Length);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to create EventStorage: " + e.Message);
                    allDataReceivedSemaphore.Set();
                    return;
                }
                lock (storage)
                {
                    // Log storages are complete when the entry count reaches the announced count;
                    // statistic storages when the buffer is exactly full.
                    if (storage.Id == EsId.EsLog && storage.Entries.Count == entryCount[0])
                    {
                        allDataReceivedSemaphore.Set();
                        return;
                    }
                    if (storage.Id != EsId.EsLog && statisticsList != null && statisticsListPos[0] == statisticsList.Length)
                        allDataReceivedSemaphore.Set();
                }
            };
            try
            {
                // Entries are cleared before the request so the result holds only this read.
                storage.Entries.Clear();
                protocol.DataReceived += dataReceivedHandler;
                // Command payload is storage ID, start index and number of entries, each a
                // little-endian UInt16; e.g. from 10 and to 25 send start 10 and count 15.
                var cmdData = new byte[6];
                BufferAccess.WriteUInt16LittleEndian((ushort)storage.Id, cmdData, 0);
                BufferAccess.WriteUInt16LittleEndian((ushort)from, cmdData, 2);
                BufferAccess.WriteUInt16LittleEndian((ushort)(to-from), cmdData, 4);
                var readEntryCommand = new RawFrame(CommandId.ReadEventStorage, cmdData);
                // Either reply completes Transmit; the error reply carries its status in data byte
                // 4.
                var responseIds = new[] { CommandId.ReadEventStorageError, CommandId.ReadEventStorageCount };
                var response = Transmit(new List<IFrame> { readEntryCommand }, responseIds, token);
                if (response == null || response.Count != 1)
                    throw new ComLibException(ComLibCause.Timeout, "Failed to get event storage inventory");
                IFrame responseFrame = response[0];
                if (responseFrame.Id == CommandId.ReadEventStorageCount)
                {
                    entryCount[0] = BufferAccess.ReadUInt16LittleEndian(responseFrame.Data, 1);
                    Log.Info(string.Format("{0} entries to read", entryCount[0]));
                    storage.UpdateProgress(0,entryCount[0]);
                }
                else
                {
                    throw new ComLibException(ComLibCause.Unknown, string.Format("Failed to read event storage {0}", (TransmissionStatus)responseFrame.Data[4]));
                }

                // Handles the case where every entry arrived before the count was read; with a
                // count of 0 and a statistic storage, the buffer is still null, so
                // GenerateStatistic only logs a warning and no entries are added.
                lock (storage)
                    if (entryCount[0] == storage.Entries.Count)
                    {
                        GenerateStatistic(storage, statisticsList);
                        UpdateEventStorageEntryTimestamps(storage);
                        storage.UpdateProgress(storage.Entries.Count, entryCount[0]);
                        return;
                    }
                // Waits on the token and the completion event together; the limit is 5000 ms plus
                // 400 ms per announced entry, e.g. 10 entries give 9000 ms.
                int handleIndex = WaitHandle.WaitAny(new[]{token.WaitHandle, allDataReceivedSemaphore}, TransmissionTimeout + InventoryTimeout * entryCount[0]);
                if (handleIndex == WaitHandle.WaitTimeout)
                    throw new ComLibException(ComLibCause.Timeout, "Timeout while receiving event storage");
                // Index 0 is the token's wait handle, so this branch means the caller cancelled.
                if (handleIndex == 0)
                    throw new ComLibException(ComLibCause.Cancelled, "Inventory was cancelled");
                // Statistics are decoded only now, after the buffer is complete, and log
                // timestamps are resolved after all log entries are present.
                GenerateStatistic(storage, statisticsList);
                UpdateEventStorageEntryTimestamps(storage);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                throw;
            }
            finally
            {
                protocol.DataReceived -= dataReceivedHandler;
            }
        }

        /// <summary>
        /// Checks every data point for writability before sending, sends one Write frame per point
        /// with its address and data in a single Transmit, and throws on the first WriteError among
        /// the replies; WriteAck replies need no further handling.
        /// </summary>
        public void Write(IList<IDataPoint> parameterList, CancellationToken token = default(CancellationToken))
        {
            var frameList = new List<IFrame>();
            if (parameterList == null || parameterList.Count == 0)
                throw new ArgumentException("No data point to write");
            // One non-writable point rejects the whole batch, so nothing is written.
            var invalidParam = parameterList.FirstOrDefault(d => !d.Definition.IsWritable);
            if (invalidParam != null)
                throw new ArgumentException("Tried to write data point which is not writable: " + invalidParam);
            foreach (var dataPoint in parameterList)
            {
                frameList.Add(new AddressFrame(CommandId.Write, dataPoint.Address, dataPoint.Data));
            }

            var responseList = Transmit(frameList, new[] { CommandId.WriteAck, CommandId.WriteError }, token);
            foreach (var frame in responseList)
            {
                var frameStatus = frame as StatusFrame;
                if (frameStatus != null && frameStatus.Id == CommandId.WriteError)
                    throw new ParameterException(frameStatus.Address, frameStatus.Status, "Failed to write data point");
            }
        }

        /// <summary>
        /// Sends a single UnlockCmd; only an UnlockAck completes the wait, and any other reply
        /// leaves Transmit to end with its timeout.
        /// </summary>
        public void Unlock(CancellationToken token = default(CancellationToken))
        {
            RawFrame cmdFrame = new RawFrame(CommandId.UnlockCmd);

            List<IFrame> frameList = new List<IFrame>();
            frameList.Add(cmdFrame);

            Transmit(frameList, new [] { CommandId.UnlockAck }, token);
        }

        /// <summary>
        /// Sends all frames and collects one reply per frame: a reply counts only if its ID is in
        /// responseIds and, if it is an AddressFrame, its address equals that of some sent frame;
        /// the result is in arrival order.
        /// </summary>
        protected IList<IFrame> Transmit(IList<IFrame> frames, CommandId[] responseIds, CancellationToken token = default(CancellationToken))
        {
            var responseList = new List<IFrame>();
            // A manual-reset event stays signalled once set, which lets the handler test it to
            // ignore frames that arrive after the batch is complete.
            var allFramesReceivedSemaphore = new ManualResetEvent(false);
            EventHandler<DataReceivedEventArgs> dataReceivedHandler = (sender, args) =>
            {
                if (allFramesReceivedSemaphore.WaitOne(0))
                    return;
                IFrame frame;
                try
                {
                    frame = frameDefinition[(CommandId)args.Data[0]].Invoke(args.Data);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to create Frame with id {0}: {1}", (CommandId)args.Data[0], e.Message));
                    return;
                }
                // Frames for other requests or unsolicited notifications are skipped here and do
                // not count towards completion.
                if (!responseIds.Contains(frame.Id))
                    return;
                if (frame is AddressFrame && !frames.Any(f =>CompareAddressFrames(frame, f)))
                    return;
                responseList.Add(frame);
                // Completion only counts replies, so two replies for the same address fill two
                // slots even if another address has not answered yet.
                if (responseList.Count == frames.Count)
                    allFramesReceivedSemaphore.Set();
            };
            try
            {
                // Attaching before the first send ensures a fast reply cannot arrive before the
                // handler exists.
                protocol.DataReceived += dataReceivedHandler;
                foreach (IFrame frame in frames)
                {
                    protocol.Transmit(frame.Data);
                }

                // The 5000 ms limit applies to the whole batch, whatever the number of frames.
                int handleIndex = WaitHandle.WaitAny(new[] { token.WaitHandle, allFramesReceivedSemaphore }, TransmissionTimeout);
                if(handleIndex == WaitHandle.WaitTimeout)
                    throw new TimeoutException("Timeout while waiting for responses");
                if (handleIndex == 0)
                    throw new ComLibException(ComLibCause.Cancelled, "Inventory was cancelled");
            }
            catch (TimeoutException)
            {
                Log.Warn("Timeout: No response received");
                throw new ComLibException(ComLibCause.Timeout, "Timeout: No response received");
            }
            catch (ComLibException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Failed to transmit frames: " + e.Message);
                throw new ComLibException(ComLibCause.Unknown, "Failed to transmit frames: " + e.Message);
            }
            finally
            {
                protocol.DataReceived -= dataReceivedHandler;
            }
            return responseList;
        }

        /// <summary>
        /// Log storages use the factory on EventStorageEntryLogBase; every other storage gets a
        /// plain EventStorageEntry over the same byte range.
        /// </summary>
        private IEventStorageEntry CreateEventStorageEntry(EsId id, byte[] data, int index, int count)
        {
            if (id == EsId.EsLog)
                return EventStorageEntryLogBase.CreateEntry(data, index, count);
            return new EventStorageEntry(data, index, count);
        }

        /// <summary>
        /// Chooses the decoder for the gathered statistics buffer by storage ID; log storages and
        /// any other ID leave the entries untouched.
        /// </summary>
        private void GenerateStatistic(EventStorage.EventStorage storage, byte[] statisticsList)
        {
            if (storage.Id == EsId.EsLog)
                return;
            if (statisticsList == null)
            {
                Log.Warn("Statistics list is null!");
                return;
            }
            if (storage.Id == EsId.EsStatistic)
            {
                GenerateStatisticEventStorage(storage, statisticsList);
                return;
            }
            if (storage.Id == EsId.EsStatisticExt)
            {
                GenerateStatisticEventStorageExt(storage, statisticsList);
                return;
            }
        }

        private void GenerateStatisticEventStorage(EventStorage.EventStorage storage, byte[] statisticsList)
        {
            // generate one EventStorageEntryStatistic entry per minute
            int timerMinute = 0;
            // Events are counted into one bucket entry per time step; the bucket's TimeStamp is
            // its start and it is added only if it recorded something.
            var actEntry = new EventStorageEntryStatistic { TimeStamp = timerMinute };
            int timerEsMinute = 0;
            int i = 0;
            while (i < statisticsList.Length)
            {
                byte b = statisticsList[i++];
                // Each byte holds a delay in the upper 5 bits (0..31) and an event type in the
                // lower 3 bits; e.g. 0x1A gives delay 3 and type 2.
                int timerMinuteDelay = (b & 0xf8) >> 3;
                int eventType = b & 0x7;
                // Delay 31 marks a control record whose event type selects the action instead of
                // counting an event.
                if (timerMinuteDelay == 31)
                {
                    if (eventType == 0) // general time delta
                    {
                        timerEsMinute += 31;
                        if (!actEntry.IsEmpty())
                            storage.Entries.Add(actEntry);
                        actEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute };
                    }
                    else if (eventType == 1) // startup
                    {
                        if (!actEntry.IsEmpty())
                            storage.Entries.Add(actEntry);
                        var startupEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute, IsStartup = true };
                        storage.Entries.Add(startupEntry);
                        actEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute };
                    }
                    else if (eventType == 2) // special timestamp (UTC) sent by PILo
                    {
                        // A timestamp record needs 7 more bytes: the first 4 are read as a
                        // little-endian Int32 and the remaining 3 are skipped.
                        if (statisticsList.Length < i + 7)
                        {
                            Log.Error("Too few bytes for STATISTIC_SPECIAL_STARTUP_TIMESTAMP");
                            return;
                        }
                        timerEsMinute = BufferAccess.ReadInt32LittleEndian(statisticsList, i);
                        i += 7;
                        if (!actEntry.IsEmpty())
                            storage.Entries.Add(actEntry);
                        var startupEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute, IsStartup = true };
                        storage.Entries.Add(startupEntry);
                        actEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute };
                    }
                }
                else
                {
                    // The event is counted in the current bucket before any delay is applied; type
                    // 7 is not counted.
                    if (eventType == 0) actEntry.Event0++;
                    else if (eventType == 1) actEntry.Event1++;
                    else if (eventType == 2) actEntry.Event2++;
                    else if (eventType == 3) actEntry.Event3++;
                    else if (eventType == 4) actEntry.Event4++;
                    else if (eventType == 5) actEntry.Event5++;
                    else if (eventType == 6) actEntry.Event6++;
                    else { /*Unknown Event*/ }
                    // A non-zero delay closes the bucket, e.g. delay 3 adds 180 to the running
                    // time and the next events go into a new bucket.
                    if (timerMinuteDelay != 0)
                    {
                        timerEsMinute += timerMinuteDelay * 60; // DeltaTime stored in EventStorageEntry of EventType 0 is in minutes
                        if (!actEntry.IsEmpty()) storage.Entries.Add(actEntry);
                        actEntry = new EventStorageEntryStatistic { TimeStamp = timerEsMinute };
                    }
                }
            }
            // The last open bucket is flushed here, since no later delay closes it.
            if (!actEntry.IsEmpty())
                storage.Entries.Add(actEntry);
        }

        /// <summary>
        /// Decodes 16-bit little-endian words, each yielding at most one entry, with an absolute
        /// time kept in timerEsMinute.
        /// </summary>
        private void GenerateStatisticEventStorageExt(EventStorage.EventStorage storage, byte[] statisticsList)
        {
            // An odd length cannot be split into whole words, so nothing is decoded.
            if (statisticsList.Length % 2 != 0)
            {
                Log.Error("Length of 2 byte statistic is not a multiple of 2");
                return;
            }
            int timerEsMinute = 0;
            int i = 0;
            while (i < statisticsList.Length - 1)
            {
                ushort us = BufferAccess.ReadUInt16LittleEndian(statisticsList, i);
                i += 2;
                // Bits 15..10 are the delay (0..63), bits 9..6 the event type (0..15), bits 5..0
                // the info; e.g. bytes 0x85 0x0C read as 0x0C85 give delay 3, type 2, info 5.
                int timerMinuteDelay = (((us & 0xfc00) >> 10) & 0x3f);
                byte eventType = (byte)(((us & 0x3c0) >> 6) & 0x0f);
                byte info = (byte)((us & 0x3f) & 0x3f);
                // Delay 63 marks a control word; its event type selects whether to advance time,
                // add a startup marker or load a timestamp.
                if (timerMinuteDelay == 63)
                {
                    if (eventType == 0) // general time delta
                    {
                        timerEsMinute += 63;
                    }
                    else if (eventType == 1) // startup
                    {
                        var startupEntry = new EventStorageEntryStatisticExt { TimeStamp = timerEsMinute, IsStartup = true };
                        storage.Entries.Add(startupEntry);
                    }
                    else if (eventType == 2) // special timestamp (UTC) sent by PILo
                    {
                        // A timestamp word is followed by 6 bytes: a little-endian Int32 that
                        // replaces the running time, and 2 further bytes that are skipped.
                        if (statisticsList.Length < i + 6)
                        {
                            Log.Error("Too few bytes for STATISTIC_SPECIAL_STARTUP_TIMESTAMP");
                            return;
                        }
                        timerEsMinute = BufferAccess.ReadInt32LittleEndian(statisticsList, i);
                        i += 6;
                        var startupEntry = new EventStorageEntryStatisticExt { TimeStamp = timerEsMinute, IsStartup = true };
                        storage.Entries.Add(startupEntry);
                    }
                }
                else
                {
                    // Each normal word first advances time by its delay times 60 and then adds one
                    // entry at the new time.
                    timerEsMinute += timerMinuteDelay * 60; // DeltaTime is in minutes
                    var e = new EventStorageEntryStatisticExt { TimeStamp = timerEsMinute, EventType = eventType, Info = info };
                    storage.Entries.Add(e);
                }
            }
        }

        /// <summary>
        /// Only log storages are handled; entries with cause EmergencyStop, Startup or RtcSet carry
        /// an absolute time and become the base for the relative TimeSpan of the entries that
        /// follow.
        /// </summary>
        private void UpdateEventStorageEntryTimestamps(EventStorage.EventStorage storage)
        {
            if (storage.Id != EsId.EsLog)
                return;
            // Entries before the first anchoring entry are placed relative to DateTime.MinValue.
            DateTime timestamp = DateTime.MinValue;
            for (int i = 0; i < storage.Entries.Count; i++)
            {
                // Each log entry is cast to EventStorageEntryLogBase, as built by
                // CreateEventStorageEntry for log storages.
                var entry = (EventStorageEntryLogBase)storage.Entries[i];
                if (entry.Cause == EsLogCause.EmergencyStop || entry.Cause == EsLogCause.Startup ||
                    entry.Cause == EsLogCause.RtcSet)
                {
                    timestamp = entry.Time;
                }
                else
                {
                    entry.Time = timestamp.Add(entry.TimeSpan);
                }
            }
        }

        /// <summary>
        /// True only when both frames are AddressFrames with equal addresses; Transmit uses it to
        /// tie an address reply to one of the frames it sent.
        /// </summary>
        private bool CompareAddressFrames(IFrame frame1, IFrame frame2)
        {
            var frameAddress1 = frame1 as AddressFrame;
            if (frameAddress1 == null)
                return false;
            var frameAddress2 = frame2 as AddressFrame;
            if (frameAddress2 == null)
                return false;
            return frameAddress1.Address.Equals(frameAddress2.Address);
        }

        /// <summary>
        /// Validates each address against the definitions, sends one Notify frame per address, and
        /// throws on the first NotifyError; after success, changes arrive through ParameterChanged.
        /// </summary>
        public void EnableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            var frameList = new List<IFrame>();
            foreach (var dataPointAddress in parameterList)
            {
                // As in Read, only the parameter ID is matched, and one non-notifiable ID rejects
                // the batch before anything is sent.
                var dp = dataPointManager.DataPointDefinitionList.FirstOrDefault(d => d.ParameterId == dataPointAddress.Id);
                if (dp == null || !dp.IsNotifiable)
                    throw new ArgumentException(string.Format("Tried to enable notification on data point which is not notifiable: {0}", dataPointAddress));
                frameList.Add(new AddressFrame(CommandId.Notify, dataPointAddress));
            }

            var responseList = Transmit(frameList, new[] { CommandId.NotifyAck, CommandId.NotifyError }, token);
            foreach (var frame in responseList)
            {
                var frameStatus = frame as StatusFrame;
                if (frameStatus != null && frameStatus.Id == CommandId.NotifyError)
                    throw new ParameterException(frameStatus.Address, frameStatus.Status, "Failed to enable notification on data point");
            }
        }

        /// <summary>
        /// Same flow as EnableParameterNotification, but each address is sent as a NotifyAll frame
        /// and the same NotifyAck and NotifyError replies are awaited.
        /// </summary>
        public void DisableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            var frameList = new List<IFrame>();
            foreach (var dataPointAddress in parameterList)
            {
                var dp = dataPointManager.DataPointDefinitionList.FirstOrDefault(d => d.ParameterId == dataPointAddress.Id);
                if (dp == null || !dp.IsNotifiable)
                    throw new ArgumentException(string.Format("Tried to disable notification on data point which is not notifiable: {0}", dataPointAddress));
                frameList.Add(new AddressFrame(CommandId.NotifyAll, dataPointAddress));
            }

            var responseList = Transmit(frameList, new[] { CommandId.NotifyAck, CommandId.NotifyError }, token);
            foreach (var frame in responseList)
            {
                var frameStatus = frame as StatusFrame;
                if (frameStatus != null && frameStatus.Id == CommandId.NotifyError)
                    throw new ParameterException(frameStatus.Address, frameStatus.Status, "Failed to disable notification on data point");
            }
        }

        /// <summary>
        /// Sends the payload as a LinkTestWrite frame on a thread-pool task without waiting for any
        /// reply; LinkTestNotify frames from the device reach callers through LinkTestNotified.
        /// </summary>
        public Task LinkTestWriteAsync(byte[] rawData)
        {
            RawFrame writeFrame = new RawFrame(CommandId.LinkTestWrite, rawData);
            return Task.Run(() =>
                        {
                            protocol.Transmit(writeFrame.Data);
                        });
        }

        /// <summary>
        /// Maps the type byte from an inventory record to the data point class used for that
        /// parameter; a byte that matches no listed case gets DataPointBase, the same as Binary.
        /// </summary>
        internal static Type GetTypeFromByte(byte type)
        {
            switch ((DataPointType)type)
            {
                case DataPointType.Unused:
                    return typeof(DataPointCommand);
                case DataPointType.Binary:
                    return typeof(DataPointBase);
                case DataPointType.MilliSeconds:
                    return typeof(DataPointMilliSecond);
                case DataPointType.Seconds:
                    return typeof(DataPointSecond);
                case DataPointType.Minutes:
                    return typeof(DataPointMinute);
                case DataPointType.Hours:
                    return typeof(DataPointHour);
                case DataPointType.Permill:
                    return typeof(DataPointPermill);
                case DataPointType.Percent:
                    return typeof(DataPointPercent);
                case DataPointType.String:
                    return typeof(DataPointString);
                case DataPointType.Counter:
                    return typeof(DataPointNumber);
                case DataPointType.Enum:
                    return typeof(DataPointEnum);
                case DataPointType.OffOn:
                    return typeof(DataPointOnOff);
                case DataPointType.OffOnAuto:
                    return typeof(DataPointOnOffAuto);
                case DataPointType.TimeStampUtc:
                    return typeof(DataPointTimestampUtc);
                case DataPointType.TimeStampLocal:
                    return typeof(DataPointTimestampLocal);
                case DataPointType.Signed:
                    return typeof(DataPointSigned);
                default:
                    return typeof(DataPointBase);
            }
        }

        /// <summary>
        /// Holds no resources of its own.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
