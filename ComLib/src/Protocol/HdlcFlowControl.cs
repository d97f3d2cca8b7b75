/*
 * Runs an HDLC-style link on top of a lower byte channel. Each outgoing payload becomes an I-frame
 * led by one control byte carrying send and receive sequence numbers, acknowledgements go out as
 * RR or RNR S-frames, and SABM and UA U-frames start or restart the session. Transmit hands one
 * payload at a time to a background control task through the toSend slot, which a one-count
 * semaphore guards. That task sends the payload when the remote side is ready and the window has
 * room, retransmits on timeout and drains pending acknowledgements. Received frames arrive through
 * the lower channel's event, update sequence state and remote readiness, trim acknowledged frames
 * and wake the control task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.Protocol
{
    public class HdlcFlowControl : IDataExchange
    {
        private static readonly ILog Log = LogManager.GetLogger("HdlcFlowControl");

        /// <summary>
        /// U-frame type codes are 5-bit values that SendUFrame spreads over control bits 7–5 and
        /// 3–2. For example, SABM 0x07 encodes as 0x2F and UA 0x0C encodes as 0x63.
        /// </summary>
        private static byte HdlcUFrameTypeSABM = 0x07;
        private static byte HdlcUFrameTypeUA = 0x0C;

        /// <summary>
        /// S-frame type codes go into control bits 3–2. RR reports a ready receiver and RNR a
        /// receiver that is not ready.
        /// </summary>
        private static byte HdlcSFrameTypeRR = 0x00;
        private static byte HdlcSFrameTypeRNR = 0x01;
        private static byte HdlcSFrameTypeREJ = 0x02;

        public int MaxDataLength => config.MaxDataLength;

        /// <summary>
        /// Set from received RR and RNR S-frames, and while it is true ProcessSendQueue sends no
        /// new I-frames. The change event fires outside the lock and only when the value actually
        /// changes.
        /// </summary>
        public bool RemoteReceiveNotReady
        {
            get
            {
                lock (remoteReceiveNotReadyLock)
                {
                    return remoteReceiveNotReady;
                }
            }
            private set
            {
                lock (remoteReceiveNotReadyLock)
                {
                    if (remoteReceiveNotReady == value)
                    {
                        return;
                    }

                    remoteReceiveNotReady = value;
                    Log.Info("Remote receiver is " + (remoteReceiveNotReady ? "not" : "") + " ready");
                }

                EventHelper.TriggerEvent(RemoteReceiveNotReadyChanged, this);
            }
        }

        public bool LocalReceiveNotReady
        {
            get
            {
                lock (localReceiveNotReadyLock)
                {
                    return localReceiveNotReady;
                }
            }
            // A real change queues an acknowledgement if none is pending, so the next S-frame
            // promptly tells the peer the new RR or RNR state.
            set
            {
                lock (localReceiveNotReadyLock)
                {
                    if (localReceiveNotReady == value)
                    {
                        return;
                    }

                    localReceiveNotReady = value;
                }

                lock (acknowledgeQueue)
                {
                    if (!acknowledgeQueue.Any())
                    {
                        // With the queue empty, this enqueues expectedSequenceNumber. The nested
                        // lock inside the call is re-entrant on the same thread.
                        acknowledgeQueue.Enqueue(GetNextExpectedSequenceNumber());
                        checkQueuesAutoResetEvent.Set();
                    }
                }
            }
        }

        public void InitializeDataExchange()
        {
            try
            {
                Reset();

                // Sends SABM and waits 500 ms for any U-frame, sending at most three times. The
                // third send is not waited on, because tries < 3 fails before WaitOne runs, and no
                // failure is reported either way.
                var tries = 0;
                do
                {
                    SendUFrame(HdlcUFrameTypeSABM);
                    tries++;
                }
                while (tries < 3 && !uFrameReceivedEvent.WaitOne(500));
                
                // Queues an acknowledgement right after the handshake so the peer learns through
                // an RNR S-frame that this side is not ready.
                if (LocalReceiveNotReady)
                {
                    lock (acknowledgeQueue)
                    {
                        if (!acknowledgeQueue.Any())
                        {
                            acknowledgeQueue.Enqueue(GetNextExpectedSequenceNumber());
                            checkQueuesAutoResetEvent.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
        }

        public void Transmit(byte[] data)
        {
            // The limit applies to the payload. The control byte added in SendIFrame makes frames
            // up to MaxDataLength + 1 bytes long.
            if (data.Length > MaxDataLength)
            {
                throw new ArgumentException("Too many data bytes for sending over HDLC");
            }

            // Blocks until ProcessSendQueue has taken the previous payload out of toSend, so at
            // most one payload waits there.
            dataPendingResetEvent.Wait();

            lock (dataPendingResetEvent)
            {
                toSend = new HdlcTransmitEntry(data, transmitSequenceNumber);

                // Sequence numbers wrap modulo SequenceNumberCount, so with 8 they run 0 to 7 and
                // then back to 0. The control byte holds only 3 bits per number.
                transmitSequenceNumber = (byte)((transmitSequenceNumber + 1) % config.SequenceNumberCount);
            }

            checkQueuesAutoResetEvent.Set();
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived = (a, b) => { };

        public event EventHandler<EventArgs> ConnectionError = (a, b) => { };
        
        public event EventHandler RemoteReceiveNotReadyChanged = (a, b) => { };

        private readonly object remoteReceiveNotReadyLock = new object();
        private bool remoteReceiveNotReady;
        
        private readonly object localReceiveNotReadyLock = new object();
        private bool localReceiveNotReady;

        private readonly HdlcConfiguration config;

        /// <summary>
        /// The N(S) that the next in-order I-frame must carry. SendSFrame also writes it as N(R).
        /// </summary>
        private byte expectedSequenceNumber;

        private byte transmitSequenceNumber;

        /// <summary>
        /// Sequence numbers still to be acknowledged, oldest first. HandleIFrame fills it, and it
        /// is drained either by S-frames or by I-frames through GetNextExpectedSequenceNumber.
        /// </summary>
        private readonly Queue<byte> acknowledgeQueue;

        /// <summary>
        /// Sent I-frames awaiting acknowledgement, oldest first. ProcessSendQueue keeps its size
        /// below TransmitWindowSize before adding, and its head drives the retransmit timeout.
        /// </summary>
        private readonly Queue<HdlcTransmitEntry> notAcknowledgedFramesQueue;

        /// <summary>
        /// Set by every received U-frame; InitializeDataExchange waits on it after each SABM.
        /// </summary>
        private readonly AutoResetEvent uFrameReceivedEvent;

        private readonly Task hdlcControlTask;

        private bool exit;

        private readonly AutoResetEvent checkQueuesAutoResetEvent;

        /// <summary>
        /// Has a count of one: Transmit takes it and ProcessSendQueue releases it when it moves
        /// toSend out. It also serves as the lock object for toSend.
        /// </summary>
        private readonly SemaphoreSlim dataPendingResetEvent;

        private HdlcTransmitEntry toSend;

        private readonly IDataExchange lowerDataExchange;

        public HdlcFlowControl(IDataExchange dataExchange, HdlcConfiguration configuration)
        {
            lowerDataExchange = dataExchange;
            lowerDataExchange.DataReceived += LowerDataExchangeOnDataReceived;

            config = configuration;
            expectedSequenceNumber = 0;
            transmitSequenceNumber = 0;

            uFrameReceivedEvent = new AutoResetEvent(false);

            acknowledgeQueue = new Queue<byte>();
            notAcknowledgedFramesQueue = new Queue<HdlcTransmitEntry>();

            checkQueuesAutoResetEvent = new AutoResetEvent(false);
            dataPendingResetEvent = new SemaphoreSlim(1);

            hdlcControlTask = Task.Factory.StartNew(
                HdlcControlTask,
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        private void Reset()
        {
            lock (notAcknowledgedFramesQueue)
            {
                notAcknowledgedFramesQueue.Clear();
            }

            lock (acknowledgeQueue)
            {
                acknowledgeQueue.Clear();
            }

            expectedSequenceNumber = 0;
            transmitSequenceNumber = 0;

            RemoteReceiveNotReady = false;
        }

        private void LowerDataExchangeOnDataReceived(object sender, DataReceivedEventArgs args)
        {
            ProcessReceivedData(args.Data);

            checkQueuesAutoResetEvent.Set();
        }

        /// <summary>
        /// When nothing is pending to send or acknowledge, the loop sleeps until it is woken or
        /// until the oldest unacknowledged frame times out, or for one second when none is
        /// outstanding. It then sends a new I-frame, handles timeouts and sends S-frames.
        /// </summary>
        private void HdlcControlTask()
        {
            while (!exit)
            {
                try
                {
                    var dataAvailable = false;
                    lock (dataPendingResetEvent)
                    {
                        dataAvailable = toSend != null;
                    }

                    lock (acknowledgeQueue)
                    {
                        dataAvailable |= acknowledgeQueue.Any();
                    }

                    if (!dataAvailable)
                    {
                        // Calculate delay until first transmit entry gets a timeout
                        var nextTimeout = GetNextFrameTimeout();
                        checkQueuesAutoResetEvent.WaitOne(nextTimeout);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception waiting for hdlc timeout: " + e.Message);
                }

                try
                {
                    // Checked after the wait so that Dispose does not trigger another processing
                    // round.
                    if (exit)
                    {
                        break;
                    }

                    // Sending the I-frame before the S-frames lets it carry the oldest pending
                    // acknowledgement, which leaves one fewer S-frame to send.
                    ProcessSendQueue();
                    CheckFrameTimeout();
                    ProcessAcknowledgeQueue();
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while processing: " + ex.Message);
                }
            }
        }

        private void ProcessAcknowledgeQueue()
        {
            var count = 0;

            lock (acknowledgeQueue)
            {
                count = acknowledgeQueue.Count;

                // Scatter the S frame response
                var number = Math.Max(1, (int)((float)config.TransmitWindowSize / 2));

                count = count <= number ? count : number;
            }

            for (var i = 0; i < count; i++)
            {
                byte seq;

                lock (acknowledgeQueue)
                {
                    seq = acknowledgeQueue.Dequeue();
                }

                SendSFrame(seq);
            }
        }

        /// <summary>
        /// Removes and returns the oldest pending acknowledgement, or returns
        /// expectedSequenceNumber when none is pending. The caller sends the result as N(R), so
        /// that acknowledgement is no longer sent as an S-frame.
        /// </summary>
        private byte GetNextExpectedSequenceNumber()
        {
            var seq = expectedSequenceNumber;

            lock (acknowledgeQueue)
            {
                if (acknowledgeQueue.Count != 0)
                {
                    seq = acknowledgeQueue.Dequeue();
                }
            }

            return seq;
        }

        private void ProcessReceivedData(byte[] data)
        {
            var isIFrame = IsIFrame(data);

            // N(R) is read from bits 7–5 for every frame type, U-frames included.
            var receiveSeq = GetReceiveSequenceNumber(data);

            if (isIFrame)
            {
                HandleIFrame(data);
            }
            else if (IsSFrame(data))
            {
                HandleSFrame(data);
            }
            else
            {
                HandleUFrame(data);
            }

            // Drops sent frames from the head until reaching the one whose N(S) equals the peer's
            // N(R). For example, queued frames 2, 3 and 4 with N(R) 4 leave only frame 4, and if
            // no frame matches the queue empties.
            lock (notAcknowledgedFramesQueue)
            {
                while (notAcknowledgedFramesQueue.Count > 0 && notAcknowledgedFramesQueue.Peek().SequenceNumber != receiveSeq)
                {
                    notAcknowledgedFramesQueue.Dequeue();
                }
            }
        }

        private void ProcessSendQueue()
        {
            if (RemoteReceiveNotReady)
            {
                return;
            }

            lock (notAcknowledgedFramesQueue)
            {
                // With the window full, no new I-frame goes out until acknowledgements free a
                // slot.
                if (notAcknowledgedFramesQueue.Count >= config.TransmitWindowSize)
                {
                    return;
                }
            }

            HdlcTransmitEntry entry;

            lock (dataPendingResetEvent)
            {
                if (toSend == null)
                {
                    return;
                }

                entry = toSend;

                toSend = null;

                // Releasing here lets the next Transmit fill toSend while this entry is being
                // sent.
                dataPendingResetEvent.Release();
            }

            SendIFrame(entry, GetNextExpectedSequenceNumber());

            // SendTime starts this frame's acknowledge timeout, and SendCount 1 counts the first
            // send.
            entry.SendCount = 1;
            entry.SendTime = DateTime.UtcNow;

            lock (notAcknowledgedFramesQueue)
            {
                notAcknowledgedFramesQueue.Enqueue(entry);
            }
        }

        /// <summary>
        /// Returns the time left until the oldest frame's timeout. For example, a 1000 ms timeout
        /// and a frame sent 300 ms ago give 700 ms, and an overdue frame gives 0 so the loop runs
        /// at once.
        /// </summary>
        private int GetNextFrameTimeout()
        {
            lock (notAcknowledgedFramesQueue)
            {
                if (notAcknowledgedFramesQueue.Count == 0)
                {
                    return 1000;
                }
                
                var frame = notAcknowledgedFramesQueue.Peek();

                var timeout = config.TransmitAcknowledgeTimeout - (int)DateTime.UtcNow.Subtract(frame.SendTime).TotalMilliseconds;

                if (timeout > 0)
                {
                    return timeout;
                }

                return 0;
            }
        }

        /// <summary>
        /// Checks only the age of the oldest unacknowledged frame. When it is overdue, this either
        /// ends the session or resends every unacknowledged frame.
        /// </summary>
        private void CheckFrameTimeout()
        {
            DateTime timeoutTime;

            lock (notAcknowledgedFramesQueue)
            {
                if (notAcknowledgedFramesQueue.Count == 0)
                {
                    return;
                }

                var sendTime = notAcknowledgedFramesQueue.Peek().SendTime;
                timeoutTime = sendTime.AddMilliseconds(config.TransmitAcknowledgeTimeout);
            }

            if (timeoutTime >= DateTime.UtcNow)
            {
                // oldest entry does not have timeout state yet
                return;
            }

            int count;

            lock (notAcknowledgedFramesQueue)
            {
                count = notAcknowledgedFramesQueue.Peek().SendCount;
            }

            // With TransmitMaxRetryCount 2, a frame that has been sent three times (the first send
            // plus two resends) ends the session on its next timeout.
            if (count > config.TransmitMaxRetryCount)
            {
                Log.Error("Acknowledge timeout -> terminate session");
                // Reset clears both queues, the sequence numbers and the remote not-ready flag
                // before ConnectionError is raised.
                Reset();
                ConnectionError.Invoke(this, EventArgs.Empty);
                return;
            }

            Log.Warn("Acknowledge timeout -> resend not acknowledged frames");
            List<HdlcTransmitEntry> list;

            lock (notAcknowledgedFramesQueue)
            {
                // The list is copied under the lock so that resending runs without holding it.
                list = notAcknowledgedFramesQueue.ToList();
            }

            foreach (var entry in list)
            {
                // Each resent frame gets a fresh N(R), which may consume another pending
                // acknowledgement, and its timer restarts.
                SendIFrame(entry, GetNextExpectedSequenceNumber());
                entry.SendTime = DateTime.UtcNow;
                entry.SendCount++;
            }
        }

        private void SendIFrame(HdlcTransmitEntry data, byte sequenceNumber)
        {
            Log.Info("<-- I-frame - N(R):" + sequenceNumber + " N(S):" + data.SequenceNumber);

            var request = new byte[1 + data.Data.Length];
            // N(R) goes in bits 7–5 and N(S) in bits 3–1, and a clear bit 0 marks an I-frame. For
            // example, N(R) 3 and N(S) 5 give 0x6A.
            request[0] = (byte) ((sequenceNumber << 5 & 0xE0) | (data.SequenceNumber << 1 & 0x0E));

            Array.Copy(data.Data, 0, request, 1, data.Data.Length);

            // A send error is only logged. ProcessSendQueue still queues the entry as
            // unacknowledged, so the timeout path resends it.
            try
            {
                lowerDataExchange.Transmit(request);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to transmit I-frame: " + ex.Message);
            }
        }

        private void SendUFrame(byte uFrameType)
        {
            Log.Info("<-- U-frame - Type: " + uFrameType);

            var request = new byte[1];
            // Bits 1–0 set to 11 mark a U-frame.
            request[0] = (byte)((uFrameType << 3 & 0xE0) | (uFrameType << 2 & 0x0C) | 0x03);

            try
            {
                lowerDataExchange.Transmit(request);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to transmit U-frame: " + ex.Message);
            }
        }

        private void SendSFrame(byte sequenceNumber)
        {
            var request = new byte[1];

            var type = HdlcSFrameTypeRR;
            if (LocalReceiveNotReady)
            {
                type = HdlcSFrameTypeRNR;
            }

            // N(R) comes from expectedSequenceNumber, and the sequenceNumber argument appears only
            // in the log line. For example, expected 5 gives 0xA1 for RR and 0xA5 for RNR.
            request[0] = (byte)((expectedSequenceNumber << 5 & 0xE0) | (type << 2 & 0x0C) | 0x01);

            Log.Info($"<-- S-frame - N(R):{sequenceNumber} Type:{GetSFrameTypeText(type)}");

            try
            {
                lowerDataExchange.Transmit(request);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to transmit S-frame: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Accepts only the in-order N(S). Any other I-frame is logged and dropped without queuing
        /// an acknowledgement or raising DataReceived.
        /// </summary>
        private void HandleIFrame(byte[] data)
        {
            var sendSeq = GetSentSequenceNumber(data);
            var receiveSeq = GetReceiveSequenceNumber(data);

            Log.Info("--> I-frame - N(R):" + receiveSeq + " N(S):" + sendSeq);

            if (sendSeq == expectedSequenceNumber)
            {
                // The counter advances before queuing, so the acknowledgement names the next frame
                // wanted. For example, accepting N(S) 7 with 8 sequence numbers queues 0.
                expectedSequenceNumber = (byte)((expectedSequenceNumber + 1) % config.SequenceNumberCount);

                lock (acknowledgeQueue)
                {
                    acknowledgeQueue.Enqueue(expectedSequenceNumber);
                }

                checkQueuesAutoResetEvent.Set();

                // Strips the control byte, so handlers receive only the payload.
                var frame = new byte[data.Length - 1];

                Array.Copy(data, 1, frame, 0, frame.Length);

                DataReceived.Invoke(this, new DataReceivedEventArgs(frame));
            }
            else
            {
                Log.Warn("I-frame with invalid sent sequence number ignored " +
                    $"(Received:{sendSeq} Expected:{expectedSequenceNumber}");
            }
        }

        private void HandleSFrame(byte[] data)
        {
            // S-frames that are neither RR nor RNR, such as REJ, leave readiness unchanged and are
            // only logged. ProcessReceivedData trims acknowledged frames for every frame type.
            if (IsRr(data))
            {
                RemoteReceiveNotReady = false;
            }
            else if (IsRnr(data))
            {
                RemoteReceiveNotReady = true;
            }

            var receiveSeq = GetReceiveSequenceNumber(data);

            var type = (byte)((data[0] >> 2) & 0x03);
            var typeText = GetSFrameTypeText(type);

            Log.Info("--> S-frame - N(R):" + receiveSeq + " Type:" + typeText);
        }

        /// <summary>
        /// Every U-frame wakes a waiting InitializeDataExchange. Only SABM also resets state and is
        /// answered with UA.
        /// </summary>
        private void HandleUFrame(byte[] data)
        {
            var uType = GetUframeType(data);

            // For B-Channels after connection loss:
            // If local station should send data and was not able to connect after 3 tries
            // remote station is sending SABM frames for connection initialization
            if (uType == HdlcUFrameTypeSABM)
            {
                Reset();
                SendUFrame(HdlcUFrameTypeUA);

                if (LocalReceiveNotReady)
                {
                    lock (acknowledgeQueue)
                    {
                        if (!acknowledgeQueue.Any())
                        {
                            acknowledgeQueue.Enqueue(GetNextExpectedSequenceNumber());
                            checkQueuesAutoResetEvent.Set();
                        }
                    }
                }
            }

            Log.Info($"--> U-frame - Type:0x{uType:x2}");

            uFrameReceivedEvent.Set();
        }

        /// <summary>
        /// A clear bit 0 means an I-frame and bits 1–0 equal to 01 mean an S-frame. Anything else,
        /// that is 11, is handled as a U-frame.
        /// </summary>
        private bool IsIFrame(byte[] data) => (data[0] & 0x01) == 0;
        private bool IsSFrame(byte[] data) => (data[0] & 0x03) == 1;
        
        private byte GetUframeType(byte[] data) => (byte) (((data[0] & 0xE0) >> 3) | ((data[0] & 0x0C) >> 2));
        /// <summary>
        /// RR and RNR differ in bits 3–2: 00 means RR and 01 (0x04) means RNR.
        /// </summary>
        private bool IsRr(byte[] data) => (data[0] & 0x0C) == 0x00;
        private bool IsRnr(byte[] data) => (data[0] & 0x0C) == 0x04;
        
        /// <summary>
        /// Reads N(S) from bits 3–1 and N(R) from bits 7–5, the layout SendIFrame writes.
        /// </summary>
        private byte GetSentSequenceNumber(byte[] data) => (byte) ((data[0] >> 1) & 0x07);
        private byte GetReceiveSequenceNumber(byte[] data) => (byte) ((data[0] >> 5) & 0x07);
        
        public void Dispose()
        {
            // The control task sees exit after its current wait or processing pass.
            exit = true;
            checkQueuesAutoResetEvent?.Dispose();
        }

        private string ByteArrayToString(byte[] data) => "[ " + string.Concat(data.Select(d => $"{d:X2} ")) + " ]";

        /// <summary>
        /// Maps a 2-bit S-frame type to its name for log lines, and any other value prints as hex.
        /// </summary>
        private static string GetSFrameTypeText(byte type)
        {
            switch (type)
            {
                case 0x00:
                    return "RR";
                case 0x01:
                    return "RNR";
                case 0x02:
                    return "REJ";
                case 0x03:
                    return "SREJ";
                default:
                    return $"0x{type:X2}";
            }
        }
    }
}
