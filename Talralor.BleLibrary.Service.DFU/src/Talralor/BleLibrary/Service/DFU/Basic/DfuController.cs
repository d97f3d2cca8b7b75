/*
 * Runs a legacy Nordic-style Bluetooth LE device firmware update: it connects to a peripheral,
 * finds a compatible DFU service, uploads up to three firmware images (softdevice, bootloader,
 * application) and has the device activate them and reset. UpdateAsync drives the whole flow and
 * calls private steps in a fixed order: connect, discover, enable control-point notifications,
 * start, read revision, init parameters, upload, validate, activate. Each step subscribes a
 * notification or disconnect handler, writes commands to the control point or packet
 * characteristic, and blocks on an AutoResetEvent with a timeout. Every step unsubscribes its
 * handler in a finally block. Progress and Completed events report state to callers, and failures
 * are mapped to a DfuFailure value before being rethrown.
 */
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Extension;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Service.DFU.Basic
{
    /// <summary>
    /// Instance state is only the two events; each update keeps its characteristics and wait
    /// handles in locals, so separate updates share nothing but the static logger.
    /// </summary>
    public class DfuController : IUpdateProvider
    {
		// ------------------------------------------------------------------------
		// MANAGEMENT
		// ------------------------------------------------------------------------

        private static readonly object SyncProg = new object();
        /// <summary>
        /// Created lazily on first access and shared by all instances, because the field is static.
        /// </summary>
        private static ILog log = null;
        /// <summary>Returns the Log object for this class.</summary>
        public static ILog Log
        {
            get
            {
                // The lock makes the lazy creation happen once even when several threads read Log
                // at the same moment.
                lock (SyncProg)
                    return log ?? (log = LogManager.GetLogger(typeof(DfuController).FullName));
            }
        }

        // ------------------------------------------------------------------------
		// EVENTS
		// ------------------------------------------------------------------------

        /// <summary>
		/// This event is fired to signal the progress of DFU firmware update.
		/// It provides the current progress through its <see cref="DfuProgressEventArgs" /> parameter.
		/// </summary>
        public event EventHandler<DfuProgressEventArgs> Progress;

        /// <summary>
        /// This event is fired to signal the termination of DFU firmware update.
        /// It provides information about the termination result through its <see cref="DfuCompletedEventArgs" /> parameter.
        /// </summary>
        public event EventHandler<DfuCompletedEventArgs> Completed;

		// ------------------------------------------------------------------------
		// CONST
		// ------------------------------------------------------------------------

		private const int ACTION_IDLE_PAUSE_TIME = 1000; // ms
        private const int CONNECT_IDLE_PAUSE_TIME = 1000; // ms

        private const int CONNECT_TIMEOUT = 5000; // ms (iOS and other platforms)
        private const int CONNECT_TIMEOUT_NOUGAT = 30000; // ms (Android 7.0 Nougat a.k.a. 24)

        /// <summary>
        /// Used for both the explicit disconnect on a failed attempt and the final disconnect after
        /// an update.
        /// </summary>
        private const int AUTO_DISCONNECT_TIMEOUT = 5000; // ms
        private const int DISCOVERY_TIMEOUT = 10000; // ms

        private const int CHR_READ_TIMEOUT = 3000; // ms
        private const int CHR_WRITE_TIMEOUT = 3000; // ms
        private const int CHR_NOTIFY_TIMEOUT = 3000; // ms
        /// <summary>
        /// Longer than the other response timeouts because the start response is awaited while the
        /// device may also disconnect to enter its bootloader.
        /// </summary>
        private const int START_DFU_TIMEOUT = 8000; // ms
        private const int PARAM_DATA_TIMEOUT = 3000; // ms
        private const int PACKET_RCPT_TIMEOUT = 2000; // ms
        /// <summary>
        /// Applies only to the final receive-firmware response, which is awaited after the last
        /// packet of the last image.
        /// </summary>
        private const int UPLOAD_TIMEOUT = 2000; // ms
        private const int VALIDATE_TIMEOUT = 5000; // ms
        private const int ACTIVATE_TIMEOUT = 5000; // ms

        /// <summary>
        /// Progress granularity: TransmitImage raises a Progress event roughly once per this many
        /// bytes sent, plus once at the end of each image.
        /// </summary>
        private const int TX_BATCH = 200; // bytes
        /// <summary>
        /// Maximum payload of a single packet write; images are sliced into chunks of at most this
        /// size.
        /// </summary>
        private const int PACKET_SIZE = 20; // bytes

        /// <summary>
        /// Opcodes written as the first byte of control point commands.
        /// </summary>
        private const byte DFU_CMD_OP_START_DFU = 0x01;
        private const byte DFU_CMD_OP_INIT_DFU_PARAMS = 0x02;
        private const byte DFU_CMD_OP_RECEIVE_FIRMWARE = 0x03;
        private const byte DFU_CMD_OP_VALIDATE_FIRMWARE = 0x04;
        private const byte DFU_CMD_OP_ACTIVATE_AND_RESET = 0x05;
        private const byte DFU_CMD_OP_PKT_RCPT_NOTIF_REQ = 0x08;

        /// <summary>
        /// First byte of a control point notification: DFU_RSP_CMD marks a command response, and
        /// DFU_RSP_PRN marks a packet receipt notification.
        /// </summary>
        private const byte DFU_RSP_CMD = 0x10;
        private const byte DFU_RSP_PRN = 0x11;

        /// <summary>
        /// Second byte of a command response, echoing the opcode it answers; the third byte carries
        /// the status, and 0x01 is the only value treated as success.
        /// </summary>
        private const byte DFU_RSP_OP_START_DFU = 0x01;
        private const byte DFU_RSP_OP_INIT_DFU_PARAMS = 0x02;
        private const byte DFU_RSP_OP_RECEIVE_FIRMWARE = 0x03;
        private const byte DFU_RSP_OP_VALIDATE_FIRMWARE = 0x04;
        private const byte DFU_RSP_OP_ACTIVATE_AND_RESET = 0x05;
        private const byte DFU_RSP_OP_RESET = 0x06;

		// ------------------------------------------------------------------------
		// LIB METHODS (Ble)
		// ------------------------------------------------------------------------

        private async Task InternalConnectAsync(IPeripheral peripheral, CancellationToken token)
        {
            // The timeout depends on which adapter assembly backs the central; only the assembly
            // named Talralor.BleLibrary.Android gets the longer value.
            int connectTimeout;
            if (peripheral.Central.Adapter.GetAdapterAssembly().GetName().Name.Equals("Talralor.BleLibrary.Android"))
            {
                // in some Android versions (e.g. Android 7.0 Nougat) connection requests seem to be enqueued, 
                // and waiting may take longer than 5 seconds => timeout 30 seconds
                connectTimeout = CONNECT_TIMEOUT_NOUGAT; 
            }
            else
            {
                connectTimeout = CONNECT_TIMEOUT;
            }

            Log.Info("Connect device...");

            // Exceptions from the connect call are not caught here; UpdateAsync's connect loop
            // catches them and retries.
            await peripheral.ConnectAsync(connectTimeout, token);

            Log.Info("Connected");
        }

        private async Task InternalDisconnectAsync(IPeripheral peripheral, CancellationToken token)
        {
            // When the peripheral is already disconnected this does nothing, so the final cleanup
            // in UpdateAsync may call it after a device reset without error.
            if (peripheral.IsConnected)
            {
                Log.Info("Disconnect device...");

                await peripheral.DisconnectAsync(AUTO_DISCONNECT_TIMEOUT, token);

                Log.Info("Disconnected");
            }
        }

        private async Task InternalDiscoverServicesAsync(IPeripheral peripheral, CancellationToken token)
        {
            Log.Info("Discover services...");

            await peripheral.DiscoverServicesAsync(DISCOVERY_TIMEOUT, token);

            Log.Info("Services discovered");
        }

        private async Task InternalSetNotificationAsync(ICharacteristic characteristic, bool enable, CancellationToken token)
        {
            Log.Info("Enable notifications...");
            
            // Must complete before any step that waits on control point responses; otherwise none
            // of the notification handlers would ever fire.
            await characteristic.ChangeNotificationAsync(enable, CHR_NOTIFY_TIMEOUT, token);

            Log.Info("Notifications enabled");
        }

        private async Task<byte[]> InternalReadAsync(ICharacteristic characteristic, CancellationToken token, bool logOutput = true, int retryCount = 0)
        {
            byte[] value = null;
            // Counts retries already used; the read is attempted at most retryCount + 1 times, so
            // the default of 0 lets the first exception propagate.
            int retryValue = 0;

            do
            {
                if (logOutput)
                {
                    if (retryValue == 0)
                        Log.Debug("Read data... ");
                    else
                        Log.DebugFormat("Read data... Retry #{0}", retryValue);
                }

                try
                {
                    value = await characteristic.ReadDataAsync(CHR_READ_TIMEOUT, token);
                }
                catch(Exception)
                {
                    // Once the retry budget is spent, the original exception is rethrown
                    // unchanged; example: with retryCount 2, the third failure escapes.
                    if (retryValue >= retryCount)
                        throw;

                    ++retryValue;
                }
            }
            while (value == null);

            if (logOutput)
                Log.DebugFormat("Data read ({0})", BinaryString.ToString(value));

            return value;
        }

        private async Task InternalWriteAsync(ICharacteristic characteristic, byte[] value, WriteType type, CancellationToken token, bool logOutput = true, int retryCount = 0)
        {
            // Same retry scheme as InternalReadAsync: at most retryCount + 1 attempts, and callers
            // pass 2 for control point commands, giving up to three writes.
            int retryValue = 0;

            do
            {
                if (logOutput)
                {
                    if (retryValue == 0)
                        Log.DebugFormat("Write data... ({0})", BinaryString.ToString(value));
                    else
                        Log.DebugFormat("Write data... ({0}) Retry #{1}", BinaryString.ToString(value), retryValue);
                }

                try
                {
                    await characteristic.WriteDataAsync(value, type, CHR_WRITE_TIMEOUT, token);
                    // Leaves the otherwise endless loop on the first successful write; a failure
                    // either rethrows or increments the retry count.
                    break;
                }
                catch (Exception)
                {
                    // A cancelled token surfaces as an exception here as well, so it is retried
                    // like any other failure while retries remain.
                    if (retryValue >= retryCount)
                        throw;

                    ++retryValue;
                }
            }
            while (true);

            if (logOutput)
                Log.Debug("Data written");
        }

        private async Task InternalSetupDfu(IPeripheral peripheral, ICharacteristic characteristicData, ICharacteristic characteristicCtrl, byte[] softdevice, byte[] bootloader, byte[] application, CancellationToken token)
        {
            // Two events let the wait below tell a start response apart from a disconnect. An
            // AutoResetEvent stays signalled if the notification arrives before the wait starts,
            // so an early response is not lost.
            AutoResetEvent responseReceived = new AutoResetEvent(false);
            AutoResetEvent disconnectReceived = new AutoResetEvent(false);
            byte responseResult = 0;

            // Runs on the BLE library's notification thread and only reacts to a
            // three-byte-or-longer start-DFU response, storing its status byte for the checks
            // after the wait.
            EventHandler<NotificationReceivedEventArgs> onNotification = (s, e) =>
            {
                byte[] value = e.Data;

                if (value == null)
                    return;

                if ((value.Length >= 3)
                 && ((value[0] == DFU_RSP_CMD)
                  && (value[1] == DFU_RSP_OP_START_DFU)))
                {
                    responseResult = value[2];
                    Log.InfoFormat("Start DFU response ({0})", responseResult);
                    responseReceived.Set();
                }
            };
            // The device may drop the link instead of answering, so a disconnect also ends the
            // wait.
            EventHandler<DisconnectedEventArgs> onDisconnect = (s, e) =>
            {
                disconnectReceived.Set();
            };

            Log.Debug("Start DFU...");
            // Handlers are attached before the start command is written so that a fast response
            // cannot arrive unobserved.
            characteristicCtrl.NotificationReceived += onNotification;
            peripheral.Disconnected += onDisconnect;
            try
            {
                // Bit mask of the images to send: softdevice 0x01, bootloader 0x02, application
                // 0x04. Example: bootloader plus application gives 0x06.
                byte applLength = 0x00;
                if (softdevice != null)
                    applLength |= 0x01;
                if (bootloader != null)
                    applLength |= 0x02;
                if (application != null)
                    applLength |= 0x04;
                await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_START_DFU, applLength }, WriteType.WithResponse, token);

                // Size packet: three little-endian UInt32 lengths at offsets 0, 4 and 8, in
                // softdevice, bootloader, application order, with 0 for an absent image. The
                // softdevice length is already the trimmed length computed by UpdateAsync.
                byte[] buffer = new byte[12];
                BufferAccess.WriteUInt32LittleEndian((UInt32)(softdevice != null ? softdevice.Length : 0), buffer, 0);
                BufferAccess.WriteUInt32LittleEndian((UInt32)(bootloader != null ? bootloader.Length : 0), buffer, 4);
                BufferAccess.WriteUInt32LittleEndian((UInt32)(application != null ? application.Length : 0), buffer, 8);

                await InternalWriteAsync(characteristicData, buffer, WriteType.WithoutResponse, token);

                // WaitAny blocks a thread, so it runs on a dedicated long-running task and keeps
                // the async caller free. The result is 0 for a response, 1 for a disconnect, or
                // WaitHandle.WaitTimeout after START_DFU_TIMEOUT.
                var result = await Task.Factory.StartNew(() =>
                    WaitHandle.WaitAny(new WaitHandle[] { responseReceived, disconnectReceived }, START_DFU_TIMEOUT),
                    CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

				// no response within the timeout
				if (result == WaitHandle.WaitTimeout)
				{
					Log.Warn("Start DFU not acknowledged!");
					throw new DfuFailureException(DfuFailure.MissingAcknowledged); 
				}
				// disconnected
				if (result == 1)
				{
					// Reported as a failure so that UpdateAsync's attempt loop reconnects and
					// tries again; with a bootloader the next attempt may find a different service
					// set.
					Log.Info("Disconnected... Maybe device enters bootloader.");
                    throw new DfuFailureException(DfuFailure.MissingAcknowledged);
				}
				// A response arrived, but only status 0x01 counts as accepted.
				if (responseResult != 0x01)
				{
					Log.Warn("Invalid response");
					throw new DfuFailureException(DfuFailure.InvalidResponse);
				}
                
            }
            finally
            {
                // Removing the handlers keeps them from firing during later steps, which attach
                // their own handlers to the same characteristic and peripheral.
                characteristicCtrl.NotificationReceived -= onNotification;
                peripheral.Disconnected -= onDisconnect;
            }
        }

        private async Task InternalInitDfu(IPeripheral peripheral, ICharacteristic characteristicData, ICharacteristic characteristicCtrl, byte[] softdevice, byte[] bootloader, byte[] application, int revision, CancellationToken token)
        {
            AutoResetEvent responseReceived = new AutoResetEvent(false);
            byte responseResult = 0;

            EventHandler<NotificationReceivedEventArgs> onNotification = (s, e) =>
            {
                byte[] value = e.Data;

                if (value == null)
                    return;

                if ((value.Length >= 3)
                 && ((value[0] == DFU_RSP_CMD)
                  && (value[1] == DFU_RSP_OP_INIT_DFU_PARAMS)))
                {
                    responseResult = value[2];
                    Log.InfoFormat("Initialize DFU parameters response ({0})", responseResult);
                    responseReceived.Set();
                }
            };

            Log.Debug("Initialize DFU Parameters...");

            // A single CRC is computed across all present images, chained in softdevice,
            // bootloader, application order from the seed 0xFFFF, so the device must receive them
            // in the same order.
            UInt16 dfuParam = 0xFFFF;
            if (softdevice != null)
                dfuParam = Crc16(softdevice, 0, softdevice.Length, dfuParam); // CRC16 is dependent of sequential order of images.
            if (bootloader != null)
                dfuParam = Crc16(bootloader, 0, bootloader.Length, dfuParam); // CRC16 is dependent of sequential order of images.
            if (application != null)
                dfuParam = Crc16(application, 0, application.Length, dfuParam); // CRC16 is dependent of sequential order of images.

            characteristicCtrl.NotificationReceived += onNotification;
            try
            {
                // Revision 0 is the value UpdateAsync uses when no revision characteristic was
                // found; it gets the short four-byte init packet.
                if (revision == 0)
                {
                    await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_INIT_DFU_PARAMS }, WriteType.WithResponse, token, true, 2);

                    var buffer = new byte[4];
                    BufferAccess.WriteUInt32LittleEndian((UInt32)dfuParam, buffer, 0);
                    // The 16-bit CRC goes into a UInt32, so the packet is the CRC in little-endian
                    // order followed by two zero bytes.
                    await InternalWriteAsync(characteristicData, buffer, WriteType.WithoutResponse, token);
                }
                else if ((revision >= 5) && (revision <= 8))
                {
                    // Revisions 5 to 8 use a bracketed sequence: init command with 0x00, the init
                    // packet on the data characteristic, then init command with 0x01.
                    await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_INIT_DFU_PARAMS, 0x00 }, WriteType.WithResponse, token, true, 2);

                    // Fourteen-byte init packet: fixed values at offsets 0, 2, 4, 8 and 10, and
                    // the chained CRC in the last two bytes at offset 12.
                    var buffer = new byte[14];
                    BufferAccess.WriteUInt16LittleEndian((UInt16)0x0000, buffer, 0);
                    BufferAccess.WriteUInt16LittleEndian((UInt16)0x0000, buffer, 2);
                    BufferAccess.WriteUInt32LittleEndian(0x00000000, buffer, 4);
                    BufferAccess.WriteUInt16LittleEndian((UInt16)0x0001, buffer, 8);
                    BufferAccess.WriteUInt16LittleEndian((UInt16)0xFFFE, buffer, 10);
                    BufferAccess.WriteUInt16LittleEndian(dfuParam, buffer, 12);
                    await InternalWriteAsync(characteristicData, buffer, WriteType.WithoutResponse, token);

                    await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_INIT_DFU_PARAMS, 0x01 }, WriteType.WithResponse, token, true, 2);
                }
                else
                {
                    // Any other revision number stops the update with NotSupported before anything
                    // is written.
                    throw new DfuFailureException(DfuFailure.NotSupported);
                }

                // Only the arrival of the init response is required here; its status byte is
                // logged but not compared.
                var result = await Task.Run(() => responseReceived.WaitOne(PARAM_DATA_TIMEOUT));

                if (!result)
                {
                    Log.Warn("Initialize DFU parameters not acknowledged!");
                    throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                }
            }
            finally
            {
                // Detaching in finally also covers the NotSupported path, which throws before any
                // wait.
                characteristicCtrl.NotificationReceived -= onNotification;
            }
        }

        private async Task<int> InternalReadRevision(IPeripheral peripheral, ICharacteristic characteristic, CancellationToken token)
        {
            byte[] buffer = await InternalReadAsync(characteristic, token);

            // The revision value must be exactly two bytes; any other length is treated as a bad
            // response.
            if (buffer.Length != 2)
                throw new DfuFailureException(DfuFailure.InvalidResponse);

            // Little-endian decode: bytes 0x08, 0x00 give revision 8.
            return BufferAccess.ReadUInt16LittleEndian(buffer, 0);
        }

        private async Task InternalUploadFw(IPeripheral peripheral, ICharacteristic characteristicData, ICharacteristic characteristicCtrl,
            byte[] softdevice, byte[] bootloader, byte[] application, DfuOptions options, CancellationToken token)
        {
            // packetReceiptReceived gates the per-batch waits in TransmitImage, while
            // responseReceived is only awaited after all images are sent.
            AutoResetEvent packetReceiptReceived = new AutoResetEvent(false);
            AutoResetEvent responseReceived = new AutoResetEvent(false);
            byte responseResult = 0;

            EventHandler<NotificationReceivedEventArgs> onNotification = (s, e) =>
            {
                byte[] value = e.Data;

                if (value == null)
                    return;

                // check notification
                if ((value.Length >= 3)
                 && ((value[0] == DFU_RSP_CMD)
                  && (value[1] == DFU_RSP_OP_RECEIVE_FIRMWARE)))
                {
                    // The final receive-firmware response also sets packetReceiptReceived, so a
                    // wait in TransmitImage does not stall when the device answers instead of
                    // sending a receipt.
                    responseResult = value[2];
                    Log.InfoFormat("Firmware receive response ({0})", responseResult);
                    packetReceiptReceived.Set();
                    responseReceived.Set();
                }
                else if ((value.Length >= 1) && (value[0] == DFU_RSP_PRN))
                {
                    // Only the first byte is checked for a receipt notification; any further bytes
                    // are ignored.
                    Log.Info("Packet receipt notification");
                    packetReceiptReceived.Set();
                }
                else
                {
                    Log.InfoFormat("Unexpected notification ({0})", BinaryString.ToString(value));
                }
            };

            Log.Debug("Transmit firmware...");
            characteristicCtrl.NotificationReceived += onNotification;
            try
            {
                Log.Info("Enable packet receive notification");
                // The notification interval is sent as two little-endian bytes after the opcode.
                // Example: a count of 300 gives 0x08, 0x2C, 0x01, because 300 % 256 is 44 and 300
                // / 256 is 1.
                await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_PKT_RCPT_NOTIF_REQ, (byte)(options.PacketReceiveNotificationCount % 256), (byte)(options.PacketReceiveNotificationCount / 256) },
                    WriteType.WithResponse, token, true, 2);

                Log.Info("Send receive firmware image command");
                await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_RECEIVE_FIRMWARE }, WriteType.WithResponse, token, true, 2);
                // The packet count is threaded through all three TransmitImage calls, so receipt
                // waits follow the total number of packets sent rather than restarting for each
                // image.
                int packets = 0;
                if (softdevice != null)
                    packets = await TransmitImage(characteristicData, softdevice, packets, packetReceiptReceived, DfuStatus.TransmitSoftdevice, options, token);
                if (bootloader != null)
                    packets = await TransmitImage(characteristicData, bootloader, packets, packetReceiptReceived, DfuStatus.TransmitBootloader, options, token);
                if (application != null)
                    packets = await TransmitImage(characteristicData, application, packets, packetReceiptReceived, DfuStatus.TransmitApplication, options, token);

                // Status is logged by the handler but not checked; validation in the next step
                // checks the result.
                var result = await Task.Run(() => responseReceived.WaitOne(UPLOAD_TIMEOUT));

                if (!result)
                {
                    Log.Warn("Receive firmware response not received!");
                    throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                }
            }
            finally
            {
                characteristicCtrl.NotificationReceived -= onNotification;
            }
        }

        private async Task<int> TransmitImage(ICharacteristic characteristicData, byte[] image, int packetCount, AutoResetEvent packetReceiptReceived,
            DfuStatus status, DfuOptions options, CancellationToken token)
        {
            // written tracks the offset in this image; rxBytes counts bytes sent since the last
            // progress report.
            int written = 0;
            int rxBytes = 0;

            // The first Progress event for an image carries only its status, before any byte is
            // sent.
            if (Progress != null)
                Progress(this, new DfuProgressEventArgs(status));

            while (written < image.Length)
            {
                // Chunk size: full 20-byte packets and a short final one. Example: a 45-byte image
                // goes out as 20, 20 and 5 bytes.
                int bytesRemaining = Math.Min(image.Length - written, PACKET_SIZE);
                byte[] data = new byte[bytesRemaining];

                Array.Copy(image, written, data, 0, bytesRemaining);

                // Packet writes skip logging and retries; a single failed write ends the transfer.
                await InternalWriteAsync(characteristicData, data, WriteType.WithoutResponse, token, false);

                written += bytesRemaining;
                packetCount++;
                rxBytes += bytesRemaining;

                // Example: after ten full packets rxBytes reaches 200 and a progress report fires.
                // The last packet of an image always reports, so the final event shows written
                // equal to image.Length.
                if ((rxBytes >= TX_BATCH) || (written >= image.Length))
                {
                    if (Progress != null)
                        Progress(this, new DfuProgressEventArgs(status, written, image.Length));
                    // Subtracting instead of zeroing keeps any bytes past the 200 mark counted
                    // toward the next report.
                    rxBytes -= TX_BATCH;
                }

                // Uses the running total across images. Example: with an interval of 10 and 7
                // softdevice packets already sent, the wait happens after the third bootloader
                // packet.
                if (packetCount % options.PacketReceiveNotificationCount == 0)
                {
                    var result = await Task.Run(() => packetReceiptReceived.WaitOne(PACKET_RCPT_TIMEOUT));
                    if (!result)
                    {
                        Log.Warn("Packet receipt notification not received!");
                        throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                    }
                    // Clears a signal left over from a notification that arrived after the wait
                    // completed, so the next batch waits for its own receipt.
                    packetReceiptReceived.Reset();
                }
            }

            return packetCount;
        }

        private async Task InternalValidateFw(IPeripheral peripheral, ICharacteristic characteristicData, ICharacteristic characteristicCtrl, CancellationToken token)
        {
            AutoResetEvent responseReceived = new AutoResetEvent(false);
            byte responseResult = 0;

            EventHandler<NotificationReceivedEventArgs> onNotification = (s, e) =>
            {
                byte[] value = e.Data;

                if (value == null)
                    return;

                if ((value.Length >= 3)
                 && ((value[0] == DFU_RSP_CMD)
                  && (value[1] == DFU_RSP_OP_VALIDATE_FIRMWARE)))
                {
                    responseResult = value[2];
                    Log.InfoFormat("Validate firmware response ({0})", responseResult);
                    responseReceived.Set();
                }
            };

            Log.Debug("Validate firmware...");

            characteristicCtrl.NotificationReceived += onNotification;
            try
            {
                // The handler is attached before the command is written, so a quick validate
                // response is still captured.
                await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_VALIDATE_FIRMWARE }, WriteType.WithResponse, token, true, 2);

                var result = await Task.Run(() => responseReceived.WaitOne(VALIDATE_TIMEOUT));

                if (!result)
                {
                    Log.Warn("Validate firmware not acknowledged!");
                    throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                }
                // Unlike the init and receive steps, validation requires status 0x01 and fails on
                // any other value.
                if (responseResult != 0x01)
                {
                    Log.Warn("Invalid response");
                    throw new DfuFailureException(DfuFailure.InvalidResponse);
                }
            }
            finally
            {
                characteristicCtrl.NotificationReceived -= onNotification;
            }
        }

        private async Task InternalActivateFwAndReset(IPeripheral peripheral, ICharacteristic characteristicCtrl, CancellationToken token)
        {
            AutoResetEvent disconnectReceived = new AutoResetEvent(false);

            EventHandler<DisconnectedEventArgs> onDisconnect = (s, e) =>
            {
                Log.Info("Disconnected!");
                disconnectReceived.Set();
            };

            Log.Debug("Activate image and reset...");

            peripheral.Disconnected += onDisconnect;
            try
            {
                // Allows up to three activate commands, each followed by a wait of up to
                // ACTIVATE_TIMEOUT for the link to drop.
                int retryCount = 0;
                do
                {
                    retryCount++;
                    try
                    {
                        await InternalWriteAsync(characteristicCtrl, new byte[] { DFU_CMD_OP_ACTIVATE_AND_RESET }, WriteType.WithResponse, token);
                    }
                    catch (Exception)
                    {
                        // A device that resets as soon as it gets the command can make the write
                        // itself fail, so write errors are ignored and the disconnect wait still
                        // runs.
                        Log.Debug("Write failed, but it may be because the device did a reset.");
                    }

                    var result = await Task.Run(() => disconnectReceived.WaitOne(ACTIVATE_TIMEOUT));

                    // A disconnect is the only sign of success; the device sends no response
                    // notification for this step.
                    if (result)
                        return;

                    Log.Warn("Disconnect as acknowledge missing!");
                }
                while (retryCount < 3);
            }
            finally
            {
                peripheral.Disconnected -= onDisconnect;
            }

            // Reached only after three waits without a disconnect; the handler has already been
            // removed by the finally block.
            throw new DfuFailureException(DfuFailure.MissingAcknowledged);
        }

        private UInt16 Crc16(byte[] rBuff, int offset, int len, UInt16 crc)
        {
            // Updates crc one byte at a time with shifts and XORs and no lookup table; with len 0
            // the seed is returned unchanged.
            for (int i = 0; i < len; i++)
            {
                // Swaps the two bytes of crc. Example: 0x12AB becomes 0xAB12.
                crc = (UInt16)((byte)(crc >> 8) | (crc << 8));
                crc ^= rBuff[offset + i];
                // The cast to byte takes the low byte before shifting right by 4; the next two
                // lines fold shifted copies back in.
                crc ^= (UInt16)((byte)(crc & 0xFF) >> 4);
                crc ^= (UInt16)((crc << 8) << 4);
                crc ^= (UInt16)(((crc & 0xFF) << 4) << 1);
            }

            // Worked example: seed 0xFFFF and a single 0x00 byte return 0xE1F0. The returned value
            // is passed as the next call's seed to chain images.
            return crc;
        }

        /// <summary>
        /// Each image may be null to skip it but must not be empty. The outer loop repeats connect,
        /// discover and start until a start is acknowledged; the later steps then run once. Any
        /// failure is mapped to a DfuFailure, reported through Completed, and rethrown after a
        /// disconnect attempt.
        /// </summary>
        public async Task UpdateAsync(IPeripheral peripheral, byte[] softdevice, byte[] bootloader, byte[] application, DfuOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            DfuFailure dfuFailure = DfuFailure.None;
            Exception exception = null;

            ICharacteristic characteristicData = null;
            ICharacteristic characteristicCtrl = null;
            ICharacteristic characteristicMtu = null;

            if (softdevice != null && softdevice.Length <= 0)
                throw new ArgumentException("InvalidParameter", "softdevice");
            if (bootloader != null && bootloader.Length <= 0)
                throw new ArgumentException("InvalidParameter", "bootloader");
            if (application != null && application.Length <= 0)
                throw new ArgumentException("InvalidParameter", "application");
            if (options == null)
                options = new DfuOptions();
            // Without explicit service definitions, a single default DfuServiceDefinition is
            // searched.
            if (options.CompatibleServices == null)
                options.CompatibleServices = new List<DfuServiceDefinition>() { new DfuServiceDefinition() };

            if (softdevice != null) // skip the first 4096 bytes of the softdevice image
            {
                if (softdevice.Count() < 4096)
                    throw new ArgumentException("InvalidParameter", "softdevice");
                
                // Example: a 10000-byte softdevice becomes 5904 bytes, and that trimmed array is
                // used for the size packet, the CRC and the upload alike.
                byte[] sd = new byte[softdevice.Count() - 4096];
                Array.Copy(softdevice, 4096, sd, 0, sd.Count());
                softdevice = sd;
            }

            try
            {
                // attempt limits only failed start commands, which are rethrown on the third try;
                // connect or discovery errors leave the loop immediately.
                int attempt = 0;
                bool dfuInProgress = false;
                do
                {
                    // Cancellation is checked once per attempt; individual steps also receive the
                    // token.
                    if (cancellationToken.IsCancellationRequested)
                        throw new DfuFailureException(DfuFailure.Cancelled);

                    attempt++;
                    if (attempt > 1)
                    {
                        // Waits before retrying so the device or adapter can settle; this delay
                        // does not observe the cancellation token.
                        await Task.Delay(ACTION_IDLE_PAUSE_TIME);
                        Log.InfoFormat("Start DFU of device '{0}' - Attempt #{1}", peripheral.Name, attempt);
                    }
                    else
                    {
                        Log.InfoFormat("Start DFU of device '{0}'", peripheral.Name);
                    }

                    if (Progress != null)
                        Progress(this, new DfuProgressEventArgs(DfuStatus.ConnectingDevice));

                    // Up to three connect tries, one second apart; the third failure propagates to
                    // the outer catch blocks.
                    int conTries = 0;
                    bool connected = false;
                    do
                    {
                        conTries++;
                        if (conTries > 1)
                        {
                            await Task.Delay(CONNECT_IDLE_PAUSE_TIME);
                            Log.InfoFormat("Connecting '{0}' - Attempt #{1}", peripheral.Name, conTries);
                        }
                        else
                        {
                            Log.InfoFormat("Connecting '{0}'", peripheral.Name);
                        }
                        try
                        {
                            await InternalConnectAsync(peripheral, cancellationToken);
                            connected = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Info(string.Format("Connect '{0}' failed - Exception", peripheral.Name), ex);
                            if (conTries >= 3)
                                throw;
                        }
                    }
                    while (!connected);

                    // The optional delay after connecting applies only on the first attempt, not
                    // after reconnects.
                    if ((attempt <= 1) && (options.DelayAfterInitialConnect > 0))
                    {
                        if (Progress != null)
                            Progress(this, new DfuProgressEventArgs(DfuStatus.ConnectDelay));
                        await Task.Delay(options.DelayAfterInitialConnect);
                    }

                    if (Progress != null)
                        Progress(this, new DfuProgressEventArgs(DfuStatus.DiscoverServices));
                    await InternalDiscoverServicesAsync(peripheral, cancellationToken);

                    // Cleared so that characteristics from an earlier attempt's connection are not
                    // reused after rediscovery.
                    characteristicCtrl = null;
                    characteristicData = null;
                    characteristicMtu = null;

                    bool foundServer = false;
                    // The first listed service that has both control point and packet
                    // characteristics wins; the lookups use lower-cased UUID strings.
                    foreach (DfuServiceDefinition dfuService in options.CompatibleServices)
                    {
                        IService service = peripheral.FindService(dfuService.ServiceUuid.ToLower());
                        if (service != null)
                        {
                            characteristicCtrl = service.GetCharacteristic(dfuService.ControlPointUuid.ToLower());
                            characteristicData = service.GetCharacteristic(dfuService.PacketUuid.ToLower());

                            if (dfuService.RevisionUuid != null)
                            {
                                characteristicMtu = service.GetCharacteristic(dfuService.RevisionUuid.ToLower());
                            }
                            else
                            {
                                // Without an explicit revision UUID, one is built from the service
                                // UUID by replacing characters 4 to 7 with 1534. Example:
                                // aaaabbbb-cccc... becomes aaaa1534-cccc.... If it is not found,
                                // the revision stays 0.
                                string mtuChr = dfuService.ServiceUuid.Substring(0, 4) + "1534" + dfuService.ServiceUuid.Substring(8);

                                characteristicMtu = service.GetCharacteristic(mtuChr.ToLower());
                            }

                            if ((characteristicData != null) && (characteristicCtrl != null))
                            {
                                foundServer = true;
                                break;
                            }
                        }
                    }

                    // A missing service is fatal only when no reboot callback is set; otherwise
                    // the callback below is used.
                    if (!foundServer && options.RebootToBootloaderAsyncFunc == null)
                    {
                        Log.Info("DFU service not found!");
                        throw new DfuFailureException(DfuFailure.NoCompatibleServiceFound);
                    }

                    if (foundServer)
                    {
                        if (Progress != null)
                            Progress(this, new DfuProgressEventArgs(DfuStatus.PrepareService));
                        await InternalSetNotificationAsync(characteristicCtrl, true, cancellationToken);
                        if (Progress != null)
                            Progress(this, new DfuProgressEventArgs(DfuStatus.StartUpdate));

                        try
                        {
                            await InternalSetupDfu(peripheral, characteristicData, characteristicCtrl, softdevice, bootloader, application, cancellationToken);
                            dfuInProgress = true;
                        }
                        catch (Exception)
                        {
                            Log.Info("Failed to start DFU!");
                            if (attempt >= 3)
                                throw;
                        }
                    }
                    else
                    {
                        // The callback returns the peripheral to continue with, such as the device
                        // in bootloader mode, and it replaces peripheral for the rest of the
                        // update, including the final disconnect.
                        IPeripheral rdfuPeripheral = await options.RebootToBootloaderAsyncFunc(peripheral);

                        peripheral = rdfuPeripheral;
                        if (peripheral == null)
                        {
                            Log.Error("Null peripheral is not allowed for legacy DFU");
                            throw new DfuFailureException(DfuFailure.Exception);
                        }
                    }

                    // Drops the link before the next attempt so that the next iteration starts
                    // with a fresh connect; this is skipped when the peripheral already reports
                    // Disconnected.
                    if (!dfuInProgress && (peripheral.State != State.Disconnected))
                    {
                        await InternalDisconnectAsync(peripheral, cancellationToken);
                    }
                }
                while (!dfuInProgress);

                // Stays 0 when no revision characteristic was found, which selects the short init
                // format in InternalInitDfu.
                int revision = 0;
                if (characteristicMtu != null)
                {
                    if (Progress != null)
                        Progress(this, new DfuProgressEventArgs(DfuStatus.ReadDfuRevision));
                    revision = await InternalReadRevision(peripheral, characteristicMtu, cancellationToken);
                }

                if (Progress != null)
                    Progress(this, new DfuProgressEventArgs(DfuStatus.InitializeUpdateParameters));
                // From here the steps run in strict order on the connection whose start was
                // acknowledged, with no retry loop; any failure goes straight to the catch blocks.
                await InternalInitDfu(peripheral, characteristicData, characteristicCtrl, softdevice, bootloader, application, revision, cancellationToken);
                await InternalUploadFw(peripheral, characteristicData, characteristicCtrl, softdevice, bootloader, application, options, cancellationToken);
                if (Progress != null)
                    Progress(this, new DfuProgressEventArgs(DfuStatus.ValidateFirmware));
                await InternalValidateFw(peripheral, characteristicData, characteristicCtrl, cancellationToken);
                if (Progress != null)
                    Progress(this, new DfuProgressEventArgs(DfuStatus.ActivateImageAndReset));
                await InternalActivateFwAndReset(peripheral, characteristicCtrl, cancellationToken);

                Log.InfoFormat("DFU update of device '{0}' completed", peripheral.Name);

                characteristicData = null;
                characteristicCtrl = null;
                characteristicMtu = null;
            }
            catch (DfuFailureException ex)
            {
                exception = ex;
                dfuFailure = ex.Failure;
            }
            catch (BleException ex)
            {
                exception = ex;
                // Connection-related results map to UnableToConnect; BleResult.None leaves
                // dfuFailure at None.
                switch (ex.Result)
                {
                    case BleResult.Error: dfuFailure = DfuFailure.UnableToConnect; break;
                    case BleResult.Timeout: dfuFailure = DfuFailure.UnableToConnect; break;
                    case BleResult.Disconnected: dfuFailure = DfuFailure.UnableToConnect; break;
                    case BleResult.DisconnectedToBootloader: dfuFailure = DfuFailure.UnableToConnect; break;
                    case BleResult.NotImplemented: dfuFailure = DfuFailure.NotSupported; break;
                    case BleResult.None: break;
                    default: dfuFailure = DfuFailure.UnknownError; break;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                dfuFailure = DfuFailure.UnknownError;
            }

            if (dfuFailure == DfuFailure.None)
                Log.Info("DFU update completed with success");
            else
                Log.Error("DFU update failed", exception);

            // Completed fires after the outcome is known and before the final disconnect, on both
            // success and failure.
            if (Completed != null)
                Completed(this, new DfuCompletedEventArgs(dfuFailure));

            try
            {
                // Uses whichever peripheral is current, which after a reboot callback is the one
                // it returned.
                await InternalDisconnectAsync(peripheral, cancellationToken);
            }
            catch (Exception) // disconnect might fail by e.g. out of range or BLE disabled
            {
            }

            // The captured exception is rethrown after Completed, so a caller sees both the event
            // and the exception.
            if (exception != null)
                throw exception;
        }

        public void Update(IPeripheral peripheral, byte[] softdevice, byte[] bootloader, byte[] application, DfuOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Blocks the calling thread until the async update ends; Task.Wait wraps a failure in
            // an AggregateException and throws OperationCanceledException if the token is
            // cancelled while waiting.
            UpdateAsync(peripheral, softdevice, bootloader, application, options, cancellationToken).Wait(cancellationToken);
        }

		// ------------------------------------------------------------------------
		// LIB METHODS (File)
		// ------------------------------------------------------------------------
		
        /// <summary>Updates a target device from a firmware (DFU) file by using an options collection.</summary>
        /// <param name="peripheral">The Bluetooth LE target peripheral to be updated.</param>
        /// <param name="file">The firmware (DFU) image file, that will overwrite the contents of the peripheral's firmware.</param>
        /// <param name="options">The options collection that indicates DFU update options (see <see cref="DfuOptions"/>).</param>
        /// <param name="token">The cancellation token, that can be used for cancelling an ongoing DFU update.</param>
        public void Update(IPeripheral peripheral, DfuFile file, DfuOptions options, CancellationToken token)
        {
            // An absent part of the DFU file becomes null, which UpdateAsync treats as "do not
            // send this image".
            UpdateAsync(peripheral, file.Softdevice != null ? file.Softdevice.Data : null, file.Bootloader != null ? file.Bootloader.Data : null, file.Application != null ? file.Application.Data : null,
                options, token).Wait(token);
        }

        /// <summary>Updates a target device from a firmware (DFU) file by using an options collection (asynchronous API).</summary>
        /// <param name="peripheral">The Bluetooth LE target peripheral to be updated.</param>
        /// <param name="file">The firmware (DFU) image file, that will overwrite the contents of the peripheral's firmware.</param>
        /// <param name="options">The options collection that indicates DFU update options (see <see cref="DfuOptions"/>).</param>
        /// <param name="token">The cancellation token, that can be used for cancelling an ongoing DFU update.</param>
        public async Task UpdateAsync(IPeripheral peripheral, DfuFile file, DfuOptions options, CancellationToken token)
        {
            // Same mapping as the blocking overload, but awaited, so exceptions are not wrapped in
            // an AggregateException.
            await UpdateAsync(peripheral, file.Softdevice != null ? file.Softdevice.Data : null, file.Bootloader != null ? file.Bootloader.Data : null, file.Application != null ? file.Application.Data : null,
                options, token);
        }

        /// <summary>Updates a target device from a firmware (DFU) file by using an options collection.</summary>
        /// <param name="peripheral">The Bluetooth LE target peripheral to be updated.</param>
        /// <param name="file">The firmware (DFU) image file (a <see cref="DfuFile"/>).</param>
        /// <param name="options">The update options collection (a <see cref="DfuOptions" />).</param>
        /// <param name="token">The cancellation token, that can be used for cancelling an ongoing DFU update.</param>
        public void Update(IPeripheral peripheral, object file, object options, CancellationToken token)
        {
            // Casts the untyped arguments for the interface-style entry point; arguments of the
            // wrong type raise InvalidCastException before any BLE activity.
            this.Update(peripheral, (DfuFile)file, (DfuOptions)options, token);
        }
    }
}
