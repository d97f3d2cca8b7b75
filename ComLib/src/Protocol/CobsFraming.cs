/*
 * Wraps a lower byte channel with COBS framing. Outgoing buffers get a CRC appended, are
 * COBS-encoded and placed between zero delimiters, then queued for a background sender that packs
 * queued frames into chunks no longer than the lower channel's MaxDataLength. Incoming bytes
 * arrive through the lower channel's DataReceived event and are collected between zero bytes. Each
 * completed frame is COBS-decoded and its trailing CRC checked, and the remaining payload is
 * raised through DataReceived. A two-slot semaphore couples Transmit to the sender, so Transmit
 * blocks once two encoded frames are waiting, and Dispose stops the sender loop and unsubscribes
 * from the lower channel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC;
using Talralor.DotNETLibrary.Log;

namespace ComLib.Protocol
{
    public class CobsFraming : IDataExchange
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CobsFraming));

        public event EventHandler<DataReceivedEventArgs> DataReceived = (a, b) => {};

        private readonly IDataExchange lowerDataExchange;
        private readonly BlockingCollection<byte[]> sendBuffer;
        private readonly Semaphore countingSemaphore;

        /// <summary>
        /// Changing this after construction does not affect receiving, because the constructor
        /// derives the receive buffer size from it once.
        /// </summary>
        public int MaxDataLength { get; set; } = 250;

        /// <summary>
        /// Receive buffer size in encoded bytes: the payload limit plus two plus the CRC length.
        /// For example, 250 + 2 + 2 = 254 with a 2-byte CRC.
        /// </summary>
        private int maxDataLength;
        private readonly Task sendTask;
        private bool exit;

        /// <summary>
        /// Null means no opening zero byte has been seen yet, or the last frame overran the buffer.
        /// Bytes arriving in that state are dropped with a warning.
        /// </summary>
        private byte[] frameRxBuffer;
        private int frameRxCount;
        private readonly ICrcProvider crcProvider;

        public CobsFraming(IDataExchange dataExchange, ICrcProvider crcProvider)
        {
            frameRxCount = 0;
            frameRxBuffer = null;

            maxDataLength = MaxDataLength + 2 + crcProvider.CrcLength;

            // Counts free slots in sendBuffer. AddToSendList takes a slot and TryTakeFromSendList
            // gives it back, so a third queued frame waits until the sender takes one.
            countingSemaphore = new Semaphore(2, 2);
            sendBuffer = new BlockingCollection<byte[]>();

            lowerDataExchange = dataExchange;
            lowerDataExchange.DataReceived += LowerDataExchangeOnDataReceived;

            this.crcProvider = crcProvider;
            
            // The sender runs on its own long-running task from construction on and loops until
            // Dispose sets exit.
            sendTask = Task.Factory.StartNew(
                ExecuteSend,
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        private void LowerDataExchangeOnDataReceived(object sender, DataReceivedEventArgs args)
        {
            ProcessData(args.Data);
        }

        public void InitializeDataExchange()
        {
            // Drops any partial frame, so bytes received before the next zero byte are discarded.
            frameRxCount = 0;
            frameRxBuffer = null;
        }

        public void Transmit(byte[] buffer)
        {
            // Serializes encoding and queuing so concurrent callers' frames enter the send buffer
            // whole. A caller blocked in AddToSendList keeps holding this lock, so other callers
            // wait behind it.
            lock (this)
            {
                var cobsTx = new byte[buffer.Length + crcProvider.CrcLength];

                Array.Copy(buffer, 0, cobsTx, 0, buffer.Length);

                // The CRC covers only the payload and is appended before COBS encoding, so the
                // receiver verifies it after decoding.
                Array.Copy(crcProvider.Calculate(buffer, 0, buffer.Length), 0, cobsTx, buffer.Length, crcProvider.CrcLength);

                var encoded = Cobs.Encode(cobsTx);

                var dataOut = new byte[encoded.Length + 2];

                // ProcessData treats zero bytes as frame delimiters. The leading zero also ends
                // any partial frame left at the receiver.
                dataOut[0] = 0;

                Array.Copy(encoded, 0, dataOut, 1, encoded.Length);

                dataOut[dataOut.Length - 1] = 0;
                
                AddToSendList(dataOut);
            }
        }

        private void ProcessData(byte[] buffer)
        {
            for (var i = 0; i < buffer.Length; i++)
            {
                var b = buffer[i];
                // A zero byte completes the current frame only if it holds bytes, and it always
                // opens a new empty one. Back-to-back zeros, such as one frame's trailing
                // delimiter followed by the next frame's leading delimiter, therefore yield no
                // empty frames.
                if (b == 0)
                {
                    if (frameRxBuffer != null && frameRxCount > 0)
                    {
                        var receivedFrameData = new List<byte>();

                        for (var j = 0; j < frameRxCount; j++)
                        {
                            receivedFrameData.Add(frameRxBuffer[j]);
                        }

                        try
                        {
                            var toDecode = Cobs.Decode(receivedFrameData.ToArray());

                            // A decoded frame must be longer than the CRC to carry at least one
                            // payload byte. With a 2-byte CRC, a 2-byte frame is rejected.
                            if (toDecode.Count() <= crcProvider.CrcLength)
                            {
                                Log.Warn("Received frame is too short");
                            }
                            else
                            {
                                // Recomputes the CRC over all but the last CrcLength bytes and
                                // compares it with those trailing bytes.
                                var crc = crcProvider.Calculate(toDecode, 0, toDecode.Length - crcProvider.CrcLength);

                                if (!Compare(crc, 0, toDecode, toDecode.Length - crcProvider.CrcLength, crcProvider.CrcLength))
                                {
                                    Log.Warn("Received frame with invalid CRC");
                                }
                                else
                                {
                                    try
                                    {
                                        var receivedFrame = new byte[toDecode.Length - crcProvider.CrcLength];
                                        Array.Copy(toDecode, 0, receivedFrame, 0, receivedFrame.Length);
                                        DataReceived.Invoke(this, new DataReceivedEventArgs(receivedFrame));
                                        frameRxBuffer = new byte[maxDataLength];
                                        frameRxCount = 0;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Catching handler exceptions here keeps them from being
                                        // logged as invalid COBS frames by the outer catch.
                                        Log.Warn("Exception in FrameReceived handler", ex);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warn("Invalid COBS frame received: " + e.Message);
                        }
                    }

                    frameRxBuffer = new byte[maxDataLength];
                    frameRxCount = 0;
                }
                else if (frameRxBuffer != null)
                {
                    // When a frame exceeds maxDataLength encoded bytes it is dropped. Every
                    // further byte up to the next zero then logs "not in a frame".
                    if (frameRxCount < frameRxBuffer.Length)
                    {
                        frameRxBuffer[frameRxCount++] = b;
                    }
                    else
                    {
                        Log.Warn($"RX buffer overrun: buffer size {frameRxBuffer.Length}");

                        frameRxBuffer = null;
                        frameRxCount = 0;
                    }
                }
                else
                {
                    Log.Warn("Received data while not in a frame");
                }
            }
        }

        /// <summary>
        /// Sender loop. With nothing queued it waits up to one second for a first frame. It then
        /// gathers more frames with 2 ms waits until the queue reaches the lower channel's
        /// MaxDataLength, and sends at most that many bytes per call. Leftover bytes stay queued
        /// for the next pass, so one frame can be split across lower transmits.
        /// </summary>
        private void ExecuteSend()
        {
            var queuedData = new Queue<byte>();

            while (!exit)
            {
                try
                {
                    if (queuedData.Count < lowerDataExchange.MaxDataLength)
                    {
                        // send list empty: wait
                        if (queuedData.Count == 0)
                        {
                            byte[] data;
                            if (!TryTakeFromSendList(out data, 1000))
                            {
                                // On timeout the loop only rechecks exit, so Dispose takes effect
                                // within about a second.
                                continue;
                            }

                            foreach (var b in data)
                            {
                                queuedData.Enqueue(b);
                            }
                        }

                        // build transmit data with all available data
                        {
                            byte[] data;
                            do
                            {
                                if (!TryTakeFromSendList(out data, 2))
                                {
                                    break;
                                }

                                foreach (var b in data)
                                {
                                    queuedData.Enqueue(b);
                                }

                            } while (queuedData.Count < lowerDataExchange.MaxDataLength);
                        }
                    }

                    try
                    {
                        // For example, with a lower MaxDataLength of 64 and 100 bytes queued, this
                        // pass sends 64 bytes and the next pass starts with the remaining 36.
                        var l = queuedData.Count > lowerDataExchange.MaxDataLength ? lowerDataExchange.MaxDataLength : queuedData.Count;
                        var toSend = new byte[l];
                        for (var i = 0; i < toSend.Length; i++)
                        {
                            toSend[i] = queuedData.Dequeue();
                        }
                        // If this throws, the dequeued chunk is not re-queued. The loop logs the
                        // error and continues with the bytes still queued.
                        lowerDataExchange.Transmit(toSend);
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Error while sending cobs frame: {e.Message}");
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Exception in ExecuteSend: {e.Message}");
                }
            }
        }

        private void AddToSendList(byte[] data)
        {
            // Blocks while two frames are already waiting in sendBuffer.
            countingSemaphore.WaitOne();
            sendBuffer.Add(data);
        }

        private bool TryTakeFromSendList(out byte[] data, int timeout)
        {
            // Releasing only after a successful take keeps the semaphore count equal to the number
            // of free slots.
            var result = sendBuffer.TryTake(out data, timeout);
            if (result)
            {
                countingSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// Returns false rather than throwing when either array is null or either range runs past
        /// its array's end. Otherwise it compares length bytes pairwise.
        /// </summary>
        private bool Compare(byte[] a1, int offset1, byte[] a2, int offset2, int length)
        {
            if (a1 == null || a2 == null)
            {
                return false;
            }

            if (a1.Length - offset1 < length)
            {
                return false;
            }

            if (a2.Length - offset2 < length)
            {
                return false;
            }

            for (var i = 0; i < length; i++)
            {
                if (a1[i + offset1] != a2[i + offset2])
                {
                    return false;
                }
            }

            return true;
        }

        public void Dispose()
        {
            // The sender sees exit only after its current wait, which can last up to one second.
            exit = true;
            lowerDataExchange.DataReceived -= LowerDataExchangeOnDataReceived;
        }
    }
}
