/*
 * Carries application payloads over a serial connection. Each frame is a CRC-checked block,
 * COBS-encoded and wrapped in zero delimiters. Incoming bytes are reassembled, decoded and checked
 * before a TFrame is built and FrameReceived is raised. With HDLC disabled, sending runs on the
 * caller's thread and receiving on the connection's callback thread, with no acknowledgement. With
 * HDLC enabled, each frame gets a one-byte header with 3-bit sequence numbers, and a dedicated
 * control thread handles the link work: callers and the receive path only enqueue work and signal
 * AutoResetEvents, while that thread sends I-, S- and U-frames, tracks acknowledgements within a
 * transmit window, retransmits on timeout and handles link setup and receiver-not-ready flow
 * control.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC
{
    /// <summary>
    /// Implements the communication protocol for the communication between a desktop system and an embedded system, e.g. ISC.Micro.
    /// Each communication endpoint has a unique unit address (serial port) and provides the functionality to communicate independently from other endpoints.
    /// If multiple endpoints are necessary, multiple instances of the protocol class have to be used.
    /// Every frame contains a header with length, unit addresses, message id, type and a checksum.
    /// Optionally flow cotrol is implemented using the HDLC Balanced Disconnected Mode (BDM) mechanisms. 
    /// 
    /// Legacy: HDLC-ABM 
    /// 
    /// |0----|1----|2----|3----|4----|5----|6----|7----|
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |P(R)                   |F    |P(S)           |0  | Information
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |P(R)                   |F    |S    |0    |0    |1  | Supervisory
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |MMM                    |F    |MM   |1    |1    |0  | Unnumbered
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// 
    /// F: always 0 (P/F)
    /// P(R): Receive Sequence Number (N(R)) - 3 Bit
    /// P(S): Send Sequence Number (N(S)) - 3 Bit
    /// S: Supervisory Function Bits - 2 Bit
    /// M: Unnumbered Function Bits - 5 Bit
    /// 
    /// 
    /// HDLC-ABM 
    /// 
    /// |0----|1----|2----|3----|4----|5----|6----|7----|
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |P(R)                         |P(S)           |0  | Information
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |P(R)                   |S    |S    |0    |0    |1  | Supervisory
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// |MMM                    |P    |MM   |1    |1    |0  | Unnumbered
    /// +-----+-----+-----+-----+-----+-----+-----+-----+
    /// 
    /// P(R): Receive Sequence Number (N(R)) - [2|3|5] Bit
    /// P(S): Send Sequence Number (N(S)) - [2|4|5] Bit 
    /// P: Poll/Final
    /// S: Supervisory Function Bits - 2 Bit
    /// M: Unnumbered Function Bits - 5 Bit
    /// 
    /// </summary>
    /// <typeparam name="TFrame"></typeparam>
    public class Protocol<TFrame> : IProtocol<TFrame>, IDisposable where TFrame : IFrame
    {
        #region Definitions

        /// <summary>
        /// The HDLC header is a single byte at offset 0 of the decoded frame, and application data
        /// starts right after it; the control thread uses these offsets to strip the header before
        /// a TFrame is built.
        /// </summary>
        public const int HdlcHeaderLength = 1;
        public const int HdlcHeaderOffset = 0;
        public const int HdlcPayloadOffset = 1;

        /// <summary>
        /// Timeouts are in milliseconds and are compared against Environment.TickCount differences.
        /// With the defaults an unacknowledged I-frame is sent at most three times (one send plus
        /// two retries) before the link is reset, and Initialize sends at most three SABME frames.
        /// </summary>
        public const int TransmitAcknowledgeTimeoutDefault = 400;
        public const int TransmitMaxRetryCountDefault = 2;
        public const int InitializeTimeoutDefault = 400;
        public const int InitializeRetryCountDefault = 2;

        #endregion
        #region Attributes

        // flow control
        private int transmitAcknowledgeTimeout = TransmitAcknowledgeTimeoutDefault;
        /// <summary>
        /// Counts retries after the first send; ControlTask resets the link once a frame's
        /// Transmissions exceeds this value.
        /// </summary>
        private int transmitMaxRetryCount = TransmitMaxRetryCountDefault;

        private int initializeTimeout = InitializeTimeoutDefault;
        private int initializeRetryCount = InitializeRetryCountDefault;

        /// <summary>
        /// Sequence numbers are 3 bits wide, so V(S) and V(R) run from 0 to 7 and wrap from 7 back
        /// to 0.
        /// </summary>
        private const byte hdlcModulo = 8;

        private readonly int maxFrameSize;
        /// <summary>
        /// Suspended only unhooks the receive handler; the control thread, retransmissions and
        /// sending keep running while it is set.
        /// </summary>
        private bool suspended;

        private readonly ILog log;

        /// <summary>
        /// MaxFrameSize minus the encoding overhead computed in the constructor; TransmitFrame
        /// refuses longer payloads.
        /// </summary>
        private readonly int maxPayloadSize;
        private readonly int transmitWindowSize;

        /// <summary>
        /// Disabled turns off the whole HDLC layer; in this code the two enabled variants differ
        /// only in the 2-bit S-frame codes used for RNR and REJ.
        /// </summary>
        private HdlcVariant hdlcVariant;

        // connection
        private readonly IConnection connection;

        // crc
        private readonly ICrcProvider crcProvider;

        // frame
        private readonly Func<byte[], TFrame> createFrameFunction;

        // communication
        private readonly EventHandler<DataReceivedEventArgs> dataReceivedEventHandler;

        // receive state
        private readonly byte[] dataBuffer;
        /// <summary>
        /// dataBuffer collects raw COBS bytes between delimiters and frameBuffer receives the
        /// decoded result; both are MaxFrameSize long and are reused for every frame, and
        /// dataReceived is the fill level of dataBuffer. No lock guards them, so ReceiveFrame
        /// relies on DataReceived callbacks not overlapping.
        /// </summary>
        private readonly byte[] frameBuffer;
        private int dataReceived;

        // connection
        private byte vs;
        /// <summary>
        /// vs is the N(S) given to the next queued frame, and vr is the N(S) expected next from the
        /// peer. vr also goes out as N(R) in every I- and S-frame, acknowledging all peer frames
        /// before it.
        /// </summary>
        private byte vr;

        // flow control
        private bool remoteReceiverReady;
        /// <summary>
        /// remoteReceiverReady turns false when the peer sends RNR and then blocks
        /// TransmitQueuedFrames; localReceiverReady decides whether outgoing S-frames say RR or
        /// RNR.
        /// </summary>
        private bool localReceiverReady;
        /// <summary>
        /// Counts the in-sequence I-frames accepted after SetReceiveNotReady, capped at
        /// TransmitWindowSize by bEnableRemoteRnrTransmission.
        /// </summary>
        private byte localReceiverNotReadyCount;

        /// <summary>
        /// Hands decoded frames (header plus payload, CRC removed) from the receive path to the
        /// control thread.
        /// </summary>
        private readonly Queue<byte[]> receiveQueue;
        /// <summary>
        /// transmissionQueue holds frames that have an N(S) but are not yet sent. processedQueue
        /// holds sent frames awaiting acknowledgement, oldest first, and TransmitQueuedFrames adds
        /// nothing once it holds TransmitWindowSize entries.
        /// </summary>
        private readonly Queue<TxQueueEntry<TFrame>> transmissionQueue;
        private readonly Queue<TxQueueEntry<TFrame>> processedQueue;

        /// <summary>
        /// initializeCounter is the number of SABME frames sent for the pending local
        /// initialization, 0 when none is pending; initializeTicks is the tick count of the most
        /// recent one.
        /// </summary>
        private int initializeTicks;
        private int initializeCounter;

        private CancellationTokenSource controlTaskCancellationTokenSource;
        private Thread controlTask;
        /// <summary>
        /// Each AutoResetEvent wakes the control thread once, and several Set calls before the
        /// thread waits collapse into one wake-up, so each handler drains or re-signals its own
        /// work. These events, the queues and the thread exist only when HDLC is enabled.
        /// </summary>
        private readonly AutoResetEvent reseted;
        private readonly AutoResetEvent initialize;
        private readonly AutoResetEvent receive;
        private readonly AutoResetEvent transmit;
        private readonly AutoResetEvent setRnr;
        private readonly AutoResetEvent clearRnr;
        /// <summary>
        /// Bytes per frame that are not payload, fixed at construction.
        /// </summary>
        private readonly int hdlcOverhead;
        private bool disposed;

        #endregion
        #region Properties

        public int MaxFrameSize => maxFrameSize;

        public bool Suspended
        {
            get => suspended;

            private set => suspended = value;
        }

        public ILog Log => log;

        public int MaxPayloadSize => maxPayloadSize;

        public int TransmitWindowSize => transmitWindowSize;

        /// <summary>
        /// The control thread reads this on every idle check, so a change also applies to frames
        /// already waiting for acknowledgement.
        /// </summary>
        public int TransmitAcknowledgeTimeout
        {
            get => transmitAcknowledgeTimeout;

            set => transmitAcknowledgeTimeout = value;
        }

        public int TransmitMaxRetryCount
        {
            get => transmitMaxRetryCount;

            set => transmitMaxRetryCount = value;
        }

        /// <summary>
        /// Together with InitializeRetryCount this also sets how long Initialize(true) waits.
        /// </summary>
        public int InitializeTimeout
        {
            get => initializeTimeout;

            set => initializeTimeout = value;
        }

        public int InitializeRetryCount
        {
            get => initializeRetryCount;

            set => initializeRetryCount = value;
        }

        public HdlcVariant HdlcVariant
        {
            get => hdlcVariant;

            private set => hdlcVariant = value;
        }

        /// <summary>
        /// Every HDLC-only member checks this first, because the queues, events and control thread
        /// are null when it is false.
        /// </summary>
        public bool HdlcFlowControlEnabled => HdlcVariant != HdlcVariant.Disabled;

        #endregion
        #region Events

        /// <summary>
        /// Events start with an empty delegate so they can be raised without a null check. With
        /// HDLC enabled, Reseted, Initialized, ReceiveReady, ReceiveNotReady and
        /// FrameTransmissionFailed are raised on the control thread.
        /// </summary>
        public event EventHandler Reseted = delegate { };

        public event EventHandler Initialized = delegate { };

        public event EventHandler ReceiveNotReady = delegate { };

        public event EventHandler ReceiveReady = delegate { };

        /// <summary>
        /// Raised only from ConnectionReset, once for each frame still queued or awaiting
        /// acknowledgement.
        /// </summary>
        public event EventHandler<FrameTransmissionFailedEventArgs<TFrame>> FrameTransmissionFailed = delegate { };

        /// <summary>
        /// Raised on the connection's callback thread without HDLC and on the control thread with
        /// it; exceptions thrown by handlers are logged, not rethrown.
        /// </summary>
        public event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived = delegate { };

        /// <summary>
        /// Without HDLC this fires as soon as the bytes are handed to the connection; with HDLC it
        /// fires only when the peer acknowledges the frame via N(R).
        /// </summary>
        public event EventHandler<FrameTransmittedEventArgs<TFrame>> FrameTransmitted = delegate { };

        #endregion
        #region Constructor

        /// <summary>
        /// Uses a fixed Crc16Provider configuration and forwards to the overload below.
        /// </summary>
        [Obsolete("Constructor is deprecated, please use constructor with HdlcVariant and CrcProvider.")]
        public Protocol(IConnection connection, Func<byte[], TFrame> createFrameFunction, int maxFrameSize = 64, bool useHdlcFlowControl = false, int txWindowSize = 4) :
            this(connection, new Crc16Provider(0x1021, 0x0000, 0xFFFF, true, true, ByteOrder.LittleEndian), createFrameFunction, maxFrameSize, useHdlcFlowControl, txWindowSize) { }

        /// <summary>
        /// Maps the flag to AsynchronousBalancedMode or Disabled and runs the control thread at
        /// AboveNormal priority.
        /// </summary>
        [Obsolete("Constructor is deprecated, please use constructor with HdlcVariant.")]
        public Protocol(IConnection connection, ICrcProvider crcProvider, Func<byte[], TFrame> createFrameFunction, int maxFrameSize = 64, bool useHdlcFlowControl = false, int txWindowSize = 4) :
            this(connection, crcProvider, createFrameFunction, maxFrameSize, useHdlcFlowControl ? HdlcVariant.AsynchronousBalancedMode : HdlcVariant.Disabled, txWindowSize, ThreadPriority.AboveNormal) { }

        /// <summary>
        /// Validation comes first, then buffers and HDLC machinery, and the DataReceived
        /// subscription last, so the first callback finds every buffer, queue and event already in
        /// place.
        /// </summary>
        public Protocol(IConnection connection, ICrcProvider crcProvider, Func<byte[], TFrame> createFrameFunction, int maxFrameSize, HdlcVariant hdlcVariant, int txWindowSize = 4, ThreadPriority threadPriority = ThreadPriority.AboveNormal)
        {
            // Each instance logs under a name that includes the connection's ToString() result.
            log = LogManager.GetLogger("Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC.Protocol[" + connection + "]");

            // The window is checked only with HDLC; without it the argument is ignored and
            // TransmitWindowSize stays 0.
            if (hdlcVariant != HdlcVariant.Disabled && txWindowSize < 1)
                throw new ArgumentOutOfRangeException(nameof(txWindowSize), txWindowSize, "Value must be at least 1");

            // The overhead is the CRC bytes, the COBS size reported for an empty input and two
            // zero delimiters, plus one header byte with HDLC. Example: with a 2-byte CRC and if
            // Cobs.MaxEncodedSize(0) returned 1, this is 5 bytes without HDLC and 6 with it, so
            // maxFrameSize 64 leaves 59 or 58 payload bytes.
            hdlcOverhead = (hdlcVariant == HdlcVariant.Disabled)
                ? crcProvider.CrcLength + Cobs.MaxEncodedSize(0) + 2 // addr (optional), crc, delimiter
                : crcProvider.CrcLength + HdlcHeaderLength + Cobs.MaxEncodedSize(0) + 2; // addr, crc, delimiter

            // Guarantees that MaxPayloadSize is at least 1.
            if (maxFrameSize <= hdlcOverhead)
                throw new ArgumentOutOfRangeException(nameof(maxFrameSize), maxFrameSize, $"Value must be greater than {hdlcOverhead}");

            this.connection = connection;
            this.crcProvider = crcProvider;
            this.createFrameFunction = createFrameFunction;
            this.maxFrameSize = maxFrameSize;
            maxPayloadSize = maxFrameSize - hdlcOverhead;

            Suspended = false;
            HdlcVariant = hdlcVariant;

            // Both receive buffers hold MaxFrameSize bytes; more non-zero bytes than that before a
            // delimiter count as an overrun in ReceiveFrame.
            dataBuffer = new byte[MaxFrameSize];
            frameBuffer = new byte[MaxFrameSize];

            if (HdlcFlowControlEnabled)
            {
                transmitWindowSize = txWindowSize;
                // Both ends start ready and at sequence 0, which is the same state ConnectionReset
                // restores.
                localReceiverReady = true;
                remoteReceiverReady = true;
                vs = 0;
                vr = 0;

                receiveQueue = new Queue<byte[]>();
                transmissionQueue = new Queue<TxQueueEntry<TFrame>>();
                processedQueue = new Queue<TxQueueEntry<TFrame>>();

                reseted = new AutoResetEvent(false);
                initialize = new AutoResetEvent(false);
                receive = new AutoResetEvent(false);
                transmit = new AutoResetEvent(false);
                setRnr = new AutoResetEvent(false);
                clearRnr = new AutoResetEvent(false);

                controlTaskCancellationTokenSource = new CancellationTokenSource();
                // The thread starts right away and waits for signals. No SABME is sent here, so
                // link setup waits for Initialize or a SABME from the peer.
                controlTask = new Thread(ControlTask) { Priority = threadPriority, Name = "CFC.Protocol[" + connection + "]" };
                controlTask.Start();
            }

            dataReceived = 0;

            dataReceivedEventHandler = DataReceived;
            // The delegate is kept in a field so that Suspend, Resume and Dispose remove and add
            // the same instance.
            connection.DataReceived += dataReceivedEventHandler;
        }

        #endregion
        #region Methods (Status / Transmission)

        /// <summary>
        /// Re-subscribes the receive handler; it does nothing when the instance is not suspended.
        /// </summary>
        public void Resume()
        {
            CheckDisposed();

            if (!Suspended)
                return;

            // Drops partial frame bytes from before the suspension so they are not joined to new
            // data.
            dataReceived = 0;
            connection.DataReceived += dataReceivedEventHandler;
            Suspended = false;
        }

        /// <summary>
        /// Stops reception only. Queued HDLC frames, retransmissions and timeouts continue on the
        /// control thread, and bytes that arrive meanwhile are never seen.
        /// </summary>
        public void Suspend()
        {
            CheckDisposed();

            if (Suspended)
                return;

            connection.DataReceived -= dataReceivedEventHandler;
            Suspended = true;
        }

        /// <summary>
        /// Sends one payload directly, or with HDLC queues it for the control thread. Throws
        /// ArgumentOutOfRangeException when the data is longer than MaxPayloadSize.
        /// </summary>
        public void TransmitFrame(TFrame frame)
        {
            CheckDisposed();

            if (frame.Data.Length > MaxPayloadSize)
                throw new ArgumentOutOfRangeException(nameof(frame), frame.Data.Length, $"frame.Data.Length must be smaller than {MaxPayloadSize} Bytes.");

            // Locking on the instance serializes callers, so N(S) values are assigned in call
            // order.
            lock (this)
            {
                if (HdlcFlowControlEnabled)
                {
                    // enqueue frame if flow control is enabled
                    lock (transmissionQueue)
                    {
                        // The N(S) is fixed at enqueue time and kept across retransmissions.
                        // Example: with vs at 7 the frame gets N(S) 7 and vs wraps to 0.
                        transmissionQueue.Enqueue(new TxQueueEntry<TFrame>(frame, vs));
                        vs = (byte)((vs + 1) % hdlcModulo);
                    }

                    // trigger transmit
                    transmit.Set();
                }
                else
                {
                    // assemble payload + crc
                    var payloadAndCrc = new byte[frame.Data.Length + crcProvider.CrcLength];

                    // Without HDLC the layout before encoding is the payload followed by the CRC
                    // of the payload alone, with no header.
                    Array.Copy(frame.Data, 0, payloadAndCrc, 0, frame.Data.Length);
                    Array.Copy(crcProvider.Calculate(frame.Data), 0, payloadAndCrc, frame.Data.Length, crcProvider.CrcLength);

                    // assemble cobs frame
                    var tmp = new byte[Cobs.MaxEncodedSize(payloadAndCrc.Length)];
                    // Encodes into a buffer sized by Cobs.MaxEncodedSize and then uses only the
                    // length actually returned.
                    var cobsDataLength = Cobs.Encode(payloadAndCrc, 0, payloadAndCrc.Length, tmp, 0, tmp.Length);

                    // The frame gets a zero on both sides. The leading zero makes the receiver end
                    // whatever partial bytes it holds, and the receiver skips the empty frame
                    // between two consecutive zeros.
                    var cobsFrame = new byte[1 + cobsDataLength + 1];
                    cobsFrame[0] = 0;
                    Array.Copy(tmp, 0, cobsFrame, 1, cobsDataLength);
                    cobsFrame[1 + cobsDataLength] = 0;

                    // transmit to peer
                    connection.TransmitData(cobsFrame, 0, cobsDataLength + 2);

                    // Raised synchronously on the caller's thread right after the send, with no
                    // acknowledgement involved. If TransmitData throws, the exception reaches the
                    // caller in this path and the event is not raised.
                    EventHelper.TriggerEvent(FrameTransmitted, this, new FrameTransmittedEventArgs<TFrame>(frame));
                }
            }
        }

        /// <summary>
        /// Signals the control thread to run ConnectionReset; with HDLC disabled it does nothing.
        /// </summary>
        public void Reset(bool waitForCompletion = false)
        {
            CheckDisposed();

            lock (this)
            {
                if (HdlcFlowControlEnabled)
                {
                    if (waitForCompletion)
                    {
                        var eventHandler = new AutoResetEvent(false);
                        void EventCallback(object s, EventArgs e) => eventHandler.Set();

                        try
                        {
                            // The handler is subscribed before signalling so the Reseted raised by
                            // the control thread cannot be missed. Any Reseted ends the wait,
                            // including one caused by an acknowledgement timeout, and an exception
                            // is thrown if none arrives within 500 ms.
                            Reseted += EventCallback;
                            reseted.Set();

                            if (!eventHandler.WaitOne(500))
                                throw new Exception("Reset not executed by HDLC control within timeout");
                        }
                        finally
                        {
                            Reseted -= EventCallback;
                        }
                    }
                    else
                        reseted.Set();
                }
            }
        }

        /// <summary>
        /// Signals the control thread to start sending SABME frames; with HDLC disabled it does
        /// nothing.
        /// </summary>
        public void Initialize(bool waitForCompletion = false)
        {
            CheckDisposed();

            lock (this)
            {
                if (HdlcFlowControlEnabled)
                {
                    if (waitForCompletion)
                    {
                        var eventHandler = new AutoResetEvent(false);
                        void EventCallback(object s, EventArgs e) => eventHandler.Set();

                        try
                        {
                            Initialized += EventCallback;
                            initialize.Set();

                            // Waits for all SABME attempts plus 100 ms; with the defaults that is
                            // 400 × 3 + 100 = 1300 ms. An Initialized raised because the peer sent
                            // a SABME also ends the wait.
                            if (!eventHandler.WaitOne(InitializeTimeout * (InitializeRetryCount + 1) + 100))
                                throw new Exception("SABM frame not acknowledged by remote device");
                        }
                        finally
                        {
                            Initialized -= EventCallback;
                        }
                    }
                    else
                        initialize.Set();
                }
            }
        }

        /// <summary>
        /// The control thread then clears localReceiverReady, restarts the grace counter and sends
        /// RNR at once; without HDLC this does nothing.
        /// </summary>
        public void SetReceiveNotReady()
        {
            CheckDisposed();

            if (HdlcFlowControlEnabled)
                setRnr.Set();
        }

        /// <summary>
        /// The control thread then sets localReceiverReady and sends RR at once; without HDLC this
        /// does nothing.
        /// </summary>
        public void ClearReceiveNotReady()
        {
            CheckDisposed();

            if (HdlcFlowControlEnabled)
                clearRnr.Set();
        }

        #endregion
        #region Methods (Reception)

        /// <summary>
        /// Splits the raw byte stream on zero bytes. Non-zero bytes collect in dataBuffer, and each
        /// zero ends the current frame, which is COBS-decoded into frameBuffer, checked for length
        /// and CRC, then queued for the control thread or, without HDLC, processed at once. Any
        /// failure logs a warning and drops only that frame. The buffer state carries over between
        /// calls, so one frame may span several DataReceived chunks.
        /// </summary>
        private void ReceiveFrame(byte[] frame)
        {
            for (var i = 0; i < frame.Length; i++)
            {
                var b = frame[i];

                if (b == 0)
                {
                    // check for empty frame (consecutive delimiters)
                    if (dataReceived > 0)
                    {
                        // A decoding exception ends up in the outer catch and is logged as an
                        // invalid COBS frame.
                        try
                        {
                            // try to decode from cobs
                            var cobsPayloadLength = Cobs.Decode(dataBuffer, 0, dataReceived, frameBuffer, 0, frameBuffer.Length);
                            // HDLC frames need at least the header byte plus the CRC; without HDLC
                            // a frame holding only a CRC, with an empty payload, is accepted.
                            // Example: with a 2-byte CRC, a decoded length of 2 passes without
                            // HDLC but is rejected as too short with it.
                            if (cobsPayloadLength < (HdlcFlowControlEnabled ? 1 : 0) + crcProvider.CrcLength)
                            {
                                Log.Warn("Received frame is too short");
                            }
                            else
                            {
                                // validate crc
                                var crc = crcProvider.Calculate(frameBuffer, 0, cobsPayloadLength - crcProvider.CrcLength);
                                // The CRC covers every decoded byte before the trailing CRC bytes,
                                // including the HDLC header when present, which matches how the
                                // send methods compute it.
                                if (!CompareArray(crc, 0, frameBuffer, cobsPayloadLength - crcProvider.CrcLength, crcProvider.CrcLength))
                                {
                                    Log.Warn("Received frame with invalid CRC");
                                }
                                else
                                {
                                    // forward successfully decoded frame for further processing
                                    try
                                    {
                                        if (HdlcFlowControlEnabled)
                                        {
                                            // enqueue frame without crc for control task
                                            var payload = new byte[cobsPayloadLength - crcProvider.CrcLength];
                                            // The copy is needed because frameBuffer is
                                            // overwritten by the next frame while this one waits
                                            // in the queue.
                                            Array.Copy(frameBuffer, 0, payload, 0, payload.Length);

                                            lock (receiveQueue)
                                            {
                                                receiveQueue.Enqueue(payload);
                                            }

                                            receive.Set();
                                        }
                                        else
                                        {
                                            // Without HDLC the frame is handled on the
                                            // connection's callback thread before the rest of this
                                            // chunk is examined.
                                            ProcessFrame(frameBuffer, 0, cobsPayloadLength - crcProvider.CrcLength);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Catching here keeps handling errors from being reported
                                        // as COBS errors, and the buffer index is still reset
                                        // afterwards.
                                        Log.Warn("Exception in frame handling", e);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Log.Warn("Invalid COBS frame received");
                        }
                    }

                    // clear buffer index
                    dataReceived = 0;
                }
                // check for end of buffer overrun and discard current frame
                else if (dataReceived < dataBuffer.Length)
                {
                    // Only non-zero bytes are stored, so dataBuffer never holds the delimiters.
                    dataBuffer[dataReceived++] = b;
                }
                // else discard byte
                else
                {
                    // On overflow the partial frame and the current byte are dropped, and the
                    // bytes up to the next zero start a new fragment that will fail decoding or
                    // the CRC check. Example: with MaxFrameSize 64, the 65th non-zero byte in a
                    // row lands here.
                    Log.Warn("RX buffer overrun");
                    dataReceived = 0;
                }
            }
        }

        /// <summary>
        /// Returns true only when all count bytes match. Null arrays or ranges shorter than count
        /// give false instead of throwing, and a count of 0 gives true.
        /// </summary>
        private bool CompareArray(byte[] left, int leftPos, byte[] right, int rightPos, int count)
        {
            // Function to compare count number of bytes of array left starting at leftPos with right starting at rightPos
            if (left == null || right == null)
                return false;

            if (left.Length - leftPos < count)
                return false;

            if (right.Length - rightPos < count)
                return false;

            for (var i = 0; i < count; i++)
            {
                if (left[i + leftPos] != right[i + rightPos])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the payload so the TFrame never shares the reused receive buffers, builds it with
        /// createFrameFunction and raises FrameReceived. A factory exception is logged and drops
        /// the frame, as does a null result, and exceptions from handlers are logged.
        /// </summary>
        private void ProcessFrame(byte[] frame, int index, int length)
        {
            var payload = new byte[length];
            Array.Copy(frame, index, payload, 0, length);

            TFrame receivedFrame = default(TFrame);
            try
            {
                receivedFrame = createFrameFunction(payload);
            }
            catch (Exception)
            {
                Log.WarnFormat("Invalid frame payload (0x{0})!", BinaryString.ToString(payload));
            }

            if (receivedFrame == null)
                return;

            // The level check avoids formatting the frame when debug output is off.
            if (Log.Level >= LogLevel.Debug)
            {
                Log.DebugFormat("RX - {0}", receivedFrame);
            }

            try
            {
                FrameReceived(this, new FrameReceivedEventArgs<TFrame>(receivedFrame));
            }
            catch (Exception e)
            {
                Log.Warn("Exception in FrameReceived handler", e);
            }
        }

        #endregion
        #region Methods (Transmission)

        /// <summary>
        /// Logs send failures instead of throwing, so the control thread keeps running. An I-frame
        /// whose send failed still counts as sent and is repeated by the acknowledgement timeout.
        /// </summary>
        private void TransmitFrame(byte[] frame)
        {
            try
            {
                connection.TransmitData(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                Log.Error($"TransmitData with data = [{string.Join("-", frame)}] failed: {e}");
            }
        }

        #endregion
        #region Methods (Connection State)

        /// <summary>
        /// Runs only on the control thread. It restores both receiver flags and the sequence
        /// counters to 0, then reports FrameTransmissionFailed for every frame, both sent and
        /// unsent, before clearing the queues. V(S) is reset under the transmission queue lock
        /// with the clearing, so frames queued later start again at N(S) 0.
        /// </summary>
        private void ConnectionReset()
        {
            // enable transmission in remote receiver
            remoteReceiverReady = true;
            localReceiverReady = true;
            vr = 0;

            // notify frame transmission failed for all frames not yet acknowledged
            lock (processedQueue)
            {
                // FrameTransmissionFailed handlers run while processedQueue is locked: sent but
                // unacknowledged frames are reported first, then never-sent frames in queue order.
                foreach (var frame in processedQueue)
                {
                    EventHelper.TriggerEvent(FrameTransmissionFailed, this, new FrameTransmissionFailedEventArgs<TFrame>(frame.Frame));
                }
                processedQueue.Clear();
            }

            // notify frame transmission failed for all frames in transmissionQueue
            lock (transmissionQueue)
            {
                foreach (var frame in transmissionQueue)
                {
                    EventHelper.TriggerEvent(FrameTransmissionFailed, this, new FrameTransmissionFailedEventArgs<TFrame>(frame.Frame));
                }
                transmissionQueue.Clear();
                vs = 0;
            }
        }

        /// <summary>
        /// Sends at most one queued I-frame per call and moves it to processedQueue. It returns
        /// false and sends nothing when the peer has signalled RNR, the window is full or nothing
        /// is queued, so the I-frame handler can reply with an S-frame instead.
        /// </summary>
        private bool TransmitQueuedFrames()
        {
            if (!remoteReceiverReady)
                return false;

            TxQueueEntry<TFrame> frame;
            lock (processedQueue)
            {
                if (processedQueue.Count >= TransmitWindowSize)
                    return false;
            }

            lock (transmissionQueue)
            {
                if (transmissionQueue.Count == 0)
                    return false;

                frame = transmissionQueue.Dequeue();
            }

            // Sent outside both locks; the frame carries the N(S) given at enqueue and the current
            // vr as N(R).
            TransmitIFrame(frame.Frame.Data, frame.SendSequenceNumber);

            // Transmissions and Timestamp start the acknowledgement timer that ControlTask checks
            // in its idle branch.
            frame.Transmissions = 1;
            frame.Timestamp = Environment.TickCount;
            lock (processedQueue)
            {
                processedQueue.Enqueue(frame);

                // With room left in the window and more frames waiting, transmit is signalled
                // again so the next loop pass sends the next frame. Example: with window 4,
                // nothing outstanding and three frames queued, they go out on three consecutive
                // passes.
                if (processedQueue.Count < TransmitWindowSize)
                {
                    lock (transmissionQueue)
                    {
                        if (transmissionQueue.Count > 0)
                            transmit.Set();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// N(R) is the next N(S) the peer expects, so every outstanding frame ahead of the one
        /// carrying that N(S) is acknowledged. Example: outstanding N(S) 2, 3 and 4 with N(R) 4
        /// release 2 and 3 and raise FrameTransmitted for each, leaving 4; if no outstanding frame
        /// carries N(R), all of them are released.
        /// </summary>
        private void ProcessRemoteReceiveSequenceNumber(byte remoteReceiveSequenceNumber)
        {
            // peer reported frames as received, remove them from the processed queue
            lock (processedQueue)
            {
                while (processedQueue.Count > 0 && processedQueue.Peek().SendSequenceNumber != remoteReceiveSequenceNumber)
                {
                    var frame = processedQueue.Dequeue();
                    EventHelper.TriggerEvent(FrameTransmitted, this, new FrameTransmittedEventArgs<TFrame>(frame.Frame));
                }
            }

            // see if we can send queued data if there are free entries in the processed queue
            if (processedQueue.Count < TransmitWindowSize && transmissionQueue.Count > 0)
                transmit.Set();
        }

        #endregion
        #region Methods (Control Frame Transmission)

        /// <summary>
        /// Builds the header, the data and a CRC over both, COBS-encodes the result, wraps it in
        /// zero delimiters and sends it.
        /// </summary>
        private void TransmitIFrame(byte[] data, byte sendSequenceNumber)
        {
            if (Log.Level >= LogLevel.Info)
                Log.Info($"Send I-frame - N(R):{vr} N(S):{sendSequenceNumber} Data:{BinaryString.ToString(data)}");

            var iFrame = new byte[HdlcHeaderLength + data.Length + crcProvider.CrcLength];
            // vr goes into bits 7–5 and N(S) into bits 3–1, with bit 0 clear to mark an I-frame.
            // Example: vr 3 and N(S) 5 give 0x60 | 0x0A = 0x6A.
            iFrame[0] = (byte)((((vr << 5) & 0xE0) | (sendSequenceNumber << 1) & 0x0E));
            Array.Copy(data, 0, iFrame, 1, data.Length);
            Array.Copy(crcProvider.Calculate(iFrame, 0, 1 + data.Length), 0, iFrame, 1 + data.Length, crcProvider.CrcLength);

            // COBS output contains no zero bytes, so the delimiters added below are the only zeros
            // on the wire.
            var bytes = Cobs.Encode(iFrame);

            var txBytes = new byte[1 + bytes.Count() + 1];
            txBytes[0] = 0;
            Array.Copy(bytes.ToArray(), 0, txBytes, 1, bytes.Count());
            txBytes[1 + bytes.Count()] = 0;

            TransmitFrame(txBytes);
        }

        /// <summary>
        /// Sends RR or RNR depending on localReceiverReady with vr as N(R), so one S-frame both
        /// acknowledges peer frames and reports local readiness.
        /// </summary>
        private void TransmitSFrame()
        {
            var sFrame = new byte[HdlcHeaderLength + crcProvider.CrcLength];

            var sFrameType = localReceiverReady ? SFrameType.ReceiveReady : SFrameType.ReceiveNotReady;

            if (Log.Level >= LogLevel.Info)
                Log.Info($"Send S-frame - N(R):{vr} Type:{GetSFrameTypeString(sFrameType)}");

            // Bits 7–5 hold vr, bits 3–2 the variant-specific S code and bits 1–0 the pattern 01.
            // Example: vr 2 and RNR in the non-legacy variant (code 1) give 0x40 | 0x04 | 0x01 =
            // 0x45.
            sFrame[0] = (byte)((vr << 5) & 0xE0 | GetSFrameType(sFrameType) << 2 | 0x01);
            Array.Copy(crcProvider.Calculate(sFrame, 0, 1), 0, sFrame, 1, crcProvider.CrcLength);

            var bytes = Cobs.Encode(sFrame);

            var txBytes = new byte[1 + bytes.Count() + 1];
            txBytes[0] = 0;
            Array.Copy(bytes.ToArray(), 0, txBytes, 1, bytes.Count());
            txBytes[1 + bytes.Count()] = 0;

            TransmitFrame(txBytes);
        }

        /// <summary>
        /// A U-frame is just the header byte and its CRC, with no sequence numbers.
        /// </summary>
        private void TransmitUFrame(UFrameType uFrameType)
        {
            if (Log.Level >= LogLevel.Info)
                Log.Info($"Send U-frame - Type:{GetUFrameTypeString(uFrameType)}");

            var uFrame = new byte[HdlcHeaderLength + crcProvider.CrcLength];

            // The 5-bit type is split: its upper three bits go to bits 7–5 and its lower two to
            // bits 3–2, with bits 1–0 set to 11. Example: SABME (0x07) becomes 0x20 | 0x0C | 0x03
            // = 0x2F and UA (0x0C) becomes 0x63; the receive path reverses this.
            uFrame[0] = (byte)(((((byte)uFrameType) << 3) & 0xE0) | (((byte)uFrameType) << 2 & 0x0C) | 0x03);
            Array.Copy(crcProvider.Calculate(uFrame, 0, 1), 0, uFrame, 1, crcProvider.CrcLength);

            var bytes = Cobs.Encode(uFrame);

            var txBytes = new byte[1 + bytes.Count() + 1];
            txBytes[0] = 0;
            Array.Copy(bytes.ToArray(), 0, txBytes, 1, bytes.Count());
            txBytes[1 + bytes.Count()] = 0;

            TransmitFrame(txBytes);
        }

        #endregion
        #region Methods (Control Task)

        /// <summary>
        /// Decides whether an in-sequence I-frame is accepted: always while the local receiver is
        /// ready, and after SetReceiveNotReady only for the next TransmitWindowSize frames, which
        /// the peer may already have sent. Example: with window 4, four more frames are accepted
        /// and the fifth is ignored and left unacknowledged.
        /// </summary>
        private bool bEnableRemoteRnrTransmission()
        {
            var bReceive = localReceiverReady;
            if (!bReceive && localReceiverNotReadyCount < TransmitWindowSize)
            {
                localReceiverNotReadyCount++;
                bReceive = true;
            }
            return bReceive;
        }

        /// <summary>
        /// Updates remoteReceiverReady from a received S-frame and raises ReceiveReady or
        /// ReceiveNotReady only when the value changes; REJ and SREJ count as ready.
        /// </summary>
        private void SendRemoteReceiverReady(SFrameType sFrameType)
        {
            var receiverReady = sFrameType != SFrameType.ReceiveNotReady;
            if (remoteReceiverReady != receiverReady)
            {
                remoteReceiverReady = receiverReady;
                if (receiverReady)
                {
                    ReceiveReady(this, EventArgs.Empty);
                }
                else
                {
                    ReceiveNotReady(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Handles every signal from the public methods and the receive path one at a time on a
        /// single thread. After 50 ms with no signal it checks the acknowledgement and
        /// initialization timeouts. It runs until Dispose sets the cancellation token.
        /// </summary>
        private void ControlTask()
        {
            try
            {
                // The order matters: WaitAny reports the signalled handle with the lowest index,
                // so a pending reset is handled before initialization, received frames and
                // transmissions.
                var events = new WaitHandle[]
                {
                    reseted,
                    initialize,
                    receive,
                    transmit,
                    setRnr,
                    clearRnr,
                    controlTaskCancellationTokenSource.Token.WaitHandle
                };

                do
                {
                    // The 50 ms timeout also sets the granularity of the retransmission and SABME
                    // retry timers, which are checked only when no handle fires for 50 ms.
                    var index = WaitHandle.WaitAny(events, 50);

                    if (index >= 0 && index < events.Length)
                    {
                        if (events[index] == reseted)
                        {
                            ConnectionReset();
                            Log.Info("HDLC reseted");
                            Reseted(this, EventArgs.Empty);
                        }
                        else if (events[index] == initialize)
                        {
                            // A counter of 1 marks one SABME sent; the idle branch resends and
                            // counts up, and a received UA is acted on only while the counter is
                            // non-zero.
                            initializeTicks = Environment.TickCount;
                            initializeCounter = 1;

                            TransmitUFrame(UFrameType.SetAsynchronousBalancedModeExtended);
                        }
                        else if (events[index] == receive)
                        {
                            // Drains the whole queue on one wake-up, because several receive.Set
                            // calls may have collapsed into one.
                            while (true)
                            {
                                byte[] frame = null;

                                lock (receiveQueue)
                                {
                                    if (receiveQueue.Count > 0)
                                    {
                                        frame = receiveQueue.Dequeue();
                                    }
                                }

                                if (frame == null)
                                    break;

                                try
                                {
                                    FrameType frameType;

                                    // Bit 0 clear marks an I-frame; otherwise bit 1 tells an
                                    // S-frame (0) from a U-frame (1).
                                    if ((frame[0] & 0x01) == 0)
                                        frameType = FrameType.Information;
                                    else
                                        frameType = (frame[0] & 0x02) == 0 ? FrameType.Supervisory : FrameType.Unnumbered;

                                    switch (frameType)
                                    {
                                        // received I-frame
                                        case FrameType.Information:
                                            // N(R) comes from bits 7–5 and N(S) from bits 3–1, the
                                            // layout TransmitIFrame writes.
                                            var remoteReceiveSequenceNumberI = (byte)((frame[0] >> 5) & 0x07);
                                            var remoteSentSequenceNumberI = (byte)((frame[0] >> 1) & 0x07);

                                            if (Log.Level >= LogLevel.Info)
                                            {
                                                if (frame.Length - 1 > 0)
                                                    Log.Info($"Received I-frame - N(R):{remoteReceiveSequenceNumberI} N(S):{remoteSentSequenceNumberI} Data:{BinaryString.ToString(frame, 1, frame.Length - 1)}");
                                                else
                                                    Log.Info($"Received I-frame - N(R):{remoteReceiveSequenceNumberI} N(S):{remoteSentSequenceNumberI}");
                                            }

                                            // Acknowledgements are taken from every I-frame, even
                                            // one that is then ignored for its N(S) or because of
                                            // RNR.
                                            ProcessRemoteReceiveSequenceNumber(remoteReceiveSequenceNumberI);

                                            // validate sent sequence number
                                            if (remoteSentSequenceNumberI != vr)
                                            {
                                                // An out-of-sequence frame does not advance vr, so
                                                // the peer keeps it unacknowledged and resends it
                                                // after its own timeout.
                                                Log.Warn($"I-frame with invalid sent sequence number ignored (Received:{remoteSentSequenceNumberI} Expected:{vr})");
                                            }
                                            else
                                            {
                                                // check local receiver ready flag
                                                if (!bEnableRemoteRnrTransmission())
                                                {
                                                    Log.Warn($"Received I-frame #{localReceiverNotReadyCount} since RNR was set. Ignored.");
                                                }
                                                else
                                                {
                                                    // vr advances before the payload is handed on, so
                                                    // the reply sent below carries the new N(R).
                                                    vr = (byte)((vr + 1) % hdlcModulo);
                                                    // Offset HdlcPayloadOffset strips the header byte;
                                                    // ReceiveFrame has already removed the CRC.
                                                    ProcessFrame(frame, HdlcPayloadOffset, frame.Length - HdlcPayloadOffset);
                                                }
                                            }

                                            // check for transmission of pending i-frames in processing queue
                                            if (!TransmitQueuedFrames()) // respond with S-frame if no i-frame has been sent
                                            {
                                                // Every received I-frame gets an answer: a queued
                                                // I-frame carrying the current vr or, failing that,
                                                // an RR or RNR S-frame, so the peer learns vr even
                                                // when its frame was ignored.
                                                TransmitSFrame();
                                            }
                                            break;

                                        // received S-frame
                                        case FrameType.Supervisory:
                                            var remoteReceiveSequenceNumberS = (byte)((frame[0] >> 5) & 0x07);
                                            // Bits 3–2 hold the S code, which is mapped according
                                            // to the active variant; a received S-frame gets no
                                            // reply.
                                            var sFrameType = GetSFrameType((byte)((frame[0] >> 2) & 0x03));

                                            if (Log.Level >= LogLevel.Info)
                                            {
                                                Log.Info($"Received S-frame - N(R):{remoteReceiveSequenceNumberS} Type:{GetSFrameTypeString(sFrameType)}");
                                            }

                                            // Readiness is updated before acknowledgements are
                                            // processed, so a transmit signalled because the
                                            // window freed up only sends if the peer is ready.
                                            SendRemoteReceiverReady(sFrameType);
                                            ProcessRemoteReceiveSequenceNumber(remoteReceiveSequenceNumberS);

                                            break;

                                        // received U-frame
                                        case FrameType.Unnumbered:
                                            // Rebuilds the 5-bit type from bits 3–2 (low part) and
                                            // bits 7–5 (high part), reversing TransmitUFrame;
                                            // types other than SABME and UA are logged and
                                            // otherwise ignored.
                                            var uFrameType = (UFrameType)((frame[0] >> 2 & 0x03) | ((frame[0] >> 3) & 0x1C));

                                            if (Log.Level >= LogLevel.Info)
                                                Log.Info("Received U-frame - Type:" + GetUFrameTypeString(uFrameType));

                                            switch (uFrameType)
                                            {
                                                // received set asynchronous balanced mode extended
                                                case UFrameType.SetAsynchronousBalancedModeExtended:
                                                    // A peer SABME resets local state, failing any
                                                    // queued or outstanding frames, and raises
                                                    // Initialized before the UA goes out.
                                                    ConnectionReset();
                                                    Log.Info("HDLC initialized by peer request");
                                                    Initialized(this, EventArgs.Empty);
                                                    TransmitUFrame(UFrameType.UnnumberedAcknowledgement);
                                                    break;

                                                case UFrameType.UnnumberedAcknowledgement:
                                                    // A UA with no local SABME pending is ignored, and
                                                    // once one is accepted, further UAs for the same
                                                    // attempt are ignored too.
                                                    if (initializeCounter != 0)
                                                    {
                                                        initializeCounter = 0;
                                                        initializeTicks = 0;

                                                        ConnectionReset();
                                                        Log.Info("HDLC initialized by local request");
                                                        Initialized(this, EventArgs.Empty);
                                                    }
                                                    break;
                                            }
                                            break;

                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A malformed frame or a failing handler costs only this
                                    // frame; the loop continues with the next queued one.
                                    Log.Warn("Exception in frame handling", e);
                                }
                            }
                        }
                        else if (events[index] == transmit)
                        {
                            // Sends one frame; further frames follow through the re-signalling in
                            // TransmitQueuedFrames.
                            TransmitQueuedFrames();
                        }
                        else if (events[index] == controlTaskCancellationTokenSource.Token.WaitHandle)
                        {
                            break;
                        }
                        else if (events[index] == setRnr)
                        {
                            // Restarts the grace counter used by bEnableRemoteRnrTransmission and
                            // tells the peer RNR at once.
                            localReceiverReady = false;
                            localReceiverNotReadyCount = 0;
                            TransmitSFrame();
                        }
                        else if (events[index] == clearRnr)
                        {
                            localReceiverReady = true;
                            TransmitSFrame();
                        }
                    }
                    else if (index == WaitHandle.WaitTimeout)
                    {
                        // Only the oldest outstanding frame's timestamp is checked; because all
                        // outstanding frames are resent together, it stands for the whole window.
                        TxQueueEntry<TFrame> frame = null;
                        lock (processedQueue)
                        {
                            if (processedQueue.Count > 0)
                            {
                                frame = processedQueue.Peek();
                            }
                        }

                        if (frame != null && Environment.TickCount - frame.Timestamp > TransmitAcknowledgeTimeout)
                        {
                            // Example with defaults: after the first send Transmissions is 1, the
                            // first and second timeouts resend (2, then 3), and at the third
                            // timeout 3 > 2 resets the link and fails every frame.
                            if (frame.Transmissions > TransmitMaxRetryCount)
                            {
                                // transmission of at least one frame not acknowledged -> re-initialize communication
                                Log.Info("Acknowledge timeout -> terminate session");

                                ConnectionReset();
                                Log.Info("HDLC reseted");
                                Reseted(this, EventArgs.Empty);
                            }
                            else
                            {
                                // resend frames not acknowledged
                                Log.Info("Acknowledge timeout -> resend not acknowledged frames");

                                TxQueueEntry<TFrame>[] frames;
                                lock (processedQueue)
                                {
                                    // A snapshot is taken under the lock and resent outside it;
                                    // each frame keeps its N(S) but carries the current vr.
                                    frames = processedQueue.ToArray();
                                }

                                foreach (var txFrame in frames)
                                {
                                    TransmitIFrame(txFrame.Frame.Data, txFrame.SendSequenceNumber);
                                    txFrame.Timestamp = Environment.TickCount;
                                    txFrame.Transmissions++;
                                }
                            }
                        }

                        // Example with defaults: SABMEs go out at about 0, 400 and 800 ms, and at
                        // about 1200 ms the counter has reached 3 and the attempt is dropped
                        // without raising any event.
                        if (initializeCounter > 0 && Environment.TickCount - initializeTicks > InitializeTimeout)
                        {
                            if (initializeCounter >= 1 + InitializeRetryCount)
                            {
                                // initialization timeout
                                Log.Info($"Initialize not acknowledged after {1 + InitializeRetryCount} attempts");
                                initializeCounter = 0;
                                initializeTicks = 0;
                            }
                            else
                            {
                                // resend initialization request
                                TransmitUFrame(UFrameType.SetAsynchronousBalancedModeExtended);
                                initializeTicks = Environment.TickCount;
                                initializeCounter++;
                            }
                        }
                    }
                } while (!controlTaskCancellationTokenSource.Token.IsCancellationRequested);

                if (Log.Level >= LogLevel.Debug)
                    Log.Debug("Control Task completed");
            }
            catch (ObjectDisposedException)
            {
                // still transmitting while disposing the object
            }
            catch (AggregateException)
            {
                // still transmitting while disposing the object
            }
            catch (Exception e)
            {
                // Any other exception ends the control thread after logging, and no further HDLC
                // frames are handled afterwards.
                Log.Fatal(ToString() + " - HDLC Control Task failed", e);
            }
        }

        #endregion
        #region Methods (Misc)

        /// <summary>
        /// Unknown types fall back to their hexadecimal value for logging.
        /// </summary>
        private string GetUFrameTypeString(UFrameType uFrameType)
        {
            switch (uFrameType)
            {
                case UFrameType.SetAsynchronousBalancedModeExtended:
                    return "SABM";

                case UFrameType.UnnumberedAcknowledgement:
                    return "UA";

                default:
                    return $"0x{(byte)uFrameType:X2}";
            }
        }

        private string GetSFrameTypeString(SFrameType sFrameType)
        {
            switch (sFrameType)
            {
                case SFrameType.ReceiveReady:
                    return "RR";

                case SFrameType.ReceiveNotReady:
                    return "RNR";

                case SFrameType.Reject:
                    return "REJ";

                case SFrameType.SelectiveReject:
                    return "SREJ";

                default:
                    return $"0x{(byte)sFrameType:X2}";
            }
        }

        /// <summary>
        /// The legacy variant swaps the wire codes of RNR and REJ (2 and 1 instead of 1 and 2),
        /// while RR is 0 and SREJ is 3 in both; the byte overload below is the inverse.
        /// </summary>
        private byte GetSFrameType(SFrameType sFrameType)
        {
            switch (sFrameType)
            {
                case SFrameType.ReceiveReady:
                    return 0;

                case SFrameType.ReceiveNotReady:
                    return HdlcVariant == HdlcVariant.AsynchronousBalancedModeLegacy ? (byte)2 : (byte)1;

                case SFrameType.Reject:
                    return HdlcVariant == HdlcVariant.AsynchronousBalancedModeLegacy ? (byte)1 : (byte)2;

                case SFrameType.SelectiveReject:
                    return 3;

                default:
                    throw new ArgumentOutOfRangeException(nameof(sFrameType));
            }
        }

        /// <summary>
        /// Throws for values above 3; the received-frame path masks to two bits before calling, so
        /// that case does not arise there.
        /// </summary>
        private SFrameType GetSFrameType(byte value)
        {
            switch (value)
            {
                case 0:
                    return SFrameType.ReceiveReady;

                case 1:
                    return HdlcVariant == HdlcVariant.AsynchronousBalancedModeLegacy ? SFrameType.Reject : SFrameType.ReceiveNotReady;

                case 2:
                    return HdlcVariant == HdlcVariant.AsynchronousBalancedModeLegacy ? SFrameType.ReceiveNotReady : SFrameType.Reject;

                case 3:
                    return SFrameType.SelectiveReject;

                default:
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        #endregion
        #region Methods (IDisposable)

        /// <summary>
        /// Raises an exception if the object is disposed.
        /// </summary>
        private void CheckDisposed()
        {
            // Every public method except Dispose calls this first.
            if (disposed)
                throw new ObjectDisposedException(nameof(Protocol<TFrame>));
        }

        /// <summary>
        /// Handles DataReceivedEvent from IConnection.
        /// </summary>
        private void DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Runs on whatever thread the connection raises DataReceived on.
            ReceiveFrame(e.Data);
        }

        /// <summary>
        /// Sets disposed once under the lock, so a second call returns at once. It then cancels and
        /// joins the control thread before unhooking reception and disposing the log. Frames still
        /// queued are dropped without raising FrameTransmissionFailed.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (disposed)
                    return;

                disposed = true;
            }

            if (HdlcFlowControlEnabled)
            {
                controlTaskCancellationTokenSource?.Cancel();
                // Join blocks until the control loop exits, so no control-thread work overlaps the
                // steps below.
                controlTask?.Join();
                controlTask = null;

                controlTaskCancellationTokenSource?.Dispose();
                controlTaskCancellationTokenSource = null;
            }

            connection.DataReceived -= dataReceivedEventHandler;

            log.Dispose();
        }

        #endregion
        #region Hilfsklassen

        /// <summary>
        /// Used only to classify received headers inside the control thread.
        /// </summary>
        private enum FrameType
        {
            Information = 0,
            Supervisory = 1,
            Unnumbered = 2
        }

        private enum SFrameType
        {
            ReceiveReady = 0,
            ReceiveNotReady = 1,
            Reject = 2,
            SelectiveReject = 3
        }

        /// <summary>
        /// The values are the 5-bit codes that TransmitUFrame splits across the header byte.
        /// </summary>
        private enum UFrameType
        {
            SetAsynchronousBalancedModeExtended = 0x07,
            UnnumberedAcknowledgement = 0x0C
        }

        /// <summary>
        /// One queued I-frame. SendSequenceNumber is fixed at creation, Transmissions counts sends
        /// and Timestamp holds the tick count of the most recent one.
        /// </summary>
        private class TxQueueEntry<TxFrame> where TxFrame : IFrame
        {
            public int Transmissions { get; set; }
            public int Timestamp { get; set; }
            public TxFrame Frame { get; }
            public byte SendSequenceNumber { get; }

            public TxQueueEntry(TxFrame frame, byte sendSequenceNumber)
            {
                Transmissions = 0;
                Frame = frame;
                SendSequenceNumber = sendSequenceNumber;
            }
        }

        #endregion
    }
}
