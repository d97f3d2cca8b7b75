/*
 * Runs the client side of GATT over one HCI connection. It discovers services, characteristics and
 * descriptors, reads and writes attribute values, and confirms indications. Each request method
 * attaches a closure to the host controller's EventReceived, sends an ATT request through
 * Adapter.InvokeAndTranslate, and then blocks on WaitHandle.WaitAny. The wait ends on a matching
 * response, an ATT error, a disconnect, cancellation or GattcTransactionTimeout, and the handler
 * is removed in a finally block. Discovery, read and write hold the connection's attMtuLock
 * throughout, so within this class their request/response exchanges on one connection never
 * interleave. The Async methods run the blocking versions on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci.Att;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Adapter
{
    /// <summary>
    /// Client-side GATT operations bound to a single HciConnection; the constructor is internal, so
    /// instances come from code in this assembly.
    /// </summary>
    public sealed class Gattc : IGattc, IDisposable
    {
        private readonly HciConnection connection;
        private readonly ILog log;

        public IConnection Connection { get { return connection; } }
        public ILog Log { get { return log; } }

        /// <summary>
        /// Resolves the host controller on each access by casting the connection's adapter to
        /// Adapter; a direct cast like this throws InvalidCastException if the adapter is of
        /// another type.
        /// </summary>
        private HostController hostController { get { return ((Adapter) Connection.Adapter).HostController; } }

        /// <summary>
        /// Milliseconds each WaitAny below waits for one reply before throwing TimeoutException;
        /// 30000 is 30 seconds. Because it is a public field read at each wait, a change also
        /// affects the next wait of an operation already running.
        /// </summary>
        public int GattcTransactionTimeout = 30000;

        internal Gattc(HciConnection connection)
        {
            // The logger name carries the peer address and role so log lines from several
            // connections can be told apart.
            log = LogManager.GetLogger($"Talralor.Bluetooth.Hci.Adapter.Gattc({connection.Address}, {connection.Role})");
            this.connection = connection;
        }

        /// <summary>
        /// Discovers the peer's attribute layout in three nested phases and returns the filled
        /// table. First it finds services by paging Read By Group Type requests over 0x0001–0xFFFF.
        /// Then, for each service, it finds characteristics by paging Read By Type requests over
        /// the service's range. Finally, for each characteristic, it finds the descriptors between
        /// its value handle and the next characteristic, recording the handle of a 0x2902
        /// descriptor as HandleCccd. Any ATT error other than AttributeNotFound aborts with an
        /// exception, and no table is returned.
        /// </summary>
        public IGattcServiceTable ServiceDiscovery(CancellationToken cancellationToken = new CancellationToken())
        {
            // Held for the whole discovery so that no read or write from this class mixes its ATT
            // requests and responses with the discovery's on this connection.
            lock (connection.attMtuLock)
            {
                ushort nextStartingHandle = 0x0001;
                GattcServiceTable serviceTable = new GattcServiceTable(connection);

                // These wait events and result slots are captured by the handler closures. All
                // three phases share disconnectedEvent, errorResponseEvent, errorCode and
                // disconnectReason, while each phase has its own response event and result slot.
                HciErrorCode disconnectReason = HciErrorCode.UnspecifiedError;
                AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
                AttErrorCode errorCode = AttErrorCode.InvalidHandle;
                AutoResetEvent errorResponseEvent = new AutoResetEvent(false);
                AutoResetEvent readResponseEvent = new AutoResetEvent(false);
                AttReadByGroupTypeResponseEvent readByGroupTypeResponse = null;

                // Runs on whatever thread raises EventReceived. ConnectionEvents for another
                // connection handle are dropped; events that are not ConnectionEvents pass this
                // filter, so their EventId alone decides. The handler only stores the payload and
                // sets an event, leaving every decision to the waiting thread.
                EventHandler<BleEventReceivedEventArgs> eventHandler = ((s, e) =>
                {
                    ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                    if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                    if (e.Event.EventId == BleEventId.AttErrorResponse)
                    {
                        AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                        if (attErrorResponseEvent != null)
                        {
                            // The code is stored before the event is set, so the waiting thread
                            // reads it only after it has been woken.
                            errorCode = attErrorResponseEvent.ErrorCode;
                            errorResponseEvent.Set();
                        }
                    }
                    else if (e.Event.EventId == BleEventId.Disconnected)
                    {
                        DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                        // A Disconnected event counts only when its Status is Success; the Reason
                        // it carries is what ConnectionLostException reports.
                        if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                        {
                            disconnectReason = disconnectedEvent1.Reason;
                            disconnectedEvent.Set();
                        }
                    }
                    else if (e.Event.EventId == BleEventId.AttReadByGroupTypeResponse)
                    {
                        AttReadByGroupTypeResponseEvent attReadByGroupTypeResponseEvent = e.Event as AttReadByGroupTypeResponseEvent;
                        if (attReadByGroupTypeResponseEvent != null)
                        {
                            // The response object is kept whole so the waiting thread can walk its
                            // list and take the last entry for paging.
                            readByGroupTypeResponse = attReadByGroupTypeResponseEvent;
                            readResponseEvent.Set();
                        }
                    }
                });

                try
                {
                    // Subscribed before the first request is sent so a quick reply is not missed.
                    hostController.EventReceived += eventHandler;

                    while (true)
                    {
                        // Clears signals left over from the previous round so the coming wait only
                        // reacts to the reply to this request. disconnectedEvent is not reset, so
                        // a disconnect seen at any point stays pending until a wait takes it.
                        errorResponseEvent.Reset();
                        readResponseEvent.Reset();
                        readByGroupTypeResponse = null;

                        // Requests groups of type 0x2800 from nextStartingHandle through 0xFFFF,
                        // with the type sent as little-endian UUID bytes.
                        Adapter.InvokeAndTranslate(() =>
                        {
                            hostController.AttReadByGroupTypeRequest(
                                connection.Handle,
                                nextStartingHandle,
                                0xffff,
                                new Uuid("2800").GetData(Endianness.LittleEndian));
                        }, true);

                        // When several handles are signaled, WaitAny returns the lowest index, so
                        // a response that has already arrived is handled before a disconnect, an
                        // error or cancellation. A canceled token's WaitHandle becomes signaled,
                        // which ends the wait.
                        WaitHandle[] handles = {readResponseEvent, disconnectedEvent, errorResponseEvent, cancellationToken.WaitHandle};
                        int index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                        if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting ReadByGroupTypeResponse");
                        // Cancellation during discovery surfaces as a plain Exception, while read
                        // and write throw OperationCanceledException.
                        if (handles[index] == cancellationToken.WaitHandle) throw new Exception("Service discovery canceled");
                        // Carries the reason recorded by the handler when the Disconnected event
                        // arrived.
                        if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                        if (handles[index] == errorResponseEvent)
                        {
                            // AttributeNotFound means the peer has nothing at or after the
                            // requested start handle, so it ends this phase normally instead of
                            // failing it.
                            if (errorCode == AttErrorCode.AttributeNotFound) break;
                            throw new AttErrorException(errorCode, $"Service discovery failed with error '{errorCode}'");
                        }
                        if (handles[index] == readResponseEvent)
                        {
                            // An empty list is also taken as the end of the service list.
                            if (readByGroupTypeResponse.List.Count == 0) break;
                            foreach (var data in readByGroupTypeResponse.List)
                            {
                                // Each entry's value is the service UUID in little-endian byte
                                // order; its attribute handle and end group handle bound the range
                                // searched by the later phases.
                                Uuid serviceUuid = new Uuid(data.Value, Endianness.LittleEndian);
                                serviceTable.AddService(new GattcService(connection, serviceUuid, data.AttributeHandle, data.EndGroupHandle));
                                Log.Debug($"Service discovered - (UUID:{serviceUuid} Start:{data.AttributeHandle} End:{data.EndGroupHandle})");
                            }

                            // Paging continues just past the end group handle of the table's last
                            // service. Example: a last end handle of 0x0020 makes the next request
                            // start at 0x0021. An end of 0xFFFF means the handle space is
                            // exhausted, and stopping there also keeps the +1 from wrapping the
                            // ushort to 0x0000.
                            ushort nextEndingHandle = ((GattcService) serviceTable.Services.Last()).EndGroupHandle;
                            if (nextEndingHandle == 0xffff) break;
                            nextStartingHandle = (ushort) (nextEndingHandle + 1);
                        }
                    }
                }
                finally
                {
                    // Removing the handler in finally keeps a failed or canceled phase from
                    // leaving its closure attached to the controller.
                    hostController.EventReceived -= eventHandler;
                }

                // Characteristic and descriptor discovery run service by service, with fresh
                // response slots but the same error, disconnect and cancellation signals as the
                // service phase.
                foreach (GattcService service in serviceTable.Services)
                {
                    // The search for this service begins at its own declaration handle and is
                    // bounded by its end group handle.
                    nextStartingHandle = service.AttributeHandle;

                    AutoResetEvent processResponseEvent = new AutoResetEvent(false);
                    AttReadByTypeResponseEvent readByTypeResponse = null;

                    // Same filter and dispatch as the service phase, but this handler reacts to
                    // Read By Type responses.
                    EventHandler<BleEventReceivedEventArgs> eventHandler2 = ((s, e) =>
                    {
                        ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                        if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                        if (e.Event.EventId == BleEventId.AttErrorResponse)
                        {
                            AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                            if (attErrorResponseEvent != null)
                            {
                                errorCode = attErrorResponseEvent.ErrorCode;
                                errorResponseEvent.Set();
                            }
                        }
                        else if (e.Event.EventId == BleEventId.Disconnected)
                        {
                            DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                            if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                            {
                                disconnectReason = disconnectedEvent1.Reason;
                                disconnectedEvent.Set();
                            }
                        }
                        else if (e.Event.EventId == BleEventId.AttReadByTypeResponse)
                        {
                            AttReadByTypeResponseEvent attReadByTypeResponseEvent = e.Event as AttReadByTypeResponseEvent;
                            if (attReadByTypeResponseEvent != null)
                            {
                                readByTypeResponse = attReadByTypeResponseEvent;
                                processResponseEvent.Set();
                            }
                        }
                    });

                    try
                    {
                        hostController.EventReceived += eventHandler2;

                        while (true)
                        {
                            // Reset before each request so a signal or result from the previous
                            // page cannot end this wait early.
                            errorResponseEvent.Reset();
                            processResponseEvent.Reset();
                            readByTypeResponse = null;

                            // Reads attributes of type 0x2803 within the current service's range.
                            Adapter.InvokeAndTranslate(() =>
                            {
                                hostController.AttReadByTypeRequest(
                                    connection.Handle,
                                    nextStartingHandle,
                                    service.EndGroupHandle,
                                    new Uuid("2803").GetData(Endianness.LittleEndian));
                            }, true);

                            // Here the response is first and an error response outranks a
                            // disconnect, so a reply already received is handled even if a
                            // disconnect follows it.
                            WaitHandle[] handles = {processResponseEvent, errorResponseEvent, disconnectedEvent, cancellationToken.WaitHandle};
                            int index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                            if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting ReadByTypeResponse");
                            if (handles[index] == cancellationToken.WaitHandle) throw new Exception("Service discovery canceled");
                            if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                            if (handles[index] == errorResponseEvent)
                            {
                                // As in the service phase, AttributeNotFound ends the search for
                                // this service without failing discovery.
                                if (errorCode == AttErrorCode.AttributeNotFound) break;
                                throw new AttErrorException(errorCode, $"Service discovery failed with error '{errorCode}'");
                            }
                            if (handles[index] == processResponseEvent)
                            {
                                if (readByTypeResponse.List.Count == 0) break;
                                foreach (var data in readByTypeResponse.List)
                                {
                                    // Each entry's value is parsed as follows: byte 0 holds the
                                    // property flags, bytes 1–2 the little-endian value handle,
                                    // and the remaining bytes the characteristic UUID. Example: a
                                    // 5-byte value yields a 2-byte UUID, and a 19-byte value
                                    // yields a 16-byte UUID.
                                    CharacteristicProperties properties = (CharacteristicProperties) data.Value[0];
                                    ushort valueHandle = BufferAccess.ReadUInt16LittleEndian(data.Value, 1);
                                    byte[] uuid = new byte[data.Value.Length - 3];
                                    Array.Copy(data.Value, 3, uuid, 0, uuid.Length);

                                    Uuid characteristicUuid = new Uuid(uuid, Endianness.LittleEndian);
                                    // The entry's attribute handle becomes the characteristic's
                                    // start handle, which the descriptor phase uses to bound the
                                    // previous characteristic's range.
                                    service.AddCharacteristic(new GattcCharacteristic(service, characteristicUuid, properties, data.AttributeHandle, valueHandle));
                                    Log.Debug($"Characteristic detected - UUID:{characteristicUuid} Value Handle:{valueHandle} Declaration Handle:{data.AttributeHandle}");
                                }

                                // The next page starts after the last declaration handle returned.
                                // Example: in a service ending at 0x0030, a last declaration at
                                // 0x0012 gives a next start of 0x0013; a declaration at or past
                                // 0x0030 ends the loop.
                                ushort lastCharacteristicHandle = readByTypeResponse.List.Last().AttributeHandle;
                                if (lastCharacteristicHandle >= service.EndGroupHandle) break;
                                nextStartingHandle = (ushort) (lastCharacteristicHandle + 1);
                            }
                        }

                        // Descriptor ranges depend on Characteristics being in handle order, since
                        // each characteristic's range ends one handle before the next entry's
                        // start handle.
                        for (int i = 0; i < service.Characteristics.Count; i++)
                        {
                            GattcCharacteristic characteristic = (GattcCharacteristic) service.Characteristics[i];
                            // Each characteristic gets its own response slot and handler, which
                            // are attached and removed around its own descriptor search.
                            AutoResetEvent responseEvent = new AutoResetEvent(false);
                            AttFindInformationResponseEvent findInformationResponse = null;

                            EventHandler<BleEventReceivedEventArgs> eventHandler3 = ((s, e) =>
                            {
                                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                                if (e.Event.EventId == BleEventId.AttErrorResponse)
                                {
                                    AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                                    if (attErrorResponseEvent != null)
                                    {
                                        errorCode = attErrorResponseEvent.ErrorCode;
                                        errorResponseEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.Disconnected)
                                {
                                    DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                                    if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                                    {
                                        disconnectReason = disconnectedEvent1.Reason;
                                        disconnectedEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.AttFindInformationResponse)
                                {
                                    AttFindInformationResponseEvent attFindInformationResponseEvent = e.Event as AttFindInformationResponseEvent;
                                    if (attFindInformationResponseEvent != null)
                                    {
                                        findInformationResponse = attFindInformationResponseEvent;
                                        responseEvent.Set();
                                    }
                                }
                            });

                            try
                            {
                                hostController.EventReceived += eventHandler3;

                                // Descriptors lie between the characteristic's value handle and
                                // the next characteristic's declaration, or the service end for
                                // the last characteristic. Example: a value handle of 0x0012 with
                                // the next declaration at 0x0015 gives the range 0x0013–0x0014.
                                nextStartingHandle = (ushort) (characteristic.HandleValue + 1);
                                ushort endingHandle = i + 1 < service.Characteristics.Count ? (ushort) (((GattcCharacteristic) service.Characteristics[i + 1]).StartHandle - 1) : service.EndGroupHandle;
                                // A characteristic whose value handle is the last handle of its
                                // range has no room for descriptors, so no request is sent; the
                                // continue still passes through the finally that removes the
                                // handler.
                                if (nextStartingHandle > endingHandle) continue;

                                while (true)
                                {
                                    errorResponseEvent.Reset();
                                    responseEvent.Reset();
                                    findInformationResponse = null;

                                    Adapter.InvokeAndTranslate(() =>
                                    {
                                        // Asks for the handle/UUID pairs in the current window of
                                        // this characteristic's range.
                                        hostController.AttFindInformationRequest(connection.Handle, nextStartingHandle, endingHandle);
                                    }, true);

                                    WaitHandle[] handles = { responseEvent, errorResponseEvent, disconnectedEvent, cancellationToken.WaitHandle };
                                    int index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                                    if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting FindInformationResponse");
                                    if (handles[index] == cancellationToken.WaitHandle) throw new Exception("Service discovery canceled");
                                    if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                                    if (handles[index] == errorResponseEvent)
                                    {
                                        // AttributeNotFound ends the search for this
                                        // characteristic only; discovery moves on to the next one.
                                        if (errorCode == AttErrorCode.AttributeNotFound) break;
                                        throw new AttErrorException(errorCode, $"Service discovery failed with error '{errorCode}'");
                                    }
                                    if (handles[index] == responseEvent)
                                    {
                                        if (findInformationResponse.List.Count == 0) break;

                                        foreach (var data in findInformationResponse.List)
                                        {
                                            // Only a 2-byte UUID equal to 0x2902 is recorded as
                                            // the characteristic's CCCD handle; if several match,
                                            // the last one found wins. Other descriptors are only
                                            // logged.
                                            if (data.Uuid.Length == 2 && data.Uuid.Equals(new Uuid("2902")))
                                            {
                                                characteristic.HandleCccd = data.AttributeHandle;
                                            }
                                            Log.Debug($"Descriptor discovered: UUID:{data.Uuid} Handle:{data.AttributeHandle}");
                                        }

                                        // Pages like the characteristic phase: it stops once the
                                        // last returned handle reaches the range end, and
                                        // otherwise resumes one handle past it.
                                        ushort lastDescriptorHandle = findInformationResponse.List.Last().AttributeHandle;
                                        if (lastDescriptorHandle >= endingHandle) break;
                                        nextStartingHandle = (ushort) (lastDescriptorHandle + 1);
                                    }
                                }
                            }
                            finally
                            {
                                hostController.EventReceived -= eventHandler3;
                            }
                        }
                    }
                    finally
                    {
                        hostController.EventReceived -= eventHandler2;
                    }
                }

                // Reached only when all three phases have ended through AttributeNotFound, empty
                // lists or reaching their range ends.
                return serviceTable;
            }
        }

        /// <summary>
        /// Runs the blocking discovery on the thread pool. A token already canceled when Task.Run
        /// is called cancels the task without starting it; a later cancellation is seen by the
        /// waits inside ServiceDiscovery.
        /// </summary>
        public Task<IGattcServiceTable> ServiceDiscoveryAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.Run(() => ServiceDiscovery(cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Reads one attribute value and returns the concatenated bytes. It sends a Read Request,
        /// then follows with Read Blob Requests at growing offsets while each reply fills a whole
        /// packet. It throws when a wait ends on a timeout, cancellation, disconnect or ATT error
        /// instead of data.
        /// </summary>
        public byte[] ReadAttribute(ushort handle, CancellationToken cancellationToken = new CancellationToken())
        {
            // Serializes the whole read, including every blob round, with the other ATT operations
            // of this class on this connection.
            lock (connection.attMtuLock)
            {
                // result accumulates the value across rounds, while data holds only the payload of
                // the latest reply, as written by the handler.
                byte[] result = null;

                HciErrorCode disconnectReason = HciErrorCode.UnspecifiedError;
                AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
                AttErrorCode errorCode = AttErrorCode.InvalidHandle;
                AutoResetEvent errorResponseEvent = new AutoResetEvent(false);
                byte[] data = null;
                AutoResetEvent dataEvent = new AutoResetEvent(false);

                EventHandler<BleEventReceivedEventArgs> eventHandler = ((s, e) =>
                {
                    ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                    if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                    if (e.Event.EventId == BleEventId.AttErrorResponse)
                    {
                        AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                        if (attErrorResponseEvent != null)
                        {
                            errorCode = attErrorResponseEvent.ErrorCode;
                            errorResponseEvent.Set();
                        }
                    }
                    else if (e.Event.EventId == BleEventId.Disconnected)
                    {
                        DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                        if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                        {
                            disconnectReason = disconnectedEvent1.Reason;
                            disconnectedEvent.Set();
                        }
                    }
                    else if (e.Event.EventId == BleEventId.AttReadResponse || e.Event.EventId == BleEventId.AttReadBlobResponse)
                    {
                        AttReadResponseEvent attReadResponseEvent = e.Event as AttReadResponseEvent;
                        if (attReadResponseEvent != null)
                        {
                            data = attReadResponseEvent.Data;
                        }
                        else
                        {
                            AttReadBlobResponseEvent attReadBlobResponseEvent = e.Event as AttReadBlobResponseEvent;
                            if (attReadBlobResponseEvent != null)
                            {
                                data = attReadBlobResponseEvent.Data;
                            }
                            else
                            {
                                return;
                            }
                        }

                        dataEvent.Set();
                    }
                });

                try
                {
                    hostController.EventReceived += eventHandler;

                    // The level check avoids formatting the message when debug logging is off.
                    if (Log.Level >= LogLevel.DEBUG)
                    {
                        Log.Debug($"Read attribute - Handle:{handle}");
                    }

                    dataEvent.Reset();
                    Adapter.InvokeAndTranslate(() =>
                    {
                        hostController.AttReadRequest(Connection.Handle, handle);
                    }, true);

                    while (true)
                    {
                        // Rebuilt on each round; every round waits for the reply to the request
                        // sent just before it.
                        WaitHandle[] handles = {dataEvent, errorResponseEvent, disconnectedEvent, cancellationToken.WaitHandle};
                        int index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                        if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting ReadResponse");
                        if (handles[index] == cancellationToken.WaitHandle) throw new OperationCanceledException("Read canceled");
                        if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                        // Unlike discovery, any ATT error here fails the read, AttributeNotFound
                        // included.
                        if (handles[index] == errorResponseEvent) throw new AttErrorException(errorCode, $"Read failed with with ATT error {errorCode}");
                        if (handles[index] == dataEvent)
                        {
                            // The first reply becomes the result directly; later replies are
                            // appended by copying both parts into a new array.
                            if (result == null)
                            {
                                result = data;
                            }
                            else
                            {
                                byte[] readResult = new byte[result.Length + data.Length];
                                result.CopyTo(readResult, 0);
                                data.CopyTo(readResult, result.Length);
                                result = readResult;
                            }

                            // A Read or Read Blob response carries at most AttMtu − 1 value bytes
                            // after its 1-byte opcode, so a shorter payload means the value is
                            // complete. Example: with AttMtu 23, a 22-byte reply triggers a Read
                            // Blob at offset 22, and a following 10-byte reply ends the read with
                            // 32 bytes. A zero-length blob reply also ends it.
                            if (data.Length < Connection.AttMtu - 1)
                            {
                                if (Log.Level >= LogLevel.DEBUG)
                                {
                                    Log.Debug($"Read attribute success - Handle:{handle} Data:0x{BinaryString.ToString(result)}");
                                }
                                return result;
                            }

                            // Reset before the blob request so only its reply counts; the offset
                            // sent is the number of bytes gathered so far, cast to ushort.
                            dataEvent.Reset();
                            Adapter.InvokeAndTranslate(() =>
                            {
                                hostController.AttReadBlobRequest(Connection.Handle, handle, (ushort) result.Length);
                            }, true);
                            // Goes back to wait for the blob reply with the same set of handles.
                            continue;
                        }

                        throw new Exception("Unexpected event in attribute read");
                    }
                }
                catch (Exception ex)
                {
                    if (Log.Level >= LogLevel.DEBUG)
                    {
                        // Uses the exception type name when the message is null.
                        Log.Debug($"Read attribute failed - Handle:{handle} Error:{ex.Message ?? ex.GetType().ToString()}");
                    }
                    // Rethrows with the original stack after logging; the finally still removes
                    // the handler.
                    throw;
                }
                finally
                {
                    hostController.EventReceived -= eventHandler;
                }
            }
        }

        /// <summary>
        /// Thread-pool wrapper over ReadAttribute, with the same cancellation behavior as
        /// ServiceDiscoveryAsync.
        /// </summary>
        public Task<byte[]> ReadAttributeAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.Run(() => ReadAttribute(handle, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Writes a value in one of three ways. A Write Command awaits no reply; a Write Request
        /// waits for a Write Response; a queued write sends the data in Prepare Write chunks
        /// followed by an Execute Write. The first two throw before sending when the data does not
        /// fit one packet, while the queued form splits the data instead.
        /// </summary>
        public void WriteAttribute(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken())
        {
            lock (connection.attMtuLock)
            {
                try
                {
                    if (Log.Level >= LogLevel.DEBUG)
                    {
                        Log.Debug($"Write attribute - Handle:{handle}, Type:{writeType}, Data:0x{BinaryString.ToString(data)}");
                    }

                    switch (writeType)
                    {
                        case WriteType.WithoutResponse:
                            // A Write Command or Write Request packet spends 3 bytes on opcode and
                            // handle, so at most AttMtu − 3 value bytes fit; with AttMtu 23 that
                            // is 20.
                            if (data.Length > Connection.AttMtu - 3) throw new Exception($"Write Command length of {data.Length} not supported");
                            // No ATT reply is waited for; the write is over once this call
                            // returns.
                            Adapter.InvokeAndTranslate(() =>
                            {
                                hostController.AttWriteCommand(Connection.Handle, handle, data);
                            }, true);
                            break;
                        case WriteType.WithResponse:
                        {
                            if (data.Length > Connection.AttMtu - 3) throw new Exception($"Write Request length of {data.Length} not supported");

                            HciErrorCode disconnectReason = HciErrorCode.UnspecifiedError;
                            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
                            AttErrorCode errorCode = AttErrorCode.InvalidHandle;
                            AutoResetEvent errorResponseEvent = new AutoResetEvent(false);
                            AutoResetEvent responseEvent = new AutoResetEvent(false);

                            // Besides errors and disconnects, this handler reacts only to Write
                            // Responses; a Write Response carries no payload, so only its arrival
                            // is signaled.
                            EventHandler<BleEventReceivedEventArgs> eventHandler = ((s, e) =>
                            {
                                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                                if (e.Event.EventId == BleEventId.AttErrorResponse)
                                {
                                    AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                                    if (attErrorResponseEvent != null)
                                    {
                                        errorCode = attErrorResponseEvent.ErrorCode;
                                        errorResponseEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.Disconnected)
                                {
                                    DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                                    if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                                    {
                                        disconnectReason = disconnectedEvent1.Reason;
                                        disconnectedEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.AttWriteResponse)
                                {
                                    if (e.Event is AttWriteResponseEvent)
                                    {
                                        responseEvent.Set();
                                    }
                                }
                            });

                            try
                            {
                                // The handler is attached before the request is sent so the reply
                                // cannot arrive unseen.
                                hostController.EventReceived += eventHandler;
                                responseEvent.Reset();
                                Adapter.InvokeAndTranslate(() =>
                                {
                                    hostController.AttWriteRequest(Connection.Handle, handle, data);
                                }, true);

                                WaitHandle[] handles = {responseEvent, errorResponseEvent, disconnectedEvent, cancellationToken.WaitHandle};
                                int index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                                if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting WriteResponse");
                                if (handles[index] == cancellationToken.WaitHandle) throw new OperationCanceledException("Write canceled");
                                if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                                if (handles[index] == errorResponseEvent) throw new AttErrorException(errorCode, $"Write failed with with ATT error {errorCode}");
                                if (handles[index] != responseEvent) throw new Exception("Unexpected event in attribute write");
                            }
                            finally
                            {
                                hostController.EventReceived -= eventHandler;
                            }
                            break;
                        }
                        case WriteType.Queued:
                        {
                            // offset is both the position reached in data and the value offset
                            // sent with each Prepare Write.
                            ushort offset = 0;
                            // A Prepare Write packet spends 5 bytes on opcode, handle and offset,
                            // so each chunk holds AttMtu − 5 bytes. Example: with AttMtu 23 and 40
                            // bytes of data, chunks of 18, 18 and 4 bytes go at offsets 0, 18 and
                            // 36, followed by the Execute Write.
                            int chunkSize = Connection.AttMtu - 5;

                            HciErrorCode disconnectReason = HciErrorCode.UnspecifiedError;
                            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
                            AttErrorCode errorCode = AttErrorCode.InvalidHandle;
                            AutoResetEvent errorResponseEvent = new AutoResetEvent(false);
                            AutoResetEvent prepareResponseEvent = new AutoResetEvent(false);
                            AutoResetEvent executeResponseEvent = new AutoResetEvent(false);

                            EventHandler<BleEventReceivedEventArgs> eventHandler = ((s, e) =>
                            {
                                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle) return;

                                if (e.Event.EventId == BleEventId.AttErrorResponse)
                                {
                                    AttErrorResponseEvent attErrorResponseEvent = e.Event as AttErrorResponseEvent;
                                    if (attErrorResponseEvent != null)
                                    {
                                        errorCode = attErrorResponseEvent.ErrorCode;
                                        errorResponseEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.Disconnected)
                                {
                                    DisconnectedEvent disconnectedEvent1 = e.Event as DisconnectedEvent;
                                    if (disconnectedEvent1 != null && disconnectedEvent1.Status == HciErrorCode.Success)
                                    {
                                        disconnectReason = disconnectedEvent1.Reason;
                                        disconnectedEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.AttPrepareWriteResponse)
                                {
                                    if (e.Event is AttPrepareWriteResponseEvent)
                                    {
                                        prepareResponseEvent.Set();
                                    }
                                }
                                else if (e.Event.EventId == BleEventId.AttExecuteWriteResponse)
                                {
                                    if (e.Event is AttExecuteWriteResponseEvent)
                                    {
                                        executeResponseEvent.Set();
                                    }
                                }
                            });

                            try
                            {
                                hostController.EventReceived += eventHandler;

                                WaitHandle[] handles;
                                int index;
                                // Each pass sends exactly one request: the next Prepare Write
                                // while data remains, and otherwise the Execute Write. The loop
                                // repeats while the reply is a Prepare Write Response and leaves
                                // after the Execute Write Response. Empty data goes straight to
                                // the Execute Write.
                                do
                                {
                                    if (offset < data.Length)
                                    {
                                        int i = Math.Min(chunkSize, data.Length - offset);
                                        byte[] segment = new byte[i];
                                        Array.Copy(data, offset, segment, 0, i);
                                        // Reset right before sending so the previous chunk's reply
                                        // cannot be mistaken for this one's.
                                        prepareResponseEvent.Reset();
                                        Adapter.InvokeAndTranslate(() =>
                                        {
                                            hostController.AttPrepareWrite(Connection.Handle, handle, offset, segment);
                                        }, true);
                                        // Advanced after the request is issued so the next pass
                                        // sends the following chunk.
                                        offset += (ushort) i;
                                    }
                                    else
                                    {
                                        executeResponseEvent.Reset();
                                        Adapter.InvokeAndTranslate(() =>
                                        {
                                            hostController.AttExecuteWrite(Connection.Handle, 0x01);
                                        }, true);
                                    }

                                    // Because WaitAny returns the lowest signaled index, an
                                    // Execute Write Response listed first ends the loop even if a
                                    // prepare signal is also set.
                                    handles = new WaitHandle[] {executeResponseEvent, prepareResponseEvent, errorResponseEvent, disconnectedEvent, cancellationToken.WaitHandle};
                                    index = WaitHandle.WaitAny(handles, GattcTransactionTimeout);
                                    if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Protocol timeout while expecting PrepareWriteResponse/ExecuteWriteResponse");
                                    if (handles[index] == cancellationToken.WaitHandle) throw new OperationCanceledException("Write canceled");
                                    if (handles[index] == disconnectedEvent) throw new ConnectionLostException(disconnectReason);
                                    if (handles[index] == errorResponseEvent) throw new AttErrorException(errorCode, $"Write failed with with ATT error {errorCode}");
                                } while (handles[index] == prepareResponseEvent);

                                // Reached after the loop ends on an event that is neither a
                                // Prepare Write Response nor one of the cases thrown above.
                                if (handles[index] != executeResponseEvent) throw new Exception("Unexpected event in attribute write");
                            }
                            finally
                            {
                                hostController.EventReceived -= eventHandler;
                            }
                            break;
                        }
                        default:
                            // An undefined WriteType value fails before anything is sent; the
                            // catch below logs it and rethrows.
                            throw new ArgumentOutOfRangeException(nameof(writeType), writeType, null);
                    }

                    if (Log.Level >= LogLevel.DEBUG)
                    {
                        Log.Debug($"Write attribute success - Handle:{handle}");
                    }
                }
                catch (Exception ex)
                {
                    // Logs any failure from the chosen write path, including the size and type
                    // checks, before rethrowing it with its original stack.
                    if (Log.Level >= LogLevel.DEBUG)
                    {
                        Log.Debug($"Write attribute failed - Handle:{handle} Error:{ex.Message ?? ex.GetType().ToString()}");
                    }
                    throw;
                }
            }
        }

        public Task WriteAttributeAsync(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken())
        {
            // Thread-pool wrapper over WriteAttribute, with the same cancellation behavior as the
            // other Async methods.
            return Task.Run(() => WriteAttribute(handle, data, writeType, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Sends an ATT Handle Value Confirmation without waiting for a reply and without taking
        /// attMtuLock. The confirmation carries no attribute handle, so only the connection handle
        /// goes to the controller, and handle is used for logging.
        /// </summary>
        public void ConfirmIndication(ushort handle, CancellationToken cancellationToken = new CancellationToken())
        {
            if (Log.Level >= LogLevel.DEBUG)
            {
                Log.Debug($"Confirm indication - Handle:{handle}");
            }

            Adapter.InvokeAndTranslate(() =>
            {
                hostController.AttIndicationConfirmation(Connection.Handle);
            }, true);
        }

        public Task ConfirmIndicationAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken())
        {
            // Thread-pool wrapper over ConfirmIndication.
            return Task.Run(() => ConfirmIndication(handle, cancellationToken), cancellationToken);
        }

        public void Dispose()
        {
        }
    }
}
