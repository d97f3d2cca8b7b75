/*
 * Runs a firmware update of a Bluetooth LE peripheral that exposes a control-point characteristic
 * and a packet characteristic, one image at a time. The public Update takes the images of a
 * DfuFile in a fixed order and hands each to the private Update. For each image, the private
 * Update connects, discovers the service, reboots the device into its bootloader when needed and
 * tunes the link, then sends the init data and the firmware through Transmit. Transmit splits an
 * image into objects sized by the device's Select reply, TransmitData streams one object's bytes
 * over the packet characteristic, and ExecuteCommand writes each control opcode and blocks until
 * the matching response notification arrives. Progress events report each stage, and Completed is
 * raised at the end with the mapped failure code before any caught exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    /// <summary>
    /// Every operation blocks the calling thread. The only instance state is the logger and the two
    /// events, so handlers attached to them see every update run on this instance.
    /// </summary>
    public class DfuController : IUpdateProvider
    {
        /// <summary>
        /// Values used as timeouts, delays or back-offs are in milliseconds. connectAttempts is a
        /// count, and writeDelay is compared against a byte count in TransmitData.
        /// </summary>
        private const int connectTimeout = 5000;
        /// <summary>
        /// Connect tries at most this many times with connectBackoff between tries, so a device
        /// that never answers costs up to 3 × 5000 ms of connect timeouts plus 2 × 1000 ms of
        /// back-off.
        /// </summary>
        private const int connectAttempts = 3;
        private const int connectBackoff = 1000;
        private const int discoveryTimeout = 10000;
        private const int disconnectTimeout = 10000;
        private const int enableNotificationsTimeout = 3000;
        private const int enableIndicationsTimeout = 3000;
        private const int readWriteTimeout = 3000;
        private const int writeWithResponseTimeout = 4000;
        /// <summary>
        /// Used as the timeout for link-parameter requests and for each packet receipt wait, and as
        /// the total budget for the CRC polling loop in Transmit.
        /// </summary>
        private const int responseTimeout = 2000;
        /// <summary>
        /// This is not a time delay. TransmitData raises a progress event each time about this many
        /// bytes have been written, so with 20-byte writes an event fires every tenth write.
        /// </summary>
        private const int writeDelay = 200;
        /// <summary>
        /// How long RebootToBootloader scans for the device to reappear after its reboot when no
        /// caller-supplied function returned the new peripheral.
        /// </summary>
        private const int dfuDeviceReappearTimeoutMs = 5000;

        private readonly ILog log;
        public ILog Log => log;

        /// <summary>
        /// Both events start with an empty handler, so Invoke can be called without a null check
        /// even when no subscriber is attached.
        /// </summary>
        public event EventHandler<DfuProgressEventArgs> Progress = (s, e) => { };
        public event EventHandler<DfuCompletedEventArgs> Completed = (s, e) => { };

        public DfuController()
        {
            log = LogManager.GetLogger(typeof(DfuController).FullName);
        }

        /// <summary>
        /// The value is sent as the first parameter byte of Select and Create. It chooses which of
        /// the device's two objects is addressed: the init data (Command) or the firmware (Data).
        /// </summary>
        private enum ObjectType
        {
            Command = 1,
            Data = 2
        }

        /// <summary>
        /// Derived only from which characteristics DiscoverServices found, as decided in
        /// GetOperatingMode.
        /// </summary>
        private enum OperatingMode
        {
            None,
            Application,
            Bootloader
        }

        /// <summary>
        /// Updates one image and returns the peripheral that took it, which may be a different
        /// object than the one passed in if the device had to be rebooted into its bootloader.
        /// isFirst is false for every image after the first, and for those the method first waits
        /// options.DelayAfterDisconnect so the device can restart. On any failure it disconnects
        /// the working peripheral on a best-effort basis and rethrows the original exception.
        /// </summary>
        private IPeripheral Update(IPeripheral peripheral, DfuFirmwareImage image, DfuOptions options, bool isFirst, CancellationToken cancellationToken)
        {
            // A null options argument gets all defaults. Only the local variable is replaced, not
            // the caller's reference.
            if (options == null)
            {
                options = new DfuOptions();
            }
            // This assignment changes the caller's options object when one was passed, so later
            // images in the same run reuse this single default service definition.
            if (options.CompatibleServices == null)
            {
                options.CompatibleServices = new List<DfuServiceDefinition>
                {
                    new DfuServiceDefinition()
                };
            }
            IPeripheral resultPeripheral = null;
            try
            {
                // Every image after the first arrives after the device reset itself at the end of
                // the previous image, so the method pauses before reconnecting. Cancellation ends
                // the wait with OperationCanceledException.
                if (!isFirst)
                {
                    Progress.Invoke(this, new DfuProgressEventArgs(DfuStatus.ConnectDelay));
                    Task.Delay(options.DelayAfterDisconnect, cancellationToken).Wait(cancellationToken);
                }

                // Connect to fetch services
                Connect(peripheral, cancellationToken);

                // Discover
                ICharacteristic controlPoint;
                ICharacteristic packet;
                ICharacteristic buttonless;
                // A first discovery on the application-side connection tells from the
                // characteristics found whether the device is already in bootloader mode.
                DiscoverServices(peripheral, out controlPoint, out packet, out buttonless, options.CompatibleServices, cancellationToken);

                // Rebooting
                if (GetOperatingMode(controlPoint, packet, buttonless) != OperatingMode.Bootloader)
                {
                    resultPeripheral = RebootToBootloader(peripheral, buttonless, options, cancellationToken);

                    // Reconnect
                    Connect(resultPeripheral, cancellationToken);

                    // Discover services in DFU
                    DiscoverServices(resultPeripheral, out controlPoint, out packet, out buttonless, options.CompatibleServices, cancellationToken);
                    // After the reboot the control point and the packet characteristic must both
                    // be present, otherwise the update cannot continue.
                    if (GetOperatingMode(controlPoint, packet, buttonless) != OperatingMode.Bootloader)
                    {
                        throw new DfuFailureException(DfuFailure.UnableToEnterBootloader);
                    }
                }
                else
                {
                    // The device is already in bootloader mode, so the original connection is used
                    // and no reboot happens.
                    resultPeripheral = peripheral;
                }

                // Updating link parameters
                if (options.EstablishDataLength != null)
                {
                    // Each of the four link tunings below is optional. Each is attempted only when
                    // configured, and any failure is only logged, so the update goes on with the
                    // default link settings. A platform that reports NotSupported is logged at
                    // info level, while other BLE results and exceptions are logged as warnings.
                    try
                    {
                        resultPeripheral.UpdateDataLength(options.EstablishDataLength, responseTimeout, cancellationToken);
                    }
                    catch (BleException ex)
                    {
                        if (ex.Result == BleResult.NotSupported)
                        {
                            Log.Info("Update of data length not supported by this platform");
                        }
                        else
                        {
                            Log.Warn($"Failed to update data length ({ex.Result})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to update data length", ex);
                    }
                }
                // The MTU exchange is skipped unless the requested value is larger than the
                // protocol default, since a smaller or equal request would gain nothing.
                if (options.EstablishAttMtu > Constants.AttMtuDefault)
                {
                    try
                    {
                        resultPeripheral.ExchangeAttMtu(options.EstablishAttMtu, responseTimeout, cancellationToken);
                    }
                    catch (BleException ex)
                    {
                        if (ex.Result == BleResult.NotSupported)
                        {
                            Log.Info("Exchange of ATT MTU is not supported by this platform");
                        }
                        else
                        {
                            Log.Warn($"Failed to exchange ATT MTU ({ex.Result})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to exchange ATT MTU", ex);
                    }
                }
                if (options.EstablishPhy != null)
                {
                    try
                    {
                        resultPeripheral.UpdatePhy(options.EstablishPhy, responseTimeout, cancellationToken);
                    }
                    catch (BleException ex)
                    {
                        if (ex.Result == BleResult.NotSupported)
                        {
                            Log.Info("Update of phy not supported by this platform");
                        }
                        else
                        {
                            Log.Warn($"Failed to update phy ({ex.Result})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to update phy", ex);
                    }
                }
                if (options.EstablishParameter != null)
                {
                    try
                    {
                        resultPeripheral.UpdateParameter(options.EstablishParameter, responseTimeout, cancellationToken);
                    }
                    catch (BleException ex)
                    {
                        if (ex.Result == BleResult.NotSupported)
                        {
                            Log.Info("Update of connection parameter not supported by this platform");
                        }
                        else
                        {
                            Log.Warn($"Failed to update connection parameter ({ex.Result})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to update connection parameter", ex);
                    }
                }

                // From here on the control point must deliver notifications: ExecuteCommand and
                // TransmitData both rely on them for responses and packet receipts.
                Progress.Invoke(this, new DfuProgressEventArgs(DfuStatus.PrepareService));

                // Enable notifications
                SetNotifications(controlPoint, true, cancellationToken);

                // Establish
                SetReceiptNotification(controlPoint, options.PacketReceiveNotificationCount, cancellationToken);

                // Send setup (init.dat)
                Transmit(controlPoint, packet, ObjectType.Command, image.Setup, DfuStatus.TransmitInitialization, options, cancellationToken);

                // Send firmware (firmware.bin)
                Transmit(controlPoint, packet, ObjectType.Data, image.Firmware, GetTransmitStatusFromFirmwareImageType(image), options, cancellationToken);
                // After the last Execute the device is expected to drop the link on its own. The
                // loop polls IsConnected every 50 ms for at most disconnectTimeout, about 200
                // polls, and it ignores the cancellation token.
                var wait = 0;
                while (resultPeripheral.IsConnected && wait < disconnectTimeout)
                {
                    // Wait for device to disconnect in 50ms intervals
                    var wait_interval = 50;
                    Task.Delay(wait_interval).GetAwaiter().GetResult();
                    wait += wait_interval;
                }
                // If the device is still connected after 10 s, the link is closed from this side
                // so that the next image or the caller starts from a disconnected state.
                if (resultPeripheral.IsConnected)
                {
                    Log.Warn("Device didn't disconnect after firmware update -> Disconnect forced");
                    Disconnect(resultPeripheral, cancellationToken);
                }
                Log.Info($"DFU update of image '{image.Type}' completed");
                return resultPeripheral;
            }
            catch (Exception)
            {
                // Cleanup on failure: an error raised while disconnecting is swallowed, so the
                // exception that caused the failure is the one the caller receives.
                try
                {
                    if (resultPeripheral != null && resultPeripheral.IsConnected)
                    {
                        Log.Info("Disconnect device after firmware update");
                        Disconnect(resultPeripheral, cancellationToken);
                    }
                }
                catch (Exception)
                {
                    // Exception consumed
                }
                throw;
            }
        }

        /// <summary>
        /// Runs a full GATT discovery, then takes the first definition in the list whose service
        /// UUID is present on the device. UUID strings are lowercased before lookup. Any of the
        /// three characteristics can come back null when that service lacks it. The result is false
        /// when no definition matches, but the caller only looks at the out values. A discovery
        /// error is wrapped as ServiceDiscoveryFailed.
        /// </summary>
        private bool DiscoverServices(IPeripheral peripheral, out ICharacteristic controlPoint, out ICharacteristic packet, out ICharacteristic buttonlessService, IEnumerable<DfuServiceDefinition> services, CancellationToken cancellationToken)
        {
            Progress.Invoke(this, new DfuProgressEventArgs(DfuStatus.DiscoverServices));

            Log.Info("Discover services...");
            try
            {
                peripheral.DiscoverServices(discoveryTimeout, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to discover services", ex);
                throw new DfuFailureException(DfuFailure.ServiceDiscoveryFailed, ex);
            }
            Log.Info("Services discovered");

            controlPoint = null;
            packet = null;
            buttonlessService = null;

            // The list is searched in order and the first service found wins, even if a later
            // definition would have matched more characteristics.
            foreach (DfuServiceDefinition serviceDefinition in services)
            {
                IService service = peripheral.FindService(serviceDefinition.ServiceUuid.ToLower());
                if (service != null)
                {
                    controlPoint = service.GetCharacteristic(serviceDefinition.ControlPointUuid.ToLower());
                    packet = service.GetCharacteristic(serviceDefinition.PacketUuid.ToLower());
                    buttonlessService = service.GetCharacteristic(serviceDefinition.ButtonlessUuid.ToLower());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bootloader mode requires both the control point and the packet characteristic. The
        /// buttonless characteristic alone means the application is running. Any other combination,
        /// such as a control point without a packet characteristic, counts as None.
        /// </summary>
        private OperatingMode GetOperatingMode(ICharacteristic controlPoint, ICharacteristic packet, ICharacteristic buttonlessService)
        {
            if (controlPoint != null && packet != null)
            {
                return OperatingMode.Bootloader;
            }
            if (buttonlessService != null)
            {
                return OperatingMode.Application;
            }
            return OperatingMode.None;
        }

        /// <summary>
        /// Gets the device into bootloader mode. It uses, in this order, a synchronous function
        /// from the options, an asynchronous one, or a write of 0x01 to the buttonless
        /// characteristic, then waits up to disconnectTimeout for the device to drop the link. If
        /// no function returned a peripheral, it scans for an advertiser of service UUID FE59 and
        /// creates a peripheral for the first one seen. Any failure before the scan, cancellation
        /// included, is rethrown as DfuFailureException with UnableToEnterBootloader.
        /// </summary>
        private IPeripheral RebootToBootloader(IPeripheral peripheral, ICharacteristic buttonlessService, DfuOptions options, CancellationToken cancellationToken)
        {
            using (AutoResetEvent signalSource = new AutoResetEvent(false))
            {
                // The handler only signals. It is attached before the reboot is triggered, so a
                // disconnect that happens at once is not missed.
                EventHandler<DisconnectedEventArgs> disconnectedHandler = (p, e) => signalSource.Set();

                IPeripheral reconnectPeripheral = null;
                try
                {
                    peripheral.Disconnected += disconnectedHandler;
                    // A caller-supplied function takes priority over the buttonless write. Its
                    // return value may be null, which sends control to the scanning step below.
                    if (options.RebootToBootloaderFunc != null)
                    {
                        reconnectPeripheral = options.RebootToBootloaderFunc(peripheral, cancellationToken);
                    }
                    else if (options.RebootToBootloaderAsyncFunc != null)
                    {
                        Task<IPeripheral> task = options.RebootToBootloaderAsyncFunc(peripheral, cancellationToken);
                        task.Wait(cancellationToken);
                        reconnectPeripheral = task.Result;
                    }
                    else if (buttonlessService != null)
                    {
                        SetIndications(buttonlessService, true, cancellationToken);
                        // Indications are enabled first so the device can answer the write. The
                        // single 0x01 byte is the value this code sends to request the reboot.
                        buttonlessService.WriteData(new byte[] { 0x01 }, WriteType.Automatic, writeWithResponseTimeout, cancellationToken);
                    }
                    else
                    {
                        Log.Info("DFU service not found!");
                        throw new DfuFailureException(DfuFailure.NoCompatibleServiceFound);
                    }

                    // Index 0 is the disconnect signal and index 1 is cancellation. A timeout is
                    // not an error: the link is closed from this side, and a failure to do so is
                    // only logged because the device may already have gone.
                    int waitResult = WaitHandle.WaitAny(new WaitHandle[] { signalSource, cancellationToken.WaitHandle }, disconnectTimeout);
                    if (waitResult == WaitHandle.WaitTimeout)
                    {
                        try
                        {
                            Disconnect(peripheral, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // Device could already be rebooted and disconnected
                            Log.Info("Disconnect failed, " + ex.Message);
                        }
                    }
                    else if (waitResult == 1)
                    {
                        // Cancellation is thrown here and, since it is an Exception, the catch
                        // below turns it into UnableToEnterBootloader rather than letting
                        // OperationCanceledException through.
                        Log.Info("Cancelled");
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                } // try
                catch (Exception ex)
                {
                    // Every exception from this block, including DfuFailureException and
                    // OperationCanceledException, is wrapped, so callers see a single failure code
                    // for any reboot problem.
                    Log.Warn("Failed to reboot to bootloader, " + ex.Message);
                    throw new DfuFailureException(DfuFailure.UnableToEnterBootloader, ex);
                }
                finally
                {
                    peripheral.Disconnected -= disconnectedHandler;
                }

                // The caller's function did not supply the rebooted device, so it has to be found
                // by scanning.
                if (reconnectPeripheral == null)
                {
                    using (AutoResetEvent peripheralDiscoveredSignal = new AutoResetEvent(false))
                    {
                        // Any scan already running is stopped first, so StartScan begins with the
                        // filter set below.
                        peripheral.Central.StopScan();
                        EventHandler<PeripheralDiscoveredEventArgs> peripheralDiscoveredHandler = (s, a) =>
                        {
                            // Only the first discovery is used. Later advertisements during the
                            // same scan are ignored, so the first device that advertises that UUID
                            // is the one updated.
                            if (reconnectPeripheral == null)
                            {
                                reconnectPeripheral = peripheral.Central.CreatePeripheral(a.Uuid, null);
                                peripheralDiscoveredSignal.Set();
                            }
                        };
                        try
                        {
                            peripheral.Central.PeripheralDiscovered += peripheralDiscoveredHandler;
                            // The scan is filtered to the single 16-bit service UUID FE59, which
                            // the rebooted device is expected to advertise.
                            peripheral.Central.StartScan(new Uuid[] { new Uuid("FE59") });
                            int peripheralDiscoveredSignalResult = WaitHandle.WaitAny(new WaitHandle[] { peripheralDiscoveredSignal, cancellationToken.WaitHandle }, dfuDeviceReappearTimeoutMs);
                            // Index 1 is cancellation, and it is reported as
                            // UnableToEnterBootloader here rather than as cancellation. The
                            // finally block always unhooks the handler and stops scanning.
                            if (peripheralDiscoveredSignalResult == WaitHandle.WaitTimeout || peripheralDiscoveredSignalResult == 1)
                            {
                                Log.Warn("Device in DFU mode not found!");
                                throw new DfuFailureException(DfuFailure.UnableToEnterBootloader);
                            }
                        }
                        finally
                        {
                            peripheral.Central.PeripheralDiscovered -= peripheralDiscoveredHandler;
                            peripheral.Central.StopScan();
                        }
                    }
                }

                return reconnectPeripheral;
            }
        }

        /// <summary>
        /// Sends one image of the given object type. It first asks the device with Select how much
        /// of this type it already holds, then loops over objects of at most MaxSize bytes: Create,
        /// stream the bytes, check the CRC, then Execute. An object that fails with any DfuFailure
        /// other than Disconnected is retried from the same offset, up to 3 times in a row.
        /// Example: 10000 bytes with MaxSize 4096 are sent as objects of 4096, 4096 and 1808 bytes.
        /// </summary>
        private void Transmit(ICharacteristic controlPoint, ICharacteristic packet, ObjectType objectType, byte[] data, DfuStatus transmitStatus, DfuOptions options, CancellationToken cancellationToken)
        {
            SelectResponse objectInfo = SelectObject(controlPoint, objectType, cancellationToken);
            // If the device reports the full length and a matching CRC, this image was already
            // fully sent and executed, for example by an earlier interrupted run, so nothing is
            // sent and no progress is raised.
            if (objectInfo.Offset == data.Length && objectInfo.Crc == Crc32(data, 0, data.Length))
            {
                // Data already transmitted
                return;
            }

            Progress.Invoke(this, new DfuProgressEventArgs(transmitStatus));

            // Check if operation should be continued or restarted
            int transferredBytes;
            // Resume is allowed only when the reported offset is inside the data and the CRC of
            // that prefix matches the local bytes. Example: offset 4096 with a matching CRC
            // resumes at 4096. A mismatch, or an offset past the end, restarts from 0. This
            // assumes the device offset falls on an object boundary, because the loop below always
            // creates a new object at transferredBytes.
            if (objectInfo.Offset < data.Length && objectInfo.Crc == Crc32(data, 0, (int)objectInfo.Offset))
            {
                // Continue transfer at offset with same CRC
                transferredBytes = (int)objectInfo.Offset;
            }
            else
            {
                // Start transfer from beginning
                transferredBytes = 0;
            }

            // Transfer with retry logic
            int packetReceiptRetryCount = 0;
            // transferredBytes only advances after a successful Execute, so a retried object is
            // created and sent again from its start.
            while (transferredBytes < data.Length)
            {
                try
                {
                    // Cancellation is checked once per object. An Abort is sent to the device
                    // before the OperationCanceledException, which is not a DfuFailureException
                    // and so leaves the retry loop.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Abort(controlPoint, cancellationToken);
                        throw new OperationCanceledException("The DFU data transfer has been cancelled");
                    }

                    // The last object is shortened to the bytes that remain. MaxSize comes from
                    // the device and is not checked for zero here.
                    int length = (int)Math.Min(objectInfo.MaxSize, data.Length - transferredBytes);

                    Log.Info($"Transfer {objectType.ToString()} with {length} bytes at offset {transferredBytes}" + (packetReceiptRetryCount == 0 ? "" : $" (Retry #{packetReceiptRetryCount})"));

                    // Create
                    Create(controlPoint, objectType, (uint)length, cancellationToken);

                    // Transmit Data
                    TransmitData(controlPoint, packet, objectType, data, transferredBytes, length, options, transmitStatus, cancellationToken);

                    // Get CRC
                    uint expectedCrc = Crc32(data, 0, transferredBytes + length);
                    // GetCrc returns a tuple whose Item1 is the CRC and Item2 is the offset.
                    // expectedCrc covers every byte of this type from index 0, because the device
                    // reports a CRC over all data received so far rather than over this object
                    // alone.
                    var response = GetCrc(controlPoint, cancellationToken);
                    // The device may report a CRC before it has taken in every packet. Polling
                    // continues every 10 ms until the reported offset reaches the end of this
                    // object, so the CRC compared below covers exactly the bytes sent so far. If
                    // the offset does not get there within responseTimeout, the object fails.
                    int crcWait = 0;
                    while (response.Item2 < transferredBytes + length)
                    {
                        if (crcWait >= responseTimeout)
                        {
                            Log.Warn("Object data not fully received by device");
                            throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                        }
                        Task.Delay(10, cancellationToken).Wait(cancellationToken);
                        crcWait += 10;
                        response = GetCrc(controlPoint, cancellationToken);
                    }

                    // A CRC mismatch raises CrcError, which is retryable, so the same object is
                    // created and sent again.
                    uint actualCrc = response.Item1;
                    if (actualCrc != expectedCrc)
                    {
                        Log.Warn($"CRC check failed - Expected CRC:0x{expectedCrc:X8} Readback CRC:0x{actualCrc:X8}");
                        throw new DfuFailureException(DfuFailure.CrcError);
                    }
                    Log.Info($"CRC check passed - CRC:0x{actualCrc:X8}");

                    // Execute
                    Execute(controlPoint, cancellationToken);

                    // Advance only after Execute succeeds, and reset the retry count so each
                    // object gets its own 3 retries.
                    transferredBytes += length;
                    packetReceiptRetryCount = 0;
                }
                catch (DfuFailureException ex)
                {
                    // DfuFailureException includes MissingAcknowledged, CrcError and the failures
                    // mapped by ExecuteCommand. A disconnect or the fourth consecutive failure is
                    // rethrown to the caller.
                    Log.Warn($"Failed to transfer object - Failure: {ex.Failure}");

                    // Retry transfer from where it stopped
                    if (ex.Failure != DfuFailure.Disconnected && packetReceiptRetryCount < 3)
                    {
                        // Example: failures on attempts 1, 2 and 3 raise the count to 3. A fourth
                        // failure finds the count at 3 and is rethrown.
                        packetReceiptRetryCount++;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The standard reflected CRC-32 with polynomial 0xEDB88320, initial value 0xFFFFFFFF and a
        /// final inversion, so the ASCII bytes "123456789" give 0xCBF43926. A length of 0 returns
        /// 0, which matches a device reporting offset 0 with CRC 0.
        /// </summary>
        private static uint Crc32(byte[] bytes, int offset, int length)
        {
            uint crc = 0xffffffff;
            for (int i = 0; i < length; i++)
            {
                crc ^= bytes[offset + i];
                for (int j = 8; j > 0; --j)
                {
                    // Branch-free bit step: the mask is all ones when the low bit is set, so the
                    // polynomial is XORed in exactly when the shifted-out bit is 1.
                    crc = (crc >> 1) ^ (0xedb88320 & ((crc & 1) != 0 ? unchecked((uint)-1) : 0));
                }
            }
            return ~crc;
        }

        /// <summary>
        /// Maps the image type to the status used for progress events while its firmware is sent.
        /// The init data always uses TransmitInitialization instead. An unlisted type throws
        /// ArgumentOutOfRangeException before any firmware is sent.
        /// </summary>
        private static DfuStatus GetTransmitStatusFromFirmwareImageType(DfuFirmwareImage image)
        {
            switch (image.Type)
            {
                case DfuFirmwareImageType.Softdevice:
                    return DfuStatus.TransmitSoftdevice;
                case DfuFirmwareImageType.SoftdeviceAndBootloader:
                    return DfuStatus.TransmitBootloaderAndSoftdevice;
                case DfuFirmwareImageType.Bootloader:
                    return DfuStatus.TransmitBootloader;
                case DfuFirmwareImageType.Application:
                    return DfuStatus.TransmitApplication;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Public entry point. Images are sent in the order combined SoftDevice and bootloader,
        /// bootloader, SoftDevice, application, and each is skipped when absent or once
        /// cancellation is requested. Every exception is mapped to a DfuFailure. On failure the
        /// peripheral is disconnected, then Completed is raised and the original exception is
        /// rethrown. When none of the images is present, Completed reports NotSupported but nothing
        /// is thrown.
        /// </summary>
        public void Update(IPeripheral peripheral, DfuFile file, DfuOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            DfuFailure failure = DfuFailure.None;
            Exception exception = null;
            try
            {
                // transferred becomes true after the first image, so !transferred is true only for
                // the first image sent. That makes every later image wait for the device to
                // restart.
                bool transferred = false;

                // Softdevice and bootloader
                if (file.SoftdeviceAndBootloader != null && !cancellationToken.IsCancellationRequested)
                {
                    // Only this call's returned peripheral is kept. It becomes the target for the
                    // later images and for the disconnect on failure.
                    peripheral = Update(peripheral, file.SoftdeviceAndBootloader, options, !transferred, cancellationToken);
                    transferred = true;
                }

                // Bootloader
                if (file.Bootloader != null && !cancellationToken.IsCancellationRequested)
                {
                    Update(peripheral, file.Bootloader, options, !transferred, cancellationToken);
                    transferred = true;
                }

                // Softdevice
                if (file.Softdevice != null && !cancellationToken.IsCancellationRequested)
                {
                    Update(peripheral, file.Softdevice, options, !transferred, cancellationToken);
                    transferred = true;
                }

                // Application
                if (file.Application != null && !cancellationToken.IsCancellationRequested)
                {
                    Update(peripheral, file.Application, options, !transferred, cancellationToken);
                    transferred = true;
                }

                // Cancellation that stopped the sequence between images is turned into
                // OperationCanceledException here, so it reaches the catch below and is reported
                // as Cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                else if (!transferred)
                {
                    // Reached only when the file held none of the four images.
                    failure = DfuFailure.NotSupported;
                }
            }
            catch (DfuFailureException ex)
            {
                // Failures already carrying a DFU code are passed through unchanged, including
                // UnableToEnterBootloader wrapped around a cancellation.
                exception = ex;
                failure = ex.Failure;
            }
            catch (BleException ex)
            {
                // BLE result codes are folded into coarser DFU failures: every connect-stage
                // problem becomes UnableToConnect, and only a lost link during operation becomes
                // Disconnected.
                exception = ex;
                switch (ex.Result)
                {
                    case BleResult.ConnectTimeout:
                        failure = DfuFailure.UnableToConnect;
                        break;
                    case BleResult.ConnectFailed:
                        failure = DfuFailure.UnableToConnect;
                        break;
                    case BleResult.Disconnected:
                        failure = DfuFailure.UnableToConnect;
                        break;
                    case BleResult.Exception:
                        failure = DfuFailure.UnableToConnect;
                        break;
                    case BleResult.NotSupported:
                        failure = DfuFailure.NotSupported;
                        break;
                    case BleResult.LostConnection:
                        failure = DfuFailure.Disconnected;
                        break;
                    case BleResult.Success:
                        break;
                    default:
                        failure = DfuFailure.UnknownError;
                        break;
                }
            }
            catch (OperationCanceledException ex)
            {
                // Covers cancellation raised by Task waits, by ThrowIfCancellationRequested and by
                // the Abort path in Transmit. TaskCanceledException derives from it and lands here
                // too.
                exception = ex;
                failure = DfuFailure.Cancelled;
            }
            catch (Exception ex)
            {
                exception = ex;
                failure = DfuFailure.UnknownError;
            }

            // failure stays None on success, and also for a BleException whose result is Success.
            if (failure == DfuFailure.None)
            {
                Log.Info("DFU update completed with success");
            }
            else
            {
                // The disconnect uses CancellationToken.None so it still runs with its full
                // timeout after the caller's token was cancelled. Its own errors are only logged.
                Log.Error("DFU update failed", exception);
                try
                {
                    Disconnect(peripheral, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex.Message);
                }
            }
            // Completed is raised for success and failure alike, and before the exception is
            // rethrown, so subscribers see the outcome even when the caller does not catch it.
            Completed.Invoke(this, new DfuCompletedEventArgs(failure));

            // Rethrowing with throw exception keeps the original exception object and its type, so
            // callers can catch DfuFailureException, BleException or OperationCanceledException
            // directly.
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Runs the blocking Update on the thread pool. If the token is already cancelled when
        /// Task.Run is called, the task ends cancelled without running Update, so Completed is not
        /// raised in that case.
        /// </summary>
        public Task UpdateAsync(IPeripheral peripheral, DfuFile file, DfuOptions options, CancellationToken cancellationToken)
        {
            return Task.Run(() => Update(peripheral, file, options, cancellationToken), cancellationToken);
        }

        #region IUpdateProvider

        /// <summary>
        /// Adapter for the untyped provider interface. The arguments are cast directly, so
        /// arguments of the wrong type throw InvalidCastException, and null values pass through as
        /// null.
        /// </summary>
        public void Update(IPeripheral dfuPeripheral, object source, object dfuOptions, CancellationToken token)
        {
            Update(dfuPeripheral, (DfuFile)source, (DfuOptions)dfuOptions, token);
        }

        #endregion

        #region DFU Commands

        /// <summary>
        /// Holds the three little-endian words of a Select reply: the largest object the device
        /// accepts, how many bytes of this type it already holds, and the CRC-32 of those bytes.
        /// </summary>
        private class SelectResponse
        {
            private readonly uint oInformationMaxSize;
            private readonly uint oInformationOffset;
            private readonly uint oInformationCrc32;

            public uint MaxSize => oInformationMaxSize;

            public uint Offset => oInformationOffset;

            public uint Crc => oInformationCrc32;

            public SelectResponse(uint maxSize, uint offset, uint crc32)
            {
                oInformationMaxSize = maxSize;
                oInformationOffset = offset;
                oInformationCrc32 = crc32;
            }
        }

        /// <summary>
        /// Tries to connect up to connectAttempts times and waits connectBackoff before each retry.
        /// Cancellation is rethrown at once without further attempts. After the last failed
        /// attempt, the original exception, often a BleException, is rethrown unchanged so the
        /// public Update can map its result.
        /// </summary>
        private void Connect(IPeripheral peripheral, CancellationToken cancellationToken)
        {
            Progress.Invoke(this, new DfuProgressEventArgs(DfuStatus.ConnectingDevice));

            int attempt = 0;
            bool success = false;
            do
            {
                ++attempt;

                // The first attempt connects at once. Only retries pay the back-off, which itself
                // ends early with OperationCanceledException when the token is cancelled.
                if (attempt <= 1)
                {
                    Log.InfoFormat("Connecting '{0}'", peripheral.Name);
                }
                else
                {
                    // Back-off delay
                    Task.Delay(connectBackoff, cancellationToken).Wait(cancellationToken);
                    Log.InfoFormat("Connecting '{0}' - Attempt #{1}", peripheral.Name, attempt);
                }

                try
                {
                    Log.Info("Connect device...");
                    // The loop exits only through success or a rethrow, and attempt rises on every
                    // pass, so it cannot run more than three times.
                    peripheral.Connect(connectTimeout, cancellationToken);
                    Log.Info("Connected");
                    success = true;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Info("Connect '" + peripheral.Name + "' failed - Exception", ex);
                    if (attempt >= connectAttempts)
                    {
                        throw;
                    }
                }
            } while (!success);
        }

        /// <summary>
        /// Does nothing when the peripheral is already disconnected. Callers in failure paths rely
        /// on this check and wrap the call because the disconnect itself may throw.
        /// </summary>
        private void Disconnect(IPeripheral peripheral, CancellationToken cancellationToken)
        {
            if (peripheral.IsConnected)
            {
                Log.Info("Disconnect device...");
                // With a cancelled token, a cancellable disconnect would abort at once, so a short
                // 1000 ms disconnect without a token is made instead.
                if (cancellationToken.IsCancellationRequested)
                {
                    // If cancellation is already requested just wait for short time and then disconnect without checking cancellation
                    peripheral.Disconnect(connectBackoff, CancellationToken.None);
                }
                else
                {
                    peripheral.Disconnect(disconnectTimeout, cancellationToken);
                }
                Log.Info("Disconnected");
            }
        }

        /// <summary>
        /// The enable argument is passed through unchanged, but the log text always says enabling.
        /// </summary>
        private void SetNotifications(ICharacteristic characteristic, bool enable, CancellationToken cancellationToken = default(CancellationToken))
        {
            Log.Info("Enable notifications...");
            characteristic.ChangeNotification(enable, enableNotificationsTimeout, cancellationToken);
            Log.Info("Notifications enabled");
        }

        private void SetIndications(ICharacteristic characteristic, bool enable, CancellationToken cancellationToken = default(CancellationToken))
        {
            Log.Info("Enable indications...");
            characteristic.ChangeIndication(enable, enableIndicationsTimeout, cancellationToken);
            Log.Info("Indications enabled");
        }

        /// <summary>
        /// Reads with up to retryCount extra attempts after failures. A read that still fails is
        /// wrapped as ReadFailed. logging controls only the debug output.
        /// </summary>
        private byte[] ReadData(ICharacteristic characteristic, bool logging = true, int retryCount = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            byte[] result = null;
            int retry = 0;
            do
            {
                if (logging)
                {
                    if (retry == 0)
                    {
                        Log.Debug("Read data... ");
                    }
                    else
                    {
                        Log.DebugFormat("Read data... Retry #{0}", retry);
                    }
                }
                try
                {
                    result = characteristic.ReadData(readWriteTimeout, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Example: retryCount 2 allows three attempts in all. The third failure finds
                    // retry equal to 2 and throws.
                    if (retry >= retryCount)
                    {
                        throw new DfuFailureException(DfuFailure.ReadFailed, ex);
                    }
                    retry++;
                }
            } while (result == null);
            if (logging)
            {
                Log.DebugFormat("Data read ({0})", BinaryString.ToString(result));
            }
            return result;
        }

        /// <summary>
        /// Writes with up to retryCount extra attempts. Cancellation propagates unwrapped, while
        /// any other error still failing after the last attempt becomes WriteFailed with the cause
        /// as inner exception. Every caller in this code passes 0, so each write is tried once.
        /// </summary>
        private void WriteData(ICharacteristic characteristic, byte[] data, WriteType writeType, bool logging = true, int retryCount = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            int retry = 0;
            bool write_status = false;
            do
            {
                if (logging)
                {
                    if (retry == 0)
                    {
                        Log.DebugFormat("Write data... ({0})", BinaryString.ToString(data));
                    }
                    else
                    {
                        Log.DebugFormat("Write data... ({0}) Retry #{1}", BinaryString.ToString(data), retry);
                    }
                }
                try
                {
                    characteristic.WriteData(data, writeType, readWriteTimeout, cancellationToken);
                    write_status = true;
                }
                catch (OperationCanceledException)
                {
                    // Let cancellation through unwrapped so that the callers'
                    // OperationCanceledException handling applies, rather than turning it into a
                    // retryable WriteFailed.
                    Log.Warn("Write cancelled");
                    throw;
                }
                catch (Exception ex)
                {
                    // WriteFailed is a DfuFailure other than Disconnected, so inside Transmit it
                    // counts toward the object retries.
                    if (retry >= retryCount)
                    {
                        throw new DfuFailureException(DfuFailure.WriteFailed, ex);
                    }

                    retry++;
                }
            } while (!write_status);
            if (logging)
            {
                Log.Debug("Data written");
            }
        }

        /// <summary>
        /// Sends the Abort opcode without waiting for a response and only logs any error, so it
        /// cannot mask the cancellation that the caller throws next. The short pause gives the
        /// write time to go out.
        /// </summary>
        private void Abort(ICharacteristic controlPoint, CancellationToken cancellationToken)
        {
            try
            {
                WriteData(controlPoint, new byte[] { (byte)OpCode.Abort }, WriteType.Acknowledged, true, 0, cancellationToken);
                Task.Delay(10).Wait();
            }
            catch (Exception ex)
            {
                Log.Info("Abort written with error: " + ex.Message);
            }
        }

        /// <summary>
        /// Issues Select for the given type and requires a 12-byte payload. A shorter or longer
        /// reply raises InvalidResponse from ExecuteCommand.
        /// </summary>
        private SelectResponse SelectObject(ICharacteristic controlPoint, ObjectType objectType, CancellationToken cancellationToken)
        {
            SelectResponse objectInformation = null;

            Log.Info("Select " + objectType.ToString() + "...");
            byte[] response = ExecuteCommand(controlPoint, OpCode.Select, new byte[] { (byte)objectType }, 12, 5000, cancellationToken);
            // Payload layout: bytes 0–3 max object size, 4–7 offset, 8–11 CRC-32, all
            // little-endian.
            objectInformation = new SelectResponse(BufferAccess.ReadUInt32LittleEndian(response, 0), BufferAccess.ReadUInt32LittleEndian(response, 4), BufferAccess.ReadUInt32LittleEndian(response, 8));
            Log.InfoFormat($"Select {objectType.ToString()} - Max Size:0x{objectInformation.MaxSize:X8} Offset:0x{objectInformation.Offset:X8} CRC32:0x{objectInformation.Crc:X8}");

            return objectInformation;
        }

        /// <summary>
        /// Asks the device to create a new object of this type with the given size, before its
        /// bytes are streamed. Success must carry an empty payload.
        /// </summary>
        private void Create(ICharacteristic controlPoint, ObjectType objectType, uint length, CancellationToken cancellationToken)
        {
            Log.Info($"Create {objectType.ToString()} with size {length}...");
            // Parameter layout: one type byte followed by the object size as a little-endian
            // 32-bit value. Example: a Data object of 4096 bytes becomes 02 00 10 00 00.
            byte[] parameters = new byte[5];
            parameters[0] = (byte)objectType;
            BufferAccess.WriteUInt32LittleEndian(length, parameters, 1);
            ExecuteCommand(controlPoint, OpCode.Create, parameters, 0, 5000, cancellationToken);
        }

        /// <summary>
        /// Sets how many packet writes the device receives before sending a receipt notification.
        /// </summary>
        private void SetReceiptNotification(ICharacteristic controlPoint, int notificationCount, CancellationToken cancellationToken)
        {
            Log.Info("Set receipt packet notification...");
            byte[] parameters = new byte[2];
            // The count is cast to 16 bits, so values above 65535 wrap, and 0 turns the receipts
            // off.
            BufferAccess.WriteUInt16LittleEndian((ushort)notificationCount, parameters, 0);
            ExecuteCommand(controlPoint, OpCode.Establish, parameters, 0, 5000, cancellationToken);
        }

        /// <summary>
        /// Commits the current object on the device. Transmit calls this only after the CRC check
        /// has passed.
        /// </summary>
        private void Execute(ICharacteristic controlPoint, CancellationToken cancellationToken)
        {
            Log.Info("Execute command...");
            ExecuteCommand(controlPoint, OpCode.Execute, null, 0, 5000, cancellationToken);
        }

        /// <summary>
        /// Returns the CRC as Item1 and the offset as Item2, although the reply carries the offset
        /// first. Callers must use that tuple order.
        /// </summary>
        private Tuple<uint, uint> GetCrc(ICharacteristic controlPoint, CancellationToken cancellationToken)
        {
            Log.Info("Get CRC...");
            byte[] response = ExecuteCommand(controlPoint, OpCode.GetCrc, null, 8, 5000, cancellationToken);
            uint offset = BufferAccess.ReadUInt32LittleEndian(response, 0);
            uint crc = BufferAccess.ReadUInt32LittleEndian(response, 4);
            Log.InfoFormat($"Get CRC response - Offset:0x{offset:X8} CRC:0x{crc:X8}");
            // Transmit reads Item2 as the offset, so swapping the order here would break its
            // polling loop and CRC comparison.
            return new Tuple<uint, uint>(crc, offset);
        }

        /// <summary>
        /// Streams one object, data[offset..offset+length), in writes of at most MaxWriteLength
        /// bytes without acknowledgement. When receipts are enabled, it waits after every N writes
        /// for the device's CRC receipt, a disconnect or cancellation. A missing receipt is
        /// MissingAcknowledged and a disconnect is Disconnected, both thrown as DfuFailureException
        /// for Transmit's retry logic.
        /// </summary>
        private void TransmitData(ICharacteristic controlPoint, ICharacteristic packet, ObjectType objectType, byte[] data, int offset, int length, DfuOptions options, DfuStatus progressStatus, CancellationToken cancellationToken)
        {
            int sentLength = 0;
            // Index 0 is a receipt, index 1 a disconnect and index 2 cancellation in the WaitAny
            // below.
            AutoResetEvent signal = new AutoResetEvent(false);
            AutoResetEvent abort = new AutoResetEvent(false);

            // The disconnect handler is attached to the peripheral that owns the control point,
            // the same one the packet writes go to.
            IPeripheral peripheral = controlPoint.Peripheral;
            // Notification handler for receiving packet notifications
            EventHandler<NotificationReceivedEventArgs> notificationHandler = (s, a) =>
             {
                 // A receipt is 11 bytes: the response opcode, the GetCrc opcode, a result byte,
                 // then the offset and the CRC as little-endian 32-bit values. Shorter or
                 // different notifications are only logged.
                 if (a.Data.Length >= 11 && a.Data[0] == (byte)OpCode.Response && a.Data[1] == (byte)OpCode.GetCrc)
                 {
                     ResponseCode result = (ResponseCode)a.Data[2];
                     if (result != ResponseCode.Success)
                     {
                         throw new DfuFailureException(DfuFailure.OperationFailed);
                     }
                     uint receiptOffset = BufferAccess.ReadUInt32LittleEndian(a.Data, 3);
                     uint receiptCrc = BufferAccess.ReadUInt32LittleEndian(a.Data, 7);
                     Log.InfoFormat($"Get CRC response - Result:{result} Offset:0x{receiptOffset:X8} CRC:0x{receiptCrc:X8}");
                     // A CRC mismatch here is only logged. The authoritative check is the GetCrc
                     // comparison in Transmit after the whole object is sent.
                     if (receiptCrc != Crc32(data, 0, offset + sentLength))
                     {
                         Log.Warn("Invalid CRC");
                     }
                     // Set only for a well-formed receipt. Since AutoResetEvent stays set until
                     // consumed, a receipt that arrives before the wait starts is not lost.
                     signal.Set();
                 }
                 else
                 {
                     Log.InfoFormat("Unexpected notification ({0})", BinaryString.ToString(a.Data));
                 }
             };

            // Handler for receiving disconnect from remote device
            EventHandler<DisconnectedEventArgs> disconnectedHandler = (s, a) => abort.Set();

            Log.Debug($"Transmit {objectType}...");
            try
            {
                controlPoint.NotificationReceived += notificationHandler;
                peripheral.Disconnected += disconnectedHandler;

                // sentLength is shared with the notification handler, which uses it to compute the
                // CRC it expects for the bytes sent so far.
                sentLength = 0;

                int rxNotificationCount = 0;
                int rxNotificationDelay = 0;
                while (sentLength < length)
                {
                    // Write data to bootloader
                    int chunkLength = Math.Min(length - sentLength, peripheral.MaxWriteLength);
                    // A fresh array per write, because the write call takes a whole array, not a
                    // slice of data.
                    byte[] chunk = new byte[chunkLength];
                    Array.Copy(data, offset + sentLength, chunk, 0, chunkLength);
                    sentLength += chunkLength;
                    // Counts writes, not bytes, to match the packet count set by
                    // SetReceiptNotification. Example: with N = 10 the wait happens after writes
                    // 10, 20 and so on.
                    rxNotificationCount++;
                    WriteData(packet, chunk, WriteType.Unacknowledged, false, 0, cancellationToken);
                    rxNotificationDelay += chunkLength;
                    // Progress carries the absolute position in the whole image and the image
                    // length. Subtracting writeDelay instead of clearing the counter keeps
                    // leftover bytes, so events stay spaced by about 200 bytes.
                    if (rxNotificationDelay >= writeDelay || sentLength >= data.Length)
                    {
                        Progress.Invoke(this, new DfuProgressEventArgs(progressStatus, offset + sentLength, data.Length));
                        rxNotificationDelay -= writeDelay;
                    }

                    // Wait on packet received notification
                    if (options.PacketReceiveNotificationCount != 0 && rxNotificationCount % options.PacketReceiveNotificationCount == 0)
                    {
                        // A receipt must arrive within responseTimeout, 2000 ms, after each Nth
                        // write. Otherwise the object fails with MissingAcknowledged and Transmit
                        // retries it.
                        int waitResult = WaitHandle.WaitAny(new WaitHandle[] { signal, abort, cancellationToken.WaitHandle }, responseTimeout);
                        if (waitResult == WaitHandle.WaitTimeout)
                        {
                            Log.Warn("Packet receipt notification not received!");
                            throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                        }
                        else if (waitResult == 1)
                        {
                            Log.Info("Disconnected");
                            throw new DfuFailureException(DfuFailure.Disconnected);
                        }
                        else if (waitResult == 2)
                        {
                            Log.Info("Operation cancelled");
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        // Clears a receipt that may have been set again between the wake-up and
                        // now.
                        signal.Reset();
                    }
                }
                Log.Info($"Transmit {objectType.ToString()} completed");
            }
            finally
            {
                // Handlers are detached in all cases, so a late notification from a failed object
                // cannot signal the next one's events.
                controlPoint.NotificationReceived -= notificationHandler;
                peripheral.Disconnected -= disconnectedHandler;
            }
        }

        /// <summary>
        /// Sends one control-point command and waits for its response. The write is the opcode byte
        /// followed by the parameters. The device is expected to answer with a notification of the
        /// form response opcode 0x60, the echoed opcode, a result code, then a payload. Success
        /// returns the payload only if its length equals resultLength, and every other result code,
        /// including extended errors, becomes a specific DfuFailureException. Timeout, disconnect
        /// and cancellation are reported separately.
        /// </summary>
        private byte[] ExecuteCommand(ICharacteristic characteristic, OpCode opCode, byte[] data, int resultLength, int timeout, CancellationToken cancellationToken)
        {
            // Captured by the handler, so only a response to this opcode completes the wait.
            // Responses to other commands are ignored.
            byte responseOpCode = (byte)opCode;
            byte[] result = null;
            ResponseCode response = ResponseCode.OperationFailed;
            AutoResetEvent commandReceiveEvent = new AutoResetEvent(false);
            AutoResetEvent commandAbortEvent = new AutoResetEvent(false);

            // Inline handler for receiving operation results
            EventHandler<NotificationReceivedEventArgs> notificationHandler = (s, a) =>
            {
                // Command
                byte[] notificationData = a.Data;
                if (notificationData == null) { return; }
                // Three bytes minimum: the response marker, the echoed opcode and the result code.
                // The rest is the payload.
                if (notificationData.Length >= 3 && notificationData[0] == (byte)OpCode.Response && notificationData[1] == responseOpCode)
                {
                    response = (ResponseCode)notificationData[2];
                    // The payload is copied out, so result holds only the bytes after the result
                    // code. A three-byte notification gives an empty payload.
                    result = new byte[notificationData.Length - 3];
                    Array.Copy(notificationData, 3, result, 0, result.Length);
                    commandReceiveEvent.Set();
                }
            };

            // Handler for receiving disconnect from remote device
            EventHandler<DisconnectedEventArgs> disconnectedHandler = (s, a) => commandAbortEvent.Set();

            try
            {
                // Subscribe to notifications
                characteristic.NotificationReceived += notificationHandler;
                // Both handlers are attached before the write, so a response or disconnect that
                // comes back immediately still sets its event.
                characteristic.Peripheral.Disconnected += disconnectedHandler;

                // Write operation selection to bootloader
                byte[] modifiedData;
                // Commands without parameters, such as Execute and GetCrc, are sent as the single
                // opcode byte.
                if (data == null)
                {
                    modifiedData = new byte[] { (byte)opCode };
                }
                else
                {
                    modifiedData = new byte[1 + data.Length];
                    modifiedData[0] = (byte)opCode;
                    Array.Copy(data, 0, modifiedData, 1, data.Length);
                }

                // The write is acknowledged and tried once. A write failure surfaces as
                // WriteFailed before any wait.
                WriteData(characteristic, modifiedData, WriteType.Acknowledged, true, 0, cancellationToken);

                // Wait until the response has been received (notification)
                int waitResult = WaitHandle.WaitAny(new WaitHandle[] { commandReceiveEvent, commandAbortEvent, cancellationToken.WaitHandle }, timeout);
                // Index 0 is the response, index 1 a disconnect and index 2 cancellation. A
                // timeout becomes MissingAcknowledged, which Transmit may retry.
                if (waitResult == WaitHandle.WaitTimeout)
                {
                    Log.Warn($"OpCode 0x{(byte)opCode:X2} not acknowledged!");
                    throw new DfuFailureException(DfuFailure.MissingAcknowledged);
                }
                else if (waitResult == 0)
                {
                    // Command was received
                }
                else if (waitResult == 1)
                {
                    Log.Info("Disconnected");
                    throw new DfuFailureException(DfuFailure.Disconnected);
                }
                else if (waitResult == 2)
                {
                    Log.Info("Operation cancelled");
                    cancellationToken.ThrowIfCancellationRequested();
                }
                else
                {
                    throw new Exception($"Unexpected wait handle '{waitResult}'");
                }

                // Only Success returns normally. Each other result code is mapped to a DfuFailure
                // so the public Update can report it without inspecting raw bytes.
                switch (response)
                {
                    case ResponseCode.Success:
                        // Example: Select expects 12 bytes and GetCrc 8. Create, Establish and
                        // Execute expect an empty payload, so any extra byte is reported as
                        // InvalidResponse.
                        if (result.Length == resultLength)
                        {
                            return result;
                        }
                        throw new DfuFailureException(DfuFailure.InvalidResponse);
                    case ResponseCode.Invalid:
                        throw new DfuFailureException(DfuFailure.InvalidResponse);
                    case ResponseCode.NotSupported:
                        throw new DfuFailureException(DfuFailure.NotSupported);
                    case ResponseCode.InvalidParameter:
                        throw new DfuFailureException(DfuFailure.InvalidParameter);
                    case ResponseCode.InsufficentResources:
                        throw new DfuFailureException(DfuFailure.InsufficentResources);
                    case ResponseCode.InvalidObject:
                        throw new DfuFailureException(DfuFailure.InvalidObject);
                    case ResponseCode.UnsupportedType:
                        throw new DfuFailureException(DfuFailure.NotSupported);
                    case ResponseCode.OperationNotPermited:
                        throw new DfuFailureException(DfuFailure.OperationNotPermited);
                    case ResponseCode.OperationFailed:
                        throw new DfuFailureException(DfuFailure.OperationFailed);
                    // For an extended error, the first payload byte carries the detailed code.
                    // Without that byte the failure is UnknownError.
                    case ResponseCode.ExtendedError:
                        if (result.Length >= 1)
                        {
                            switch ((ExtendedErrorCode)result[0])
                            {
                                case ExtendedErrorCode.NoError:
                                case ExtendedErrorCode.NotAnError:
                                    throw new DfuFailureException(DfuFailure.UnknownError);
                                case ExtendedErrorCode.InvalidErrorCode:
                                    throw new DfuFailureException(DfuFailure.InvalidParameter);
                                case ExtendedErrorCode.OperationNotSupported:
                                    throw new DfuFailureException(DfuFailure.NotSupported);
                                case ExtendedErrorCode.InvalidInitParamsData:
                                    throw new DfuFailureException(DfuFailure.InvalidInitCommand);
                                case ExtendedErrorCode.FirmwareVersionFailure:
                                    throw new DfuFailureException(DfuFailure.FirmwareVersionFailure);
                                case ExtendedErrorCode.HardwareVersionFailure:
                                    throw new DfuFailureException(DfuFailure.HardwareVersionFailure);
                                case ExtendedErrorCode.SoftdeviceVersionFailure:
                                    throw new DfuFailureException(DfuFailure.SoftdeviceVersionFailure);
                                case ExtendedErrorCode.SignatureMissing:
                                    throw new DfuFailureException(DfuFailure.SignatureMissing);
                                case ExtendedErrorCode.WrongHashType:
                                    throw new DfuFailureException(DfuFailure.WrongHashType);
                                case ExtendedErrorCode.HashFailed:
                                    throw new DfuFailureException(DfuFailure.HashFailed);
                                case ExtendedErrorCode.WrongSignatureType:
                                    throw new DfuFailureException(DfuFailure.WrongSignatureType);
                                case ExtendedErrorCode.VerificationFailed:
                                    throw new DfuFailureException(DfuFailure.VerificationFailed);
                                case ExtendedErrorCode.InsufficientSpace:
                                    throw new DfuFailureException(DfuFailure.InsufficentSpace);
                                default:
                                    throw new DfuFailureException(DfuFailure.UnknownError);
                            }
                        }
                        throw new DfuFailureException(DfuFailure.UnknownError);
                    default:
                        throw new DfuFailureException(DfuFailure.UnknownError);
                }
            }
            finally
            {
                // Unsubscribe to notifications
                characteristic.NotificationReceived -= notificationHandler;
                characteristic.Peripheral.Disconnected -= disconnectedHandler;
            }
        }

        /// <summary>
        /// Control-point opcodes as sent in the first byte of each write. Response is the marker in
        /// the first byte of every response notification, followed by the opcode being answered.
        /// </summary>
        private enum OpCode : byte
        {
            Create = 0x01,
            Establish = 0x02,
            GetCrc = 0x03,
            Execute = 0x04,
            Select = 0x06,
            Abort = 0x0c,
            Response = 0x60
        }

        /// <summary>
        /// Result codes read from the third byte of a response notification. The value 0x06 is not
        /// listed, so it falls to UnknownError.
        /// </summary>
        private enum ResponseCode
        {
            Invalid = 0x00,
            Success = 0x01,
            NotSupported = 0x02,
            InvalidParameter = 0x03,
            InsufficentResources = 0x04,
            InvalidObject = 0x05,
            UnsupportedType = 0x07,
            OperationNotPermited = 0x08,
            OperationFailed = 0x0A,
            ExtendedError = 0x0B
        }

        /// <summary>
        /// Detailed codes read from the first payload byte when the result code is ExtendedError.
        /// Codes outside this list are reported as UnknownError.
        /// </summary>
        private enum ExtendedErrorCode : byte
        {
            NoError = 0x00,
            NotAnError = 0x01,
            InvalidErrorCode = 0x02,
            OperationNotSupported = 0x03,
            InvalidInitParamsData = 0x04,
            FirmwareVersionFailure = 0x05,
            HardwareVersionFailure = 0x06,
            SoftdeviceVersionFailure = 0x07,
            SignatureMissing = 0x08,
            WrongHashType = 0x09,
            HashFailed = 0x0A,
            WrongSignatureType = 0x0B,
            VerificationFailed = 0x0C,
            InsufficientSpace = 0x0D
        }

        #endregion
    }
}
