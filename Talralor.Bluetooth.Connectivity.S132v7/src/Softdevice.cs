/*
 * Drives a BLE stack reached through an ITransport. Each public command encodes its arguments into
 * a CommandPacket, sends it, and blocks until the matching response frame arrives or
 * ResponseTimeout runs out. It then decodes a 4-byte result code and any output values. Requests
 * are serialized by locking the instance, and a temporary FrameReceived handler picks out the
 * reply whose first byte is 1 and whose second byte matches the command id. Frames whose first
 * byte is 2 are parsed into typed BleEvent objects, logged, and queued on a FIFO worker that
 * raises EventReceived. Dispose detaches from the transport and disposes that worker.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    using System;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Core.Hci;
    using Talralor.Bluetooth.Connectivity.Transport;
    using System.Text;
    using Talralor.DotNETLibrary.Utility;
    using Talralor.DotNETLibrary.Log;
    using System.Collections.Generic;
    using System.Linq;
    using S132v7.Gap;
    using S132v7.Gatts;
    using S132v7.Gattc;
    using System.Threading;
    
    
    /// <summary>
    /// Request/response traffic and asynchronous events arrive on the same FrameReceived stream of
    /// one transport and are told apart by the first data byte: 1 for a command reply, 2 for an
    /// event. An instance subscribes its event handler once in the constructor and keeps it until
    /// Dispose, while each command adds and removes its own short-lived handler.
    /// </summary>
    public class Softdevice : IDisposable , ISoftdevice
    {
        
        /// <summary>
        /// The event handler executing the upstream delegate.
        /// </summary>
        private System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> EventReceivedEventHandler = delegate(object sender, BleEventReceivedEventArgs e)
            {
            };
        /// <summary>
        /// Prefix for logged incoming events: LogAndDispatchEvent puts it in front of the event's
        /// text, so event lines start with "&lt;- ".
        /// </summary>
        private const string ReceiveIndicator = "<- ";
        /// <summary>
        /// Prefix for logged outgoing commands. _request writes it in front of the command id,
        /// followed by the request and response bytes in hex when there are any.
        /// </summary>
        private const string SendIndicator = "-> ";
        
        /// <summary>
        /// Milliseconds the constructor assigns to ResponseTimeout. _request passes the current
        /// value to WaitOne, so with this default a command whose reply has not arrived 500 ms
        /// after sending throws TimeoutException.
        /// </summary>
        private const int DefaultResponseTimeout = 500;
        
        /// <summary>
        /// Backing field of Transport. It is assigned once in the constructor and then read by
        /// every request, by Dispose and by ToString.
        /// </summary>
        private Transport.ITransport transport = null;
        
        /// <summary>
        /// Response wait in milliseconds. It holds 0 only until the constructor sets it to
        /// DefaultResponseTimeout, and it is read fresh for each request.
        /// </summary>
        private int responseTimeout = 0;
        
        /// <summary>
        /// Handed to EventInvokeHelper.InvokeHandler together with every dispatched event.
        /// </summary>
        private int eventDispatchDurationLimit = 250;
        
        /// <summary>
        /// Logger named after the class plus the optional instance name. It receives one line per
        /// completed command, a warning per timeout or unknown event, and one line per event at the
        /// level chosen for it.
        /// </summary>
        private readonly Talralor.DotNETLibrary.Log.ILog log;
        
        /// <summary>
        /// Work queue that LogAndDispatchEvent posts subscriber calls to. It is created with the
        /// thread priority given to the constructor and disposed in Dispose.
        /// </summary>
        private readonly Talralor.DotNETLibrary.Utility.FifoExecution eventFifo;

        /// <summary>
        /// Dispose
        /// </summary>
        private bool disposed = false;
        
        /// <summary>
        /// The setter is private, so the transport can only be the one handed to the constructor.
        /// </summary>
        public Talralor.Bluetooth.Connectivity.Transport.ITransport Transport
        {
            get
            {
                return this.transport;
            }
            private set
            {
                this.transport = value;
            }
        }
        
        /// <summary>
        /// Read by _request on each call, so a change applies to the next command. WaitOne treats
        /// -1 as waiting forever and rejects other negative values with
        /// ArgumentOutOfRangeException. A value of 0 makes a command succeed only if its reply was
        /// signalled between SendFrame and WaitOne.
        /// </summary>
        public int ResponseTimeout
        {
            get
            {
                return this.responseTimeout;
            }
            set
            {
                this.responseTimeout = value;
            }
        }
        
        /// <summary>
        /// Specify maximum duration in milliseconds that event is allowed to block internal BLE event dispatch thread.
        /// To fully disable blocking detection, specify 0. Default is 250 ms.
        /// </summary>
        public int EventDispatchDurationLimit
        {
            get
            {
                // Read inside each queued work item when it runs, not when the event is queued, so
                // a change also affects events still waiting in the queue.
                return this.eventDispatchDurationLimit;
            }
            set
            {
                this.eventDispatchDurationLimit = value;
            }
        }
        
        /// <summary>
        /// Exposes the same logger that _request and LogAndDispatchEvent write to.
        /// </summary>
        public Talralor.DotNETLibrary.Log.ILog Log
        {
            get
            {
                return this.log;
            }
        }
        
        /// <summary>
        /// Private accessor for the event worker. Dispose copies it into a local before disposing
        /// it.
        /// </summary>
        private Talralor.DotNETLibrary.Utility.FifoExecution EventFifo
        {
            get
            {
                return this.eventFifo;
            }
        }
        
        /// <summary>
        /// The custom add and remove accessors update the delegate field without taking a lock, so
        /// subscribing from one thread while events are dispatched on another does not need to
        /// block.
        /// </summary>
        public event System.EventHandler<BleEventReceivedEventArgs> EventReceived
        {
            add
            {
                // Takes a snapshot of the current delegate. The loop builds the combined delegate
                // from that snapshot and publishes it only if the field still holds the same
                // snapshot.
                System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler = this.EventReceivedEventHandler;
                System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler3 = ((System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs>)(System.Delegate.Combine(handler2, value)));
                    // CompareExchange returns the value it found. If another thread replaced the
                    // field after the snapshot, that value differs from handler2, becomes the new
                    // snapshot, and the combine is retried, so concurrent subscriptions are never
                    // lost.
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs>>(ref this.EventReceivedEventHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added returns the list unchanged, so the field keeps its value.
                System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler = this.EventReceivedEventHandler;
                System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs> handler3 = ((System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs>)(System.Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<Talralor.Bluetooth.Connectivity.S132v7.BleEventReceivedEventArgs>>(ref this.EventReceivedEventHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// Steps run in a fixed order. The logger, ResponseTimeout and the event worker all exist
        /// before the transport is reset and FrameReceived is subscribed, so an event arriving
        /// right after subscription can already be logged and queued. A null transport fails with
        /// NullReferenceException at Reset, after the logger and worker have been created.
        /// </summary>
        public Softdevice(Talralor.Bluetooth.Connectivity.Transport.ITransport transport, string instanceName = null, System.Threading.ThreadPriority threadPriority = System.Threading.ThreadPriority.Normal)
        {
            // An instance name of "Left" yields the logger name
            // "Talralor.Bluetooth.Connectivity.S132v7.Softdevice (Left)". Null yields the bare
            // class name, which lets several instances log under separate names.
            string instanceNameInfo = (instanceName != null)
                        ? (" (" + (instanceName + ")"))
                        : string.Empty;
            this.log = Talralor.DotNETLibrary.Log.LogManager.GetLogger((("Talralor.Bluetooth.Connectivity.S132v7.Softdevice" + instanceNameInfo)));
            Talralor.Bluetooth.Connectivity.S132v7.Utility.CheckReferences(false);
            this.TryActivateS132();
            this.ResponseTimeout = Softdevice.DefaultResponseTimeout;
            this.eventFifo = new Talralor.DotNETLibrary.Utility.FifoExecution(threadPriority);
            this.Transport = transport;
            // Reset runs before this instance subscribes to frames, so nothing the transport
            // delivers during the reset reaches TransportFrameReceivedS132.
            this.Transport.Reset();
            this.TryActivateS132();
            // Stays subscribed until Dispose. Every command reply also passes through this handler
            // and is dropped there by its first-byte check.
            this.Transport.FrameReceived += this.TransportFrameReceivedS132;
        }

        #region BLE commands


        /// <summary>
        /// Executes ecb_block_encrypt, see nrf_soc.h.
        /// </summary>
        /// <param name="key">Encryption key.</param>
        /// <param name="clearText">Cleartext.</param>
        /// <param name="cipherText">Output. Ciphertext.</param>
        /// <returns>Housekeeping result.</returns>
        public Result EcbBlockEncrypt(byte[] key, byte[] clearText, out byte[] cipherText)
        {
            // Like most commands, it starts with TryActivateS132, so any exception from
            // EnsureUnlocked stops the call before a frame is built or sent.
            this.TryActivateS132();
            // Allocated before the request, so when the result is not success the caller still
            // gets a 16-byte array, all zeros.
            cipherText = new byte[ 16];

            CommandPacket req = new CommandPacket(BleCommandId.SD_ECB_BLOCK_ENCRYPT);
            // A presence byte for the encryption block comes first, then the raw key and cleartext
            // bytes with no length prefix. The amount sent therefore depends entirely on the sizes
            // of the arrays the caller passes.
            req.Add(((byte)(1)));
            req.Add(key);
            req.Add(clearText);

            CommandPayload rsp = this._request(req);
            int offset = 0;

            // On success the response is laid out as a 4-byte result code, presence byte 1, then
            // 16 ciphertext bytes. _sanity throws if the presence byte has any other value.
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if (result == Result.NRF_SUCCESS)
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // Copies exactly 16 bytes. A payload shorter than 4 + 1 + 16 = 21 bytes makes
                // Array.Copy throw ArgumentException.
                Array.Copy(rsp.Payload, offset, cipherText, 0, 16);
                offset += 16;
            }

            return result;
        }

        /// <summary>
        /// Executes sd_temp_get, see nrf_soc.h.
        /// </summary>
        /// <param name="temperature">Output parameter. Temperature in units of 0.25 degrees Celsius.</param>
        /// <returns>Housekeeping result.</returns>
        public Result TempGet(out int temperature)
        {
            this.TryActivateS132();
            temperature = 0;

            CommandPacket req = new CommandPacket(BleCommandId.SD_TEMP_GET);
            // Presence byte telling the stack that an output for the temperature is supplied.
            req.Add(((byte)(1)));

            CommandPayload rsp = this._request(req);
            int offset = 0;

            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if (result == Result.NRF_SUCCESS)
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // The raw value is a little-endian 32-bit word cast to int. A raw 100 means 100 ×
                // 0.25 = 25 °C. A raw 0xFFFFFFFC becomes -4 after the cast, which is -1 °C.
                temperature = (int)BufferAccess.ReadUInt32LittleEndian(rsp.Payload, offset);
                offset += 4;
            }

            return result;
        }
        /// <summary>
        /// Executes BLE_SVC_BASE, see ble.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleEnable()
        {
            this.TryActivateS132();
            // Sent with no parameters at all. Only the result code is read back.
            CommandPacket req = new CommandPacket(BleCommandId.BLE_SVC_BASE);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_cfg_set, see ble.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleCfgSet(BleCfgId id, BleCfg configuration)
        {
            this.TryActivateS132();
            if ((configuration == null))
            {
                throw new System.ArgumentNullException("configuration");
            }
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_CFG_SET);
            // The id goes out as a 4-byte value, followed by the configuration written through
            // AddConditional.
            req.Add(((uint)(id)));
            req.AddConditional(configuration);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_uuid_vs_add, see ble.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleUuidVsAdd(byte[] uuid, out byte uuidType)
        {
            this.TryActivateS132();
            if ((uuid == null))
            {
                throw new System.ArgumentNullException("uuid");
            }
            // Only full 128-bit UUIDs are accepted. A 2- or 16-bit short UUID passed as 2 bytes is
            // rejected here before anything is sent.
            if ((uuid.Length != 16))
            {
                throw new System.ArgumentException("Uuid to add must be a 128bit UUID", "uuid");
            }
            uuidType = 0;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_UUID_VS_ADD);
            // Layout: presence byte for the UUID, the 16 raw UUID bytes, then a presence byte for
            // the output type.
            req.Add(((byte)(1)));
            req.Add(uuid);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // The assigned type is the single byte after the checked presence byte. On any
                // failure result uuidType stays 0.
                uuidType = rsp.Payload[offset];
                offset = (offset
                            + 1);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_addr_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAddrSet(Gap.BleGapAddress address)
        {
            this.TryActivateS132();
            if ((address == null))
            {
                throw new System.ArgumentNullException("address");
            }
            // Both checks run before a packet is built. An address whose Valid flag is false never
            // reaches the stack.
            if ((address.Valid == false))
            {
                throw new System.ArgumentException("Address must be valid", "address");
            }
            CommandPacket req = new CommandPacket(BleCommandId.BLE_GAP_SVC_BASE);
            req.AddConditional(address);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }

        /// <summary>
        /// Executes sd_ble_gap_addr_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns> 
        public Result BleGapAddrGet(out Gap.BleGapAddress address)
        {
            this.TryActivateS132();
            address = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_ADDR_GET);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // BleGapAddress parses from the byte right after the result code and advances
                // offset past what it consumed. The out value stays null on failure.
                address = new Gap.BleGapAddress(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_adv_set_configure, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAdvSetConfigure(ref byte advHandle, Gap.BleGapAdvData advData, Gap.BleGapAdvParams advParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_ADV_SET_CONFIGURE);
            req.Add(((byte)(1)));
            // advHandle is both input and output. It is sent after the presence byte and, on
            // success, overwritten with the handle byte the response carries after its presence
            // byte.
            req.Add(advHandle);
            // Advertising data and parameters follow in that order, each written through
            // AddConditional.
            req.AddConditional(advData);
            req.AddConditional(advParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                advHandle = rsp.Payload[offset++];
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_adv_start, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAdvStart(byte advHandle, byte connCfgTag)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_ADV_START);
            // Handle and connection configuration tag go out as one byte each. Only the result
            // code comes back.
            req.Add(advHandle);
            req.Add(connCfgTag);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_adv_stop, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAdvStop(byte advHandle)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_ADV_STOP);
            // A single handle byte identifies the advertising set to stop.
            req.Add(advHandle);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_conn_param_update, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapConnParamUpdate(ushort connHandle, Gap.BleGapConnParams connParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_CONN_PARAM_UPDATE);
            req.Add(connHandle);
            // The connection handle goes out as a 2-byte value, followed by the parameters written
            // through AddConditional.
            req.AddConditional(connParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_disconnect, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapDisconnect(ushort connHandle, HciErrorCode statusCode)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_DISCONNECT);
            req.Add(connHandle);
            // The HCI error code is narrowed to one byte.
            req.Add(((byte)(statusCode)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_tx_power_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapTxPowerSet(BleGapTxPowerRoles role, ushort handle, sbyte power)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_TX_POWER_SET);
            req.Add(((byte)(role)));
            req.Add(handle);
            // The signed power is sent as its two's-complement byte: -4 goes out as 0xFC, +4 as
            // 0x04.
            req.Add(((byte)(power)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_appearance_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAppearanceSet(BleAppearance appearance)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_APPEARANCE_SET);
            // The appearance value is sent as 16 bits.
            req.Add(((ushort)(appearance)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_appearance_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAppearanceGet(out BleAppearance appearance)
        {
            this.TryActivateS132();
            // This default is what the caller receives whenever the result is not success.
            appearance = BleAppearance.BLE_APPEARANCE_UNKNOWN;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_APPEARANCE_GET);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // Two little-endian bytes after the presence byte, cast to BleAppearance. Values
                // without a named member still convert.
                appearance = ((BleAppearance)(BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset)));
                offset = (offset
                            + 2);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_ppcu_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapPpcpSet(BleGapConnParams connParams)
        {
            this.TryActivateS132();
            if ((connParams == null))
            {
                // Unlike most setters here, a null argument is rejected with ArgumentNullException
                // before anything is sent.
                throw new System.ArgumentNullException("connParams");
            }
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_PPCP_SET);
            req.AddConditional(connParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_ppcu_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapPpcpGet(out BleGapConnParams connParams)
        {
            this.TryActivateS132();
            connParams = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_PPCP_GET);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // BleGapConnParams parses directly after the result code. connParams remains null
                // on failure.
                connParams = new Gap.BleGapConnParams(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_device_name_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapDeviceNameSet(BleGapConnSecMode writePermission, string name)
        {
            this.TryActivateS132();
            if ((name == null))
            {
                throw new System.ArgumentNullException("name");
            }
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_DEVICE_NAME_SET);
            req.AddConditional(writePermission);
            // The length sent is the UTF-8 byte count, not the character count. "Café" is 4
            // characters but 5 bytes, so 5 is sent.
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(name);
            req.Add(((ushort)(nameBytes.Length)));
            // Presence byte for the name buffer, followed by the encoded bytes.
            req.Add(((byte)(1)));
            req.Add(nameBytes);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_device_name_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapDeviceNameGet(out string name)
        {
            this.TryActivateS132();
            name = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_DEVICE_NAME_GET);
            req.Add(((byte)(1)));
            // Asks for a buffer of at most 20 name bytes. The length field in the reply, not this
            // 20, decides how many bytes are decoded.
            req.Add(((ushort)(20)));
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // A 2-byte length follows the presence byte. A reported length of 6 decodes the
                // next 6 bytes as UTF-8 and leaves offset 6 further on.
                int nameLength = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
                name = System.Text.Encoding.UTF8.GetString(rsp.Payload, offset, nameLength);
                offset = (offset
                            + nameLength);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_authenticate, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAuthenticate(ushort connHandle, BleGapSecParams secParams)
        {
            this.TryActivateS132();
            if ((secParams == null))
            {
                throw new System.ArgumentNullException("secParams");
            }
            // Connection handle first, then the security parameters through AddConditional. A null
            // secParams was already rejected above.
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_AUTHENTICATE);
            req.Add(connHandle);
            req.AddConditional(secParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_sec_params_reply, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapSecParamsReply(ushort connHandle, BleGapSecStatus securityStatus, BleGapSecParams securityParameter, BleGapSecKeyset securityKeyset)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_SEC_PARAMS_REPLY);
            req.Add(connHandle);
            // The status goes out as one byte, followed by the optional parameter and keyset
            // structures in that order.
            req.Add(((byte)(securityStatus)));
            req.AddConditional(securityParameter);
            req.AddConditional(securityKeyset);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_auth_key_reply, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapAuthKeyReply(ushort connHandle, BleGapAuthKeyType keyType, byte[] key)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_AUTH_KEY_REPLY);
            req.Add(connHandle);
            req.Add(((byte)(keyType)));
            // Writes presence byte 1 followed by the raw key bytes, or 0 and nothing else when key
            // is null. The key length itself is not transmitted.
            req.Add((((key != null))
                        ? ((byte)(1))
                        : ((byte)(0))));
            if ((key != null))
            {
                req.Add(key);
            }
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_encrypt, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapEncrypt(ushort connHandle, BleGapMasterId masterId, BleGapEncInfo encInfo)
        {
            this.TryActivateS132();
            // Master identification and encryption info follow the handle in that order, each
            // through AddConditional.
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_ENCRYPT);
            req.Add(connHandle);
            req.AddConditional(masterId);
            req.AddConditional(encInfo);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_lesc_dhkey_reply, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapLescDhKeyReply(ushort connHandle, BleGapLescDhKey dhKey)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_LESC_DHKEY_REPLY);
            req.Add(connHandle);
            // The presence byte is written by hand here. The key below therefore goes through the
            // plain IEncodable Add overload rather than AddConditional.
            req.Add((((dhKey != null))
                        ? ((byte)(1))
                        : ((byte)(0))));
            if ((dhKey != null))
            {
                req.Add(((IEncodable)(dhKey)));
            }
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_keypress_notify, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapKeypressNotify(ushort connHandle, BleGapKeypressNotificationType keypressNotification)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_KEYPRESS_NOTIFY);
            req.Add(connHandle);
            // The keypress notification type is narrowed to one byte.
            req.Add(((byte)(keypressNotification)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_lesc_oob_data_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapLescOobDataGet(ushort connHandle, BleGapLescP256Pk publicKeyOwn, out BleGapLescOobData oobData)
        {
            this.TryActivateS132();
            oobData = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_LESC_OOB_DATA_GET);
            req.Add(connHandle);
            req.AddConditional(publicKeyOwn);
            // The trailing presence byte announces the output buffer for the OOB data.
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // Parsed from the byte after the result code. On failure oobData stays null.
                oobData = new Gap.BleGapLescOobData(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_lesc_oob_data_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapLescOobDataSet(ushort connHandle, BleGapLescOobData oobDataOwn, BleGapLescOobData oobDataPeer)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_LESC_OOB_DATA_SET);
            req.Add(connHandle);
            // Own and peer OOB data are written in that order, each through AddConditional.
            req.AddConditional(oobDataOwn);
            req.AddConditional(oobDataPeer);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_sec_info_reply, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapSecInfoReply(ushort connHandle, BleGapEncInfo endInfo, BleGapIrk idInfo, BleGapSignInfo signInfo)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_SEC_INFO_REPLY);
            req.Add(connHandle);
            // Encryption, identity and signing info follow the handle in that order.
            req.AddConditional(endInfo);
            req.AddConditional(idInfo);
            req.AddConditional(signInfo);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_conn_sec_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapConnSecGet(ushort connHandle, out BleGapConnSec connectionSecurity)
        {
            this.TryActivateS132();
            connectionSecurity = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_CONN_SEC_GET);
            req.Add(connHandle);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // The presence byte is checked before BleGapConnSec parses the security state from
                // the bytes that follow.
                this._sanity(rsp.Payload, ref offset, 1);
                connectionSecurity = new Gap.BleGapConnSec(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_rssi_start, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapRssiStart(ushort connHandle, byte threshold, byte skipCount)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_RSSI_START);
            req.Add(connHandle);
            // Threshold and skip count are one byte each, after the 2-byte handle.
            req.Add(threshold);
            req.Add(skipCount);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_rssi_stop, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapRssiStop(ushort connHandle)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_RSSI_STOP);
            req.Add(connHandle);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_rssi_get, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapRssiGet(ushort connectionHandle, out sbyte rssi, out byte chIndex)
        {
            this.TryActivateS132();
            rssi = 0;
            chIndex = 0;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_RSSI_GET);
            req.Add(connectionHandle);
            // Two presence bytes, one for each output: RSSI first, then channel index.
            req.Add(((byte)(1)));
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // Each output is preceded by its own presence byte in the reply. RSSI is signed,
                // so a raw 0xC4 reads as -60.
                rssi = ((sbyte)(rsp.Payload[offset++]));
                this._sanity(rsp.Payload, ref offset, 1);
                chIndex = rsp.Payload[offset++];
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gap_scan_start, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapScanStart(Gap.BleGapScanParams scanParams, BleData scanData)
        {

            // Scan parameters, then the scan data buffer, each written through AddConditional.
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_SCAN_START);
            req.AddConditional(scanParams);
            req.AddConditional(scanData);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_scan_stop, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapScanStop()
        {
            this.TryActivateS132();
            // No parameters. Only the result code comes back.
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_SCAN_STOP);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_connect, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapConnect(Gap.BleGapAddress peerAddress, Gap.BleGapScanParams scanParams, Gap.BleGapConnParams connectionParams)
        {
            // Convenience overload that sends connection configuration tag 0.
            return this.BleGapConnect(peerAddress, scanParams, connectionParams, ((byte)(0)));
        }
        /// <summary>
        /// Executes sd_ble_gap_connect, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapConnect(Gap.BleGapAddress peerAddress, Gap.BleGapScanParams scanParams, Gap.BleGapConnParams connectionParams, byte connCfgTag)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_CONNECT);
            req.AddConditional(peerAddress);
            req.AddConditional(scanParams);
            req.AddConditional(connectionParams);
            // The tag goes last as a raw byte, after the three conditional structures.
            req.Add(connCfgTag);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_whitelist_set, see ble_gap.h. An empty list clears the whitelist.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapWhitelistSet(IEnumerable<Gap.BleGapAddress> list)
        {
            this.TryActivateS132();
            // A null list is treated like an empty one. It produces presence 0 and count 0, which
            // is the clearing case in the summary.
            List<Gap.BleGapAddress> addresses = (list != null) ? list.ToList() : new List<Gap.BleGapAddress>();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_WHITELIST_SET);
            // Presence byte of the address array, then the count and each address behind its own
            // presence byte.
            req.Add(((byte)((addresses.Count > 0) ? 1 : 0)));
            // The count is narrowed to one byte. A list of 256 addresses would send count 0 while
            // all 256 entries still follow.
            req.Add(((byte)(addresses.Count)));
            foreach (Gap.BleGapAddress address in addresses)
            {
                req.AddConditional(address);
            }
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_device_identities_set, see ble_gap.h. An empty list clears the list.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapDeviceIdentitiesSet(IEnumerable<Gap.BleGapIdKey> list)
        {
            this.TryActivateS132();
            // Null is treated as empty here as well. The same one-byte count applies to the number
            // of identity keys.
            List<Gap.BleGapIdKey> keys = (list != null) ? list.ToList() : new List<Gap.BleGapIdKey>();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_DEVICE_IDENTITIES_SET);
            // Same layout as the whitelist; no local IRKs are sent (presence byte 0).
            req.Add(((byte)((keys.Count > 0) ? 1 : 0)));
            req.Add(((byte)(keys.Count)));
            foreach (Gap.BleGapIdKey key in keys)
            {
                req.AddConditional(key);
            }
            req.Add(((byte)(0)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_privacy_set, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapPrivacySet(Gap.BleGapPrivacyParams privacyParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_PRIVACY_SET);
            // The privacy parameters are the only argument and go out through AddConditional.
            req.AddConditional(privacyParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_connect_cancel, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapConnectCancel()
        {
            this.TryActivateS132();
            // No parameters. Only the result code comes back.
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_CONNECT_CANCEL);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_phy_update, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapPhyUpdate(ushort connectionHandle, Gap.BleGapPhys phys)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_PHY_UPDATE);
            req.Add(connectionHandle);
            // The handle, then the preferred PHYs through AddConditional.
            req.AddConditional(phys);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gap_data_length_update, see ble_gap.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGapDataLengthUpdate(ushort connectionHandle, Gap.BleGapDataLengthParams dataLengthParams, Gap.BleGapDataLengthLimitation dataLengthLimitiation = null)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GAP_DATA_LENGTH_UPDATE);
            req.Add(connectionHandle);
            req.AddConditional(dataLengthParams);
            // The optional limitation object is sent through AddConditional. It also serves as the
            // place where limits from the reply are copied back.
            req.AddConditional(dataLengthLimitiation);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            // Anything past the 4-byte result code is the limitation block: a presence byte and,
            // when it is 1, a BleGapDataLengthLimitation. This block is read whatever the result
            // code is. Its three fields are copied into the caller's object when one was passed,
            // so the caller sees the limits through the reference it supplied.
            if ((rsp.Payload.Length > 4))
            {
                if ((rsp.Payload[offset++] == 1))
                {
                    Gap.BleGapDataLengthLimitation responseDataLengthLimitiation = new Gap.BleGapDataLengthLimitation(rsp.Payload, ref offset);
                    if ((dataLengthLimitiation != null))
                    {
                        dataLengthLimitiation.RxPayloadLimitedOctets = responseDataLengthLimitiation.RxPayloadLimitedOctets;
                        dataLengthLimitiation.TxPayloadLimitedOctets = responseDataLengthLimitiation.TxPayloadLimitedOctets;
                        dataLengthLimitiation.TxRxTimeLimitedUs = responseDataLengthLimitiation.TxRxTimeLimitedUs;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Executes sd_ble_gatts_service_add, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsServiceAdd(Gatts.BleGattsServiceType type, BleUuid uuid, out ushort handle)
        {
            this.TryActivateS132();
            handle = 0;
            CommandPacket req = new CommandPacket(BleCommandId.BLE_GATTS_SVC_BASE);
            // The service type is one byte, followed by the UUID and a presence byte for the
            // returned handle.
            req.Add(((byte)(type)));
            req.AddConditional(uuid);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // The 2-byte handle follows the presence byte. It stays 0 on failure.
                handle = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_include_add, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsIncludeAdd(ushort serviceHandle, ushort includeServiceHandle, out ushort handle)
        {
            this.TryActivateS132();
            handle = 0;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_INCLUDE_ADD);
            req.Add(serviceHandle);
            req.Add(includeServiceHandle);
            // Both service handles are 2 bytes each. The trailing presence byte announces the
            // output handle.
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                handle = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_characteristic_add, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsCharacteristicAdd(ushort serviceHandle, BleGattsCharMd charMd, Gatts.BleGattsAttr attrCharValue, out Gatts.BleGattsCharHandles handles)
        {
            this.TryActivateS132();
            handles = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_CHARACTERISTIC_ADD);
            req.Add(serviceHandle);
            // Metadata, then the value attribute, each through AddConditional. A final presence
            // byte covers the handles structure that comes back.
            req.AddConditional(charMd);
            req.AddConditional(attrCharValue);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                // BleGattsCharHandles parses everything after the checked presence byte. handles
                // stays null on failure.
                handles = new BleGattsCharHandles(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_descriptor_add, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsDescriptorAdd(ushort characteristicHandle, BleGattsAttr attribute, out ushort handle)
        {
            this.TryActivateS132();
            handle = 0;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_DESCRIPTOR_ADD);
            req.Add(characteristicHandle);
            req.AddConditional(attribute);
            // The descriptor attribute is followed by a presence byte for the 2-byte handle read
            // back on success.
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref offset, 1);
                handle = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_value_set, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, Gatts.BleGattsValue value)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_VALUE_SET);
            req.Add(connectionHandle);
            req.Add(attributeHandle);
            // Connection and attribute handles first, then the value structure through
            // AddConditional.
            req.AddConditional(value);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_value_set, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] value)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_VALUE_SET);
            req.Add(connectionHandle);
            req.Add(attributeHandle);
            // Builds the value structure inline: presence byte, offset, length, a presence byte
            // for the data, then the bytes. Offset 0 with three bytes sends 1, 0, 3, 1 and the
            // three bytes. A null value throws NullReferenceException at value.Length.
            req.Add(((byte)(1)));
            req.Add(offset);
            req.Add(((ushort)(value.Length)));
            req.Add(((byte)(1)));
            req.Add(value);
            CommandPayload rsp = this._request(req);
            // Named responseOffset because offset is already the parameter giving the write
            // position within the attribute.
            int responseOffset = 0;
            return this._ResourceCheck(rsp.Payload, ref responseOffset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_value_get, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ref Gatts.BleGattsValue value)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_VALUE_GET);
            req.Add(connectionHandle);
            req.Add(attributeHandle);
            // The caller's value object is sent as the request. On success the ref variable is
            // replaced by a new object parsed from the reply, so the original instance is not
            // updated in place.
            req.AddConditional(value);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                value = new Gatts.BleGattsValue(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_value_get, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ushort offset, ushort length, out byte[] value)
        {
            this.TryActivateS132();
            value = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_VALUE_GET);
            req.Add(connectionHandle);
            req.Add(attributeHandle);
            req.Add(((byte)(1)));
            req.Add(offset);
            // The length sent is the size of the buffer the stack may fill. The length actually
            // used comes from the reply.
            req.Add(length);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int index = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref index);
            if ((result == Result.NRF_SUCCESS))
            {
                this._sanity(rsp.Payload, ref index, 1);
                // The first 2-byte field of the returned structure is read and discarded. Only the
                // length field after it is used.
                BufferAccess.ReadUInt16LittleEndian(rsp.Payload, index);
                index = (index
                            + 2);
                ushort valueLength = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, index);
                index = (index
                            + 2);
                // A reported length of 0 yields an empty array, not null, and skips the data
                // presence check.
                value = new byte[valueLength];
                if ((valueLength > 0))
                {
                    this._sanity(rsp.Payload, ref index, 1);
                    System.Array.Copy(rsp.Payload, index, value, 0, valueLength);
                }
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_hvx, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsHvx(ushort connectionHandle, Gatts.BleGattsHvxParams hvxParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_HVX);
            req.Add(connectionHandle);
            // The handle, then the notification or indication parameters through AddConditional.
            req.AddConditional(hvxParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_service_changed, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsServiceChanged(ushort connectionHandle, ushort startHandle, ushort endHandle)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_SERVICE_CHANGED);
            req.Add(connectionHandle);
            // The connection handle, then the start and end of the changed handle range, each 2
            // bytes.
            req.Add(startHandle);
            req.Add(endHandle);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_rw_authorize_reply, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsRwAuthorizeReply(ushort connectionHandle, Gatts.BleGattsRwAuthorizeReplyParams replyParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_RW_AUTHORIZE_REPLY);
            req.Add(connectionHandle);
            // The reply parameters follow the handle through AddConditional.
            req.AddConditional(replyParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_sys_attr_set, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsSysAttrSet(ushort connectionHandle, byte[] sysAttrData, BleGattsSysAttrFlags flags)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_SYS_ATTR_SET);
            req.Add(connectionHandle);
            // A null array sends length 0 and presence byte 0 with no data. Otherwise the length,
            // presence byte 1 and the raw bytes are sent.
            ushort length = ((ushort)((sysAttrData == null)
                            ? 0
                            : sysAttrData.Length));
            req.Add(length);
            if ((sysAttrData != null))
            {
                req.Add(((byte)(1)));
                req.Add(sysAttrData);
            }
            else
            {
                req.Add(((byte)(0)));
            }
            // The flags go last as a 4-byte value.
            req.Add(((uint)(flags)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gatts_sys_attr_get, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsSysAttrGet(ushort connectionHandle, BleGattsSysAttrFlags flags, out byte[] sysAttrData)
        {
            this.TryActivateS132();
            sysAttrData = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_SYS_ATTR_GET);
            req.Add(connectionHandle);
            req.Add(((byte)(1)));
            // Requests a buffer of up to 256 bytes, framed by presence bytes, before the flags.
            req.Add(((ushort)(256)));
            req.Add(((byte)(1)));
            req.Add(((uint)(flags)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // The reply carries the length first and the presence byte after it. With presence
                // 0 the out array stays null even when the result is success; with presence 1 and
                // length 12, the next 12 bytes are copied.
                ushort length = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
                if ((rsp.Payload[offset++] == 1))
                {
                    sysAttrData = new byte[length];
                    System.Array.Copy(rsp.Payload, offset, sysAttrData, 0, length);
                    offset = (offset
                                + length);
                }
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_initial_user_handle_get, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsInitialUserHandleGet(out ushort handle)
        {
            this.TryActivateS132();
            handle = 0;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_INITIAL_USER_HANDLE_GET);
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // The handle is read directly after the result code, with no presence byte in
                // between.
                handle = BufferAccess.ReadUInt16LittleEndian(rsp.Payload, offset);
                offset = (offset
                            + 2);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_attr_get, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsAttrGet(ushort handle, out BleUuid uuid, out Gatts.BleGattsAttrMd md)
        {
            this.TryActivateS132();
            uuid = null;
            md = null;
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_ATTR_GET);
            req.Add(handle);
            // Two presence bytes, one each for the UUID and the metadata outputs.
            req.Add(((byte)(1)));
            req.Add(((byte)(1)));
            CommandPayload rsp = this._request(req);
            int offset = 0;
            Result result = this._ResourceCheck(rsp.Payload, ref offset);
            if ((result == Result.NRF_SUCCESS))
            {
                // The UUID is parsed first and the metadata second, each advancing the shared
                // offset. Both stay null on failure.
                uuid = new BleUuid(rsp.Payload, ref offset);
                md = new Gatts.BleGattsAttrMd(rsp.Payload, ref offset);
            }
            return result;
        }
        /// <summary>
        /// Executes sd_ble_gatts_exchange_mtu_reply, see ble_gatts.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattsExchangeMtuReply(ushort connectionHandle, ushort serverRxMtu)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTS_EXCHANGE_MTU_REPLY);
            req.Add(connectionHandle);
            // The server receive MTU is sent as a 2-byte value after the handle.
            req.Add(serverRxMtu);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_primary_services_discover, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcPrimaryServicesDiscover(ushort connectionHandle, ushort startHandle, BleUuid serviceUuid)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.BLE_GATTC_SVC_BASE);
            req.Add(connectionHandle);
            req.Add(startHandle);
            // The start handle, then the service UUID through AddConditional.
            req.AddConditional(serviceUuid);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_relationships_discover, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcRelationshipsDiscover(ushort connectionHandle, Gattc.BleGattcHandleRange handleRange)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_RELATIONSHIPS_DISCOVER);
            req.Add(connectionHandle);
            // The handle range to search is the only structure after the connection handle.
            req.AddConditional(handleRange);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_characteristics_discover, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcCharacteristicsDiscover(ushort connectionHandle, Gattc.BleGattcHandleRange handleRange)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_CHARACTERISTICS_DISCOVER);
            req.Add(connectionHandle);
            req.AddConditional(handleRange);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_descriptors_discover, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcDescriptorsDiscover(ushort connectionHandle, Gattc.BleGattcHandleRange handleRange)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_DESCRIPTORS_DISCOVER);
            req.Add(connectionHandle);
            req.AddConditional(handleRange);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_char_value_by_uuid_read, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcCharValueByUuidRead(ushort connectionHandle, BleUuid uuid, Gattc.BleGattcHandleRange handleRange)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_CHAR_VALUE_BY_UUID_READ);
            req.Add(connectionHandle);
            // The UUID comes before the handle range, both through AddConditional.
            req.AddConditional(uuid);
            req.AddConditional(handleRange);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_read, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcRead(ushort connectionHandle, ushort attributeHandle, ushort offset)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_READ);
            req.Add(connectionHandle);
            req.Add(attributeHandle);
            // Three 2-byte fields: connection handle, attribute handle and read offset.
            req.Add(offset);
            CommandPayload rsp = this._request(req);
            int responseOffset = 0;
            return this._ResourceCheck(rsp.Payload, ref responseOffset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_char_values_read, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcCharValuesRead(ushort connectionHandle, System.Collections.Generic.IEnumerable<ushort> handles)
        {
            this.TryActivateS132();
            if ((handles == null))
            {
                throw new System.ArgumentNullException("handles");
            }
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_CHAR_VALUES_READ);
            req.Add(connectionHandle);
            // An array is used as is. Any other sequence is copied once, so the count and the loop
            // below enumerate the same values even for a lazy sequence.
            ushort[] preprocessedhandles = ((ushort[])(handles as ushort[]
                        ?? handles.ToArray<ushort>()));
            // The count is a 16-bit value. Handles {3, 7} send count 2 followed by the two 2-byte
            // handles.
            req.Add(((ushort)(preprocessedhandles.Count<ushort>())));
            foreach (ushort handle in preprocessedhandles)
            {
                req.Add(handle);
            }
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_write, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcWrite(ushort connectionHandle, Gattc.BleGattcWriteParams writeParams)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_WRITE);
            req.Add(connectionHandle);
            req.AddConditional(writeParams);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_write, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcWrite(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] data)
        {
            // Wraps the raw data in a BLE_GATT_OP_WRITE_REQ operation, so this overload always
            // performs a write request, never a write command.
            return this.BleGattcWrite(connectionHandle, new Gattc.BleGattcWriteParams {
                WriteOperation = Gatt.BleGattOp.BLE_GATT_OP_WRITE_REQ,
                Handle = attributeHandle,
                Offset = offset,
                Data = data});
        }
        /// <summary>
        /// Executes sd_ble_gattc_hv_confirm, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcHvConfirm(ushort connectionHandle, ushort handle)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_HV_CONFIRM);
            req.Add(connectionHandle);
            // The connection handle, then the handle of the indication being confirmed.
            req.Add(handle);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_attr_info_discover, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcAttrInfoDiscover(ushort connectionHandle, Gattc.BleGattcHandleRange handleRange)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_ATTR_INFO_DISCOVER);
            req.Add(connectionHandle);
            // The handle range follows the connection handle through AddConditional.
            req.AddConditional(handleRange);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        /// <summary>
        /// Executes sd_ble_gattc_exchange_mtu_request, see ble_gattc.h.
        /// </summary>
        /// <returns>Housekeeping result.</returns>
        public Result BleGattcExchangeMtuRequest(ushort connectionHandle, ushort clientRxMtu)
        {
            this.TryActivateS132();
            CommandPacket req = new CommandPacket(BleCommandId.SD_BLE_GATTC_EXCHANGE_MTU_REQUEST);
            req.Add(connectionHandle);
            // The client receive MTU is sent as a 2-byte value after the handle.
            req.Add(clientRxMtu);
            CommandPayload rsp = this._request(req);
            int offset = 0;
            return this._ResourceCheck(rsp.Payload, ref offset);
        }
        
        #endregion
        
        #region internal helper functions
        /// <summary>
        /// Reads the 4-byte little-endian result code that starts every reply and moves offset past
        /// it. Bytes 05 00 00 00 give 5, which is then cast to Result.
        /// </summary>
        private Result _ResourceCheck(byte[] buffer, ref int offset)
        {
            uint result = BufferAccess.ReadUInt32LittleEndian(buffer, offset);
            offset = (offset
                        + 4);
            return ((Result)(result));
        }
        /// <summary>
        /// Checks one marker byte, in this file always the presence byte 1 ahead of an output, then
        /// steps over it. Any other value throws a plain Exception with "Unexpected response", and
        /// an offset past the end throws IndexOutOfRangeException.
        /// </summary>
        private void _sanity(byte[] buffer, ref int offset, byte expected)
        {
            if ((buffer[offset] != expected))
            {
                throw new System.Exception("Unexpected response");
            }
            offset = (offset
                        + 1);
        }

        /// <summary>
        /// Most command methods call this first, and the constructor calls it before and after the
        /// transport reset. Any exception from EnsureUnlocked reaches the caller before a frame is
        /// sent.
        /// </summary>
        private void TryActivateS132()
        {
            KeyValidatorProvider.GetValidator().EnsureUnlocked();
        }

        /// <summary>
        /// Sends request to BLE stack and waits for response. Post-condition: No further call until the response has been received, except when no response is yielded.
        /// </summary>
        /// <param name="request"></param>
        private CommandPayload _request(CommandPacket request)
        {
            // Holds the state shared with the frame callback below. The callback stores the
            // response before signalling, so once WaitOne returns true the waiting thread reads a
            // filled response.
            RequestContext s = new RequestContext();
            s.Request = request;
            // prevent multiple threads put their request to transport at the same time, __before__ asserting no active request
            lock (this)
            {
                s.response = null;
                // A new event is created for each request, so a signal left over from an earlier
                // call cannot release this wait.
                s.autoResetEvent = new AutoResetEvent(false);
                // Runs on whatever thread raises FrameReceived. It accepts only data frames whose
                // first byte is 1 and whose second byte equals the low 8 bits of the command id,
                // and takes everything from index 2 as the payload. Frames shorter than 2 bytes
                // are skipped before indexing.
                System.EventHandler<FrameReceivedEventArgs> transportResponse = delegate(object sender, FrameReceivedEventArgs response)
                    {
                        if ((response.Frame.Type == FrameType.Data))
                        {
                            if ((response.Frame.Data.Length < 2))
                            {
                                return;
                            }
                            if (((response.Frame.Data[0] == 1) 
                                        && (response.Frame.Data[1] == ((byte)(s.Request.CommandId)))))
                            {
                                s.response = new CommandPayload(s.Request.CommandId, response.Frame.Data, 2, (response.Frame.Data.Length - 2));
                                s.autoResetEvent.Set();
                            }
                        }
                    };
                try
                {
                    // Subscribed before sending, so a reply that arrives while SendFrame is still
                    // returning is not missed.
                    this.Transport.FrameReceived += transportResponse;
                    s.Request.SendFrame(this.Transport);
                    // On timeout a warning is logged and TimeoutException propagates through the
                    // calling command. The finally block removes the handler first, and the lock
                    // is released as the exception leaves.
                    if ((s.autoResetEvent.WaitOne(this.ResponseTimeout) == true))
                    {
                        // Builds a trace such as "-> SD_TEMP_GET (Request:0x.. Response:0x..)".
                        // When both parts are empty, only the prefix and command id are logged.
                        StringBuilder requestResponseLog = new StringBuilder();
                        if ((s.Request.Count > 0))
                        {
                            requestResponseLog.Append((("Request:0x" + BinaryString.ToString(s.Request.ToArray()))));
                        }
                        // An empty reply payload
                        // is logged without a Response part.
                        if ((s.response.Payload.Length != 0))
                        {
                            if ((requestResponseLog.Length > 0))
                            {
                                requestResponseLog.Append(" ");
                            }
                            requestResponseLog.Append((("Response:0x" + BinaryString.ToString(s.response.Payload.ToArray()))));
                        }
                        if ((requestResponseLog.Length > 0))
                        {
                            this.Log.Info(string.Format("{0}{1} ({2})", Softdevice.SendIndicator, s.Request.CommandId, requestResponseLog.ToString()));
                        }
                        else
                        {
                            this.Log.Info(string.Format("{0}{1}", Softdevice.SendIndicator, s.Request.CommandId));
                        }
                    }
                    else
                    {
                        this.Log.WarnFormat("No response received for function \'{0}\' (Timeout)", s.Request.CommandId);
                        throw new System.TimeoutException(string.Format("No response received for function \'{0}\' (Timeout)", s.Request.CommandId));
                    }
                }
                finally
                {
                    // Runs on success, timeout and send failure alike, so per-request handlers do
                    // not accumulate on the transport.
                    this.Transport.FrameReceived -= transportResponse;
                }
                // Returned while the lock is still held. It cannot be null here because the
                // timeout path throws instead.
                return s.response;
            }
        }
        /// <summary>
        /// Executed when BLE frames are received from soft BLE.
        /// </summary>
        private void TransportFrameReceivedS132(object sender, FrameReceivedEventArgs e)
        {
            // currently interested only in BLE data frames
            if ((e.Frame.Type != FrameType.Data))
            {
                // Non-data frames, frames shorter than 3 bytes and frames whose first byte is not
                // 2 are dropped. Command replies, which start with 1, reach this handler too and
                // end here.
                return;
            }
            if ((e.Frame.Data.Length < 3))
            {
                return;
            }
            if ((e.Frame.Data[0] != 2))
            {
                return;
            }
            // extract event id
            BleEventId bleEventId = ((BleEventId)(BufferAccess.ReadUInt16LittleEndian(e.Frame.Data, 1)));
            // Bytes 1 and 2 hold the event id little-endian, so 02 11 00 gives 0x0011. Each typed
            // event constructor parses its own fields starting at index 3.
            BleEvent bleEvent;
            // Info unless a case lowers it. RSSI changes and advertising reports use Debug, so
            // they appear only when the logger admits Debug.
            LogLevel logLevel = LogLevel.Info;
            switch (bleEventId)
            {
                case BleEventId.BLE_GAP_EVT_CONNECTED:
                    bleEvent = new BleGapEvtConnected(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_DISCONNECTED:
                    bleEvent = new BleGapEvtDisconnected(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_PARAM_UPDATE:
                    bleEvent = new BleGapEvtConnParamUpdate(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_SEC_PARAMS_REQUEST:
                    bleEvent = new BleGapEvtSecParamsRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_SEC_INFO_REQUEST:
                    bleEvent = new BleGapEvtSecInfoRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_PASSKEY_DISPLAY:
                    bleEvent = new BleGapEvtPasskeyDisplay(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_KEY_PRESSED:
                    bleEvent = new BleGapEvtKeyPressed(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_LESC_DHKEY_REQUEST:
                    bleEvent = new BleGapEvtLescDhKeyRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_AUTH_KEY_REQUEST:
                    bleEvent = new BleGapEvtAuthKeyRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_AUTH_STATUS:
                    bleEvent = new BleGapEvtAuthStatus(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_SEC_UPDATE:
                    bleEvent = new BleGapEvtConnSecUpdate(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_TIMEOUT:
                    bleEvent = new BleGapEvtTimeout(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_RSSI_CHANGED:
                    bleEvent = new BleGapEvtRssiChanged(bleEventId, e.Frame.Data, 3);
                    logLevel = LogLevel.Debug;
                    break;
                case BleEventId.BLE_GAP_EVT_ADV_REPORT:
                    bleEvent = new BleGapEvtAdvReport(bleEventId, e.Frame.Data, 3);
                    logLevel = LogLevel.Debug;
                    break;
                case BleEventId.BLE_GAP_EVT_SCAN_REQ_REPORT:
                    bleEvent = new BleGapEvtScanReqReport(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_SEC_REQUEST:
                    bleEvent = new BleGapEvtSecRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_PARAM_UPDATE_REQUEST:
                    bleEvent = new BleGapEvtConnParamUpdateRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_PHY_UPDATE:
                    bleEvent = new BleGapEvtPhyUpdate(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_PHY_UPDATE_REQUEST:
                    bleEvent = new BleGapEvtPhyUpdateRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_DATA_LENGTH_UPDATE:
                    bleEvent = new BleGapEvtDataLengthUpdate(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_DATA_LENGTH_UPDATE_REQUEST:
                    bleEvent = new BleGapEvtDataLengthUpdateRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GAP_EVT_ADV_SET_TERMINATED:
                    bleEvent = new BleGapEvtAdvSetTerminated(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_WRITE:
                    bleEvent = new BleGattsEvtWrite(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST:
                    bleEvent = new BleGattsEvtRwAuthorizeRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_SYS_ATTR_MISSING:
                    bleEvent = new BleGattsEvtSysAttrMissing(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_HVC:
                    bleEvent = new BleGattsEvtHvc(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_SC_CONFIRM:
                    bleEvent = new BleGattsEvtScConfirm(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_EXCHANGE_MTU_REQUEST:
                    bleEvent = new BleGattsEvtExchangeMtuRequest(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_TIMEOUT:
                    bleEvent = new BleGattsEvtTimeout(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTS_EVT_HVN_TX_COMPLETE:
                    bleEvent = new BleGattsEvtHvnTxComplete(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP:
                    bleEvent = new BleGattcEvtPrimSrvcDiscRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_REL_DISC_RSP:
                    bleEvent = new BleGattcEvtRelDiscRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_CHAR_DISC_RSP:
                    bleEvent = new BleGattcEvtCharDiscRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_DESC_DISC_RSP:
                    bleEvent = new BleGattcEvtDescDiscRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_ATTR_INFO_DISC_RSP:
                    bleEvent = new BleGattcEvtAttrInfoDiscRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_CHAR_VAL_BY_UUID_READ_RSP:
                    bleEvent = new BleGattcEvtCharValByUuidReadRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_READ_RSP:
                    bleEvent = new BleGattcEvtReadRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_CHAR_VALS_READ_RSP:
                    bleEvent = new BleGattcEvtCharValsReadRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_WRITE_RSP:
                    bleEvent = new BleGattcEvtWriteRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_HVX:
                    bleEvent = new BleGattcEvtHvx(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_EXCHANGE_MTU_RSP:
                    bleEvent = new BleGattcEvtExchangeMtuRsp(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_TIMEOUT:
                    bleEvent = new BleGattcEvtTimeout(bleEventId, e.Frame.Data, 3);
                    break;
                case BleEventId.BLE_GATTC_EVT_WRITE_CMD_TX_COMPLETE:
                    bleEvent = new BleGattcEvtWriteCmdTxComplete(bleEventId, e.Frame.Data, 3);
                    break;
                // Unknown ids are still dispatched after the warning, as a bare BleEvent that
                // carries only the id.
                default:
                    this.Log.WarnFormat("Unsupported BLE event {0}", bleEventId);
                    bleEvent = new BleEvent(bleEventId);
                    break;
            }
            // Events are logged with the "<- " prefix and then handed to the queue.
            this.LogAndDispatchEvent(bleEvent, logLevel, Softdevice.ReceiveIndicator);
        }

        
        /// <summary>
        /// Logs on the calling thread, which here is the transport's FrameReceived thread, and then
        /// queues delivery to subscribers. Queuing happens whether or not a log line was written.
        /// </summary>
        private void LogAndDispatchEvent(BleEvent bleEvent, LogLevel logLevel = LogLevel.Info, string prefix = "")
        {
            // The logger's level is compared with the requested one. The Trace and Verbose cases
            // pass this check but write nothing.
            if ((this.Log.Level >= logLevel))
            {
                switch (logLevel)
                {
                    case LogLevel.Trace:
                        break;
                    case LogLevel.Verbose:
                        break;
                    case LogLevel.Debug:
                        this.Log.Debug(string.Format("{0}{1}", prefix, bleEvent));
                        break;
                    case LogLevel.Info:
                        this.Log.Info(string.Format("{0}{1}", prefix, bleEvent));
                        break;
                    case LogLevel.Warn:
                        this.Log.Warn(string.Format("{0}{1}", prefix, bleEvent));
                        break;
                    case LogLevel.Error:
                        this.Log.Error(string.Format("{0}{1}", prefix, bleEvent));
                        break;
                }
            }
            // The handler field is read when the work item runs, not when it is queued, so
            // subscribers added or removed in between already count. The event object is captured
            // by the closure and passed unchanged.
            this.EventFifo.QueueUserWorkItem(delegate(object responsNotUsed)
                {
                    EventInvokeHelper.InvokeHandler(this.EventReceivedEventHandler, this, new BleEventReceivedEventArgs(bleEvent), this.EventDispatchDurationLimit);
                }, null);
        }
        #endregion
        
        #region IDisposable Members
        
        /// <summary>
        /// Idempotent. The flag is tested and set under the same lock _request holds, so Dispose
        /// waits for an in-flight command, and only the first call goes on to detach and dispose.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
            }
            // Stops new events from being parsed and queued. The transport passed to the
            // constructor is not disposed here and stays with the caller.
            this.Transport.FrameReceived -= this.TransportFrameReceivedS132;
            // Copied to a local and null-checked before Dispose is called on the worker.
            FifoExecution tempEventFifo = this.EventFifo;
            if ((tempEventFifo != null))
            {
                tempEventFifo.Dispose();
            }
        }
        /// <summary>
        /// Produces text such as "Softdevice &lt;info&gt; (&lt;connection&gt;)". The info part and
        /// its trailing space are left out when SoftdeviceInfo is null.
        /// </summary>
        public override string ToString()
        {
            return ("Softdevice " 
                        + ((this.Transport.SoftdeviceInfo != null)
                        ? ((this.Transport.SoftdeviceInfo.ToString() + " "))
                        : string.Empty) 
                        + ("(" 
                        + ((this.Transport.Connection.ToString() + ")"))));
        }
        #endregion
        /// <summary>
        /// Per-call state for _request: one instance per request, written by the frame callback and
        /// read by the waiting thread.
        /// </summary>
        private sealed class RequestContext
        {
            
            public CommandPacket Request;
            
            /// <summary>
            /// Stays null until a matching reply frame arrives. It is set before autoResetEvent is
            /// signalled.
            /// </summary>
            public CommandPayload response;
            
            /// <summary>
            /// Signalled once by the frame callback. _request waits on it with ResponseTimeout.
            /// </summary>
            public AutoResetEvent autoResetEvent;
        }
    }
}
