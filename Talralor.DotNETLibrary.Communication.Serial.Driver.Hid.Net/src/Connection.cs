/*
 * Wraps one Windows HID device as a byte-stream connection with receive, transmit and closed
 * events. Construction only records the device id, VID/PID and name. Open enumerates devices,
 * picks the one whose device id matches, and starts a listener that watches for disconnection. It
 * then initializes the device and starts a background thread that reads reports and raises
 * DataReceived. TransmitData splits outgoing bytes into length-prefixed reports. CloseInternal is
 * the shared teardown for Close, reopening, Dispose, a failed open and a detected disconnect, and
 * it stops the thread, then the listener, then the device.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Talralor.DotNETLibrary.Log;
    using Talralor.DotNETLibrary.Utility;

    using Device.Net;

    using global::Hid.Net;
    using global::Hid.Net.Windows;

    /// <summary>
    /// Provides access to HID devices.
    /// </summary>
    public class Connection : IConnection
    {
        internal const int DefaultPropagationDelay = 0;

        /// <summary>
        /// The only key OpenInternal uses to pick a device among the enumerated definitions (see
        /// DeviceMatches); it is also the ToString fallback when the name is blank.
        /// </summary>
        private readonly string deviceId;

        /// <summary>
        /// Together with productId, narrows the factory's enumeration in OpenInternal; the final
        /// choice is still made by device id.
        /// </summary>
        private readonly uint? vendorId;

        private readonly uint? productId;

        /// <summary>
        /// Appended to the logger name and returned by ToString; a null or whitespace name falls
        /// back to deviceId.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Created anew on each open and cleared by CloseInternal.
        /// </summary>
        private IDeviceFactory deviceFactory;

        /// <summary>
        /// Polls for disconnection at ConnectionLostDetectionInterval; it is created in
        /// OpenInternal and unsubscribed, stopped and disposed in CloseInternal.
        /// </summary>
        private IDeviceListener deviceListener;

        /// <summary>
        /// The device of the current opening, or null while closed; Receive keeps its own
        /// reference, so clearing this field does not affect a running read loop.
        /// </summary>
        private IHidDevice hidDevice;

        /// <summary>
        /// Receive thread.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Cancellation token of the receive thread.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Flag indicating if this object is disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Event handler for event <see cref="DataReceived"/>.
        /// </summary>
        private EventHandler<DataReceivedEventArgs> dataReceived = (object sender, DataReceivedEventArgs e) => { };

        /// <summary>
        /// Event handler for event <see cref="DataTransmitted"/>.
        /// </summary>
        private EventHandler<DataTransmittedEventArgs> dataTransmitted;

        /// <summary>
        /// Starts with an empty handler so it is never null when passed to
        /// EventHelper.TriggerEvent.
        /// </summary>
        private EventHandler<EventArgs> closed = (object sender, EventArgs e) => { };

        private int propagationDelay;

        /// <summary>
        /// One logger per instance, released in Dispose.
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// Set true only after every step of OpenInternal succeeds; CloseInternal resets it even if
        /// teardown throws.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Milliseconds handed to the DeviceListener when opening, so a change takes effect on the
        /// next Open only.
        /// </summary>
        private int connectionLostDetectionInterval = 100;

        /// <inheritdoc />
        public event EventHandler<DataReceivedEventArgs> DataReceived
        {
            // Lock-free subscribe: build the combined delegate from the value read, publish it
            // only if the field still holds that value, and otherwise retry with whatever another
            // thread stored. The initial empty handler is never removable by callers, so the field
            // stays non-null and Receive can invoke it directly.
            add
            {
                EventHandler<DataReceivedEventArgs> startValue, lastValue;
                startValue = this.dataReceived;
                do
                {
                    lastValue = startValue;

                    EventHandler<DataReceivedEventArgs> newValue = (EventHandler<DataReceivedEventArgs>)Delegate.Combine(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.dataReceived, newValue, lastValue);
                }
                while (startValue != lastValue);
            }

            // Same compare-and-swap retry as add, using Delegate.Remove.
            remove
            {
                EventHandler<DataReceivedEventArgs> startValue, lastValue;
                startValue = this.dataReceived;
                do
                {
                    lastValue = startValue;

                    EventHandler<DataReceivedEventArgs> newValue = (EventHandler<DataReceivedEventArgs>)Delegate.Remove(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.dataReceived, newValue, lastValue);
                }
                while (startValue != lastValue);
            }
        }

        /// <inheritdoc />
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted
        {
            // Same loop as DataReceived; this field starts null, so TransmitData invokes it with a
            // null check.
            add
            {
                EventHandler<DataTransmittedEventArgs> startValue, lastValue;
                startValue = this.dataTransmitted;
                do
                {
                    lastValue = startValue;

                    EventHandler<DataTransmittedEventArgs> newValue = (EventHandler<DataTransmittedEventArgs>)Delegate.Combine(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.dataTransmitted, newValue, lastValue);
                }
                while (startValue != lastValue);
            }

            remove
            {
                EventHandler<DataTransmittedEventArgs> startValue, lastValue;
                startValue = this.dataTransmitted;
                do
                {
                    lastValue = startValue;

                    EventHandler<DataTransmittedEventArgs> newValue = (EventHandler<DataTransmittedEventArgs>)Delegate.Remove(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.dataTransmitted, newValue, lastValue);
                }
                while (startValue != lastValue);
            }
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> Closed
        {
            // Same compare-and-swap loop as the other events.
            add
            {
                EventHandler<EventArgs> startValue, lastValue;
                startValue = this.closed;
                do
                {
                    lastValue = startValue;

                    EventHandler<EventArgs> newValue = (EventHandler<EventArgs>)Delegate.Combine(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.closed, newValue, lastValue);
                }
                while (startValue != lastValue);
            }

            remove
            {
                EventHandler<EventArgs> startValue, lastValue;
                startValue = this.closed;
                do
                {
                    lastValue = startValue;

                    EventHandler<EventArgs> newValue = (EventHandler<EventArgs>)Delegate.Remove(lastValue, value);
                    startValue = Interlocked.CompareExchange(ref this.closed, newValue, lastValue);
                }
                while (startValue != lastValue);
            }
        }

        /// <summary>
        /// The connection is known as in ToString: by its name, else by its device ID.
        /// </summary>
        public string InstanceName
        {
            get
            {
                return this.ToString();
            }
        }

        /// <inheritdoc/>
        public int TransmitTimeout
        {
            // Always 0, and the setter throws NotSupportedException; each report write in
            // TransmitData simply blocks until it completes.
            get
            {
                return 0;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lets this connection wait the specified time after transmitting.
        /// </summary>
        public int PropagationDelay
        {
            get
            {
                return this.propagationDelay;
            }

            set
            {
                this.propagationDelay = value;
            }
        }

        /// <inheritdoc/>
        public ILog Log
        {
            get
            {
                return this.log;
            }
        }

        /// <inheritdoc/>
        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }

            private set
            {
                this.isOpen = value;
            }
        }

        /// <summary>
        ///  This property specifies if there is an event if no response is recognized at the
        ///  device. The time setting in ms.
        /// </summary>
        public int ConnectionLostDetectionInterval
        {
            get
            {
                return this.connectionLostDetectionInterval;
            }

            set
            {
                this.connectionLostDetectionInterval = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        /// <param name="interfaceHid">Interface description.</param>
        public Connection(InterfaceHid interfaceHid)
            : this(interfaceHid.DeviceDefinition)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        /// <param name="vendorId">Vendor ID.</param>
        /// <param name="productId">Product ID.</param>
        public Connection(int vendorId, int productId)
            : this(Connection.FindDevice(vendorId, productId))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        /// <param name="deviceDefinition">Device definition.</param>
        public Connection(ConnectedDeviceDefinition deviceDefinition)
            : this(
                deviceDefinition.DeviceId,
                deviceDefinition.VendorId,
                deviceDefinition.ProductId,
                GetSerialAsText(deviceDefinition))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        /// <param name="deviceId">Device definition.</param>
        /// <param name="vendorId">Vendor ID.</param>
        /// <param name="productId">Product ID.</param>
        /// <param name="name">Optional name.</param>
        public Connection(string deviceId, uint? vendorId, uint? productId, string name = null)
        {
            // Only stores settings; the device is not touched until Open.
            this.PropagationDelay = 0;
            this.deviceId = deviceId;
            this.vendorId = vendorId;
            this.productId = productId;
            this.name = name;

            // With name "Sensor" the logger is
            // "Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net.Connection[Sensor]";
            // without a name, just the class full name.
            if (string.IsNullOrWhiteSpace(this.name))
            {
                this.log = LogManager.GetLogger(typeof(Connection).FullName);
            }
            else
            {
                this.log = LogManager.GetLogger(typeof(Connection).FullName + "[" + this.name + "]");
            }
        }

        /// <summary>
        /// Receive thread.
        /// </summary>
        private void Receive()
        {
            // Ends on cancellation silently or on any other exception with a warning; either way
            // IsOpen and the Closed event are left to the device listener and CloseInternal.
            try
            {
                // The device and token of the opening that started this thread.
                IHidDevice device = this.hidDevice;
                // Captured once so the loop keeps working on this opening even after CloseInternal
                // nulls the fields; the token is what interrupts a pending read.
                CancellationToken token = this.cts.Token;
                do
                {
                    // Receive report.
                    TransferResult result = device.ReadAsync(token).GetAwaiter().GetResult();
                    // Checked after each read so a report completing during cancellation is not
                    // delivered.
                    token.ThrowIfCancellationRequested();

                    // Received report layout: byte 0 is the report id, byte 1 the payload length,
                    // and the payload starts at index 2; e.g. {0x00, 0x03, a, b, c, …} yields a,
                    // b, c.
                    byte reportID = result.Data[0];
                    byte dataLength = result.Data[1];

                    // Log.
                    if (this.Log.Level >= LogLevel.VERBOSE)
                    {
                        // Hex dump is built only at VERBOSE level or above.
                        this.Log.Debug("RX: " + BinaryString.ToString(result.Data, 2, dataLength));
                    }

                    // Trigger event.
                    this.dataReceived(this, new DataReceivedEventArgs(result.Data, 2, dataLength));
                }
                while (true);
            }
            catch (OperationCanceledException)
            {
                // Ignore.
            }
            catch (Exception ex)
            {
                this.Log.Warn("Receive thread terminated unexpected", ex);
            }
        }

        /// <summary>
        /// Find a device with defined USB VID and PID.
        /// </summary>
        /// <param name="vendorId">Vendor ID.</param>
        /// <param name="productId">Product ID.</param>
        /// <returns>Device.Net device definition.</returns>
        public static ConnectedDeviceDefinition FindDevice(int vendorId, int productId)
        {
            // Blocks on the asynchronous enumeration of HID devices that match the VID/PID filter.
            ConnectedDeviceDefinition[] deviceDefinitions = new FilterDeviceDefinition((uint)vendorId, (uint)productId).CreateWindowsHidDeviceFactory().GetConnectedDeviceDefinitionsAsync().GetAwaiter().GetResult().ToArray();
            // The message shows the ids as four hex digits, e.g. vendorId 4660 gives "VID 0x1234".
            if (!deviceDefinitions.Any())
            {
                throw new Exception(string.Format("Device not found with VID 0x{0:X4} / PID 0x{1:X4}", vendorId, productId));
            }

            // If several devices match, the first in enumeration order is used.
            return deviceDefinitions.FirstOrDefault();
        }

        /// <inheritdoc />
        public void Open()
        {
            // The dispose check happens before taking the lock.
            this.EnsureNoDisposal();
            lock (this)
            {
                // Opening an open connection closes it first, so the result is a fresh device,
                // listener and receive thread.
                if (this.IsOpen)
                {
                    this.CloseInternal();
                }

                this.OpenInternal();
            }
        }

        /// <inheritdoc />
        public void Close()
        {
            this.EnsureNoDisposal();
            lock (this)
            {
                this.CloseInternal();
            }
        }

        /// <inheritdoc/>
        public void TransmitData(byte[] buffer, int offset, int count)
        {
            this.EnsureNoDisposal();

            // Checked without the lock used by Open and Close.
            if (!this.IsOpen)
            {
                throw new ConnectionClosedException("Transmit data not possible over closed connection.");
            }

            if (this.Log.Level >= LogLevel.VERBOSE)
            {
                this.Log.Debug("TX: " + BinaryString.ToString(buffer, offset, count));
            }

            // Keep the original range for the DataTransmitted event, because the loop consumes
            // offset and count.
            int transmitOffset = offset;
            int transmitCount = count;

            while (count > 0)
            {
                // A fresh report buffer sized to the device's write buffer size is allocated for
                // each report.
                byte[] data = new byte[this.hidDevice.ConnectedDeviceDefinition.WriteBufferSize.Value];
                // Payload per report is the buffer size minus two; with a 64-byte buffer and count
                // 100 the loop sends 62 then 38 bytes, with data[0] holding the length, the
                // payload from index 1 and the rest zero.
                int sendLength = Math.Min(data.Length - 2, count);
                data[0] = (byte)sendLength;

                // Copy buffer to report array.
                Array.Copy(buffer, offset, data, 1, sendLength);

                // Write report.
                this.hidDevice.WriteReportAsync(data, 0).GetAwaiter().GetResult();

                // A count of 0 sends no report but still raises DataTransmitted below.
                count -= sendLength;
                offset += sendLength;
            }

            // Raised once for the whole buffer after every report has been written; an exception
            // from a write skips it.
            this.dataTransmitted?.Invoke(this, new DataTransmittedEventArgs(buffer, transmitOffset, transmitCount));
        }

        /// <summary>
        /// Throws if this object is disposed.
        /// </summary>
        private void EnsureNoDisposal()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("Connection");
            }
        }

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose()
        {
            // The flag is set under the lock so concurrent Dispose calls tear down only once; the
            // teardown itself runs outside the lock.
            lock (this)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;
            }

            if (this.IsOpen)
            {
                this.CloseInternal();
            }

            // The logger is disposed after CloseInternal so close messages can still be written.
            this.Log.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Connection"/> class.
        /// </summary>
        ~Connection()
        {
            // Falls back to the full Dispose path, including closing the device, when the object
            // was never disposed.
            if (!this.isDisposed)
            {
                this.Dispose();
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(this.name))
            {
                return this.name;
            }

            return this.deviceId;
        }

        #endregion // IDisposable

        /// <summary>
        /// Returns null when no enumerated definition has this connection's device id.
        /// </summary>
        private ConnectedDeviceDefinition FindDevice(IDeviceFactory deviceFactory)
        {
            IEnumerable<ConnectedDeviceDefinition> deviceDefinitions = deviceFactory.GetConnectedDeviceDefinitionsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            return deviceDefinitions
                .FirstOrDefault(this.DeviceMatches);
        }

        private void OpenInternal()
        {
            try
            {
                // Open.
                this.deviceFactory = new FilterDeviceDefinition(this.vendorId, this.productId).CreateWindowsHidDeviceFactory();
                // A null result is turned into an exception so the catch below can clean up and
                // rethrow.
                ConnectedDeviceDefinition deviceDefinition = this.FindDevice(this.deviceFactory);
                if (deviceDefinition == null)
                {
                    throw new Exception("Device not found.");
                }

                // Information.
                string manufacturer = deviceDefinition.Manufacturer;
                // Device details are logged at Info level on every open.
                this.Log.Info("Manufacturer: " + manufacturer);
                string serial = deviceDefinition.SerialNumber;
                this.Log.Info("Serial: 0x" + serial);
                string product = deviceDefinition.ProductName;
                this.Log.Info("Product: " + product);

                // A device listener detects a device that is still opened but no longer
                // available and raises a disconnect event.
                this.deviceListener = new DeviceListener(
                    this.deviceFactory,
                    this.ConnectionLostDetectionInterval);
                // Subscribed before Start so a disconnect reported by the listener is handled from
                // the beginning.
                this.deviceListener.DeviceDisconnected += this.DeviceListener_DeviceDisconnected;
                this.deviceListener.Start();

                // Get device.
                this.hidDevice = (IHidDevice)this.deviceListener.GetDeviceAsync(deviceDefinition).ConfigureAwait(false).GetAwaiter().GetResult();
                // Initialization has to finish before the receive thread starts reading.
                this.hidDevice.InitializeAsync().GetAwaiter().GetResult();

                // Create receive thread.
                this.cts = new CancellationTokenSource();
                // A background thread does not keep the process alive, and below-normal priority
                // keeps reading from competing with callers.
                this.thread = new Thread(this.Receive)
                {
                    Priority = ThreadPriority.BelowNormal,
                    IsBackground = true,
                };
                this.thread.Start();

                // Opened.
                this.IsOpen = true;
                // IsOpen becomes true only after the thread is running.
                this.Log.Info("Opened HID connection '" + this.ToString() + "'");
            }
            catch (Exception ex)
            {
                // Any failing step logs, tears down whatever was already created, and rethrows the
                // original exception.
                this.Log.Warn("Open HID connection '" + this.ToString() + "' failed", ex);
                this.CloseInternal();
                throw;
            }
        }

        /// <summary>
        /// Teardown order matters: the read loop is cancelled before the listener and device are
        /// released, and every field is nulled so a later Open starts clean.
        /// </summary>
        private void CloseInternal()
        {
            try
            {
                if (this.thread != null)
                {
                    this.cts.Cancel();
                    // Waits at most 100 ms; the thread may still be finishing after this returns.
                    this.thread.Join(100);
                    this.cts.Dispose();
                    this.cts = null;
                    this.thread = null;
                }

                if (this.deviceListener != null)
                {
                    // Unsubscribed before stopping so no disconnect event re-enters during
                    // teardown.
                    this.deviceListener.DeviceDisconnected -= this.DeviceListener_DeviceDisconnected;
                    this.deviceListener.Stop();
                    this.deviceListener.Dispose();
                    this.deviceListener = null;
                }

                this.hidDevice?.Close();
                this.hidDevice?.Dispose();
                this.hidDevice = null;
                this.deviceFactory = null;

                // Only logs when something was open, so cleanup after a failed open stays quiet.
                if (this.IsOpen)
                {
                    this.Log.Info("HID connection closed");
                }
            }
            catch (Exception ex)
            {
                // Teardown errors are logged and swallowed so callers such as Dispose and Open
                // still complete.
                this.Log.Warn("Close HID connection failed", ex);
            }

            this.IsOpen = false;
        }

        private void DeviceListener_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // Serialized with Open and Close through the same lock.
            lock (this)
            {
                // Check if the device is the one currently used.
                if (e.Device.DeviceId == (this.hidDevice as IDevice)?.DeviceId)
                {
                    // Teardown happens before Closed is raised, and subscribers run while the lock
                    // is still held.
                    this.CloseInternal();
                    EventHelper.TriggerEvent(this.closed, this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Builds the default connection name, e.g. VID 4660, PID 22136, serial "A1" gives
        /// "VID:0x1234 PID:0x5678 Serial:A1"; null if reading a property throws.
        /// </summary>
        private static string GetSerialAsText(ConnectedDeviceDefinition deviceDefinition)
        {
            try
            {
                return $"VID:0x{deviceDefinition.VendorId:X4} PID:0x{deviceDefinition.ProductId:X4} Serial:{deviceDefinition.SerialNumber}";
            }
            catch (Exception)
            {
                // For instance: If the device is HID but is not a compatible device
                // the "SerialNumber" property cannot be read.
            }

            return null;
        }

        /// <summary>
        /// Exact string equality on the device id.
        /// </summary>
        private bool DeviceMatches(ConnectedDeviceDefinition deviceDefinition)
        {
            return deviceDefinition.DeviceId == this.deviceId;
        }
    }
}
