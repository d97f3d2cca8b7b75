/*
 * Wraps a System.IO.Ports.SerialPort for one port whose settings are fixed at construction. It
 * exposes opening and closing, buffer discards, break and RTS/DTR control and transmission, and
 * turns the port's own events into DataReceived, ErrorDetected and BreakDetected. Open applies the
 * stored settings each time, closing first if the port is already open, and the line, buffer and
 * transmit methods throw through EnsureOpen unless a successful Open came first. Those methods,
 * Open and Close check the disposed flag and then serialize on the instance lock. Received bytes
 * are read inside the lock and handed to subscribers outside it, and written bytes are echoed
 * through DataTransmitted only after a successful write.
 */
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using System;
using System.IO.Ports;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Comport
{
    public sealed class Connection : IComportConnection
    {
        internal const int DefaultValue = 0;

        /// <summary>
        /// These events start with an empty handler, and outside code can only add or remove its
        /// own handlers, so they are never null and can be raised without a null check;
        /// DataTransmitted has no such handler and is checked before raising.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived = delegate { };
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        public event EventHandler<EventArgs> Closed = delegate { };
        public event EventHandler BreakDetected = delegate { };
        public event EventHandler ErrorDetected = delegate { };

        /// <summary>
        /// Reports the write timeout that OpenInternal sets to 100 ms; the value cannot be changed
        /// through this property because the setter always throws.
        /// </summary>
        public int TransmitTimeout
        {
            get
            {
                lock (serialPort)
                    return serialPort.WriteTimeout;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int PropagationDelay
        {
            get { return propagationDelay; }
            set { propagationDelay = value; }
        }

        public ILog Log
        {
            get { return log; }
        }

        /// <summary>
        /// Monitor locks are reentrant, so methods already holding lock(this) can read this
        /// property without blocking themselves.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (this)
                    return serialPort != null && serialPort.IsOpen;
            }
        }

        public string PortName
        {
            get
            {
                return portName;
            }
        }

        /// <summary>
        /// The connection is known by its port name, as in its logger name and ToString.
        /// </summary>
        public string InstanceName
        {
            get
            {
                return portName;
            }
        }

        public int Baudrate
        {
            get
            {
                return baudrate;
            }
        }

        public int Databits
        {
            get
            {
                return databits;
            }
        }

        public StopBits Stopbits
        {
            get
            {
                return stopbits;
            }
        }

        public Parity Parity
        {
            get
            {
                return parity;
            }
        }

        public Handshake Handshake
        {
            get
            {
                return handshake;
            }
        }

        public ConnectionOptions Options
        {
            get
            {
                return options;
            }
        }

        private readonly SerialPort serialPort;

        private int propagationDelay;
        private readonly ILog log;
        private readonly string portName;
        private readonly int baudrate;
        private readonly int databits;
        private readonly StopBits stopbits;
        private readonly Parity parity;
        private readonly Handshake handshake;
        private readonly ConnectionOptions options;

        public Connection(InterfaceComport interfaceComport, int baudrate, int databits, StopBits stopbits, Parity parity, Handshake handshake = Handshake.None, ConnectionOptions options = ConnectionOptions.ForceBaudrateChangeAfterOpen)
            : this(interfaceComport.Port, baudrate, databits, stopbits, parity, handshake, options)
        {
        }

        /// <summary>
        /// The port name and settings are only stored here; nothing touches the hardware until Open
        /// applies them in OpenInternal.
        /// </summary>
        public Connection(string portName, int baudrate, int databits, StopBits stopbits, Parity parity, Handshake handshake = Handshake.None, ConnectionOptions options = ConnectionOptions.ForceBaudrateChangeAfterOpen)
        {
            log = Talralor.DotNETLibrary.Log.LogManager.GetLogger("Talralor.DotNETLibrary.Communication.Serial.Driver.Serial.Connection[" + portName + "]");

            PropagationDelay = 0;
            this.portName = portName;
            this.baudrate = baudrate;
            this.databits = databits;
            this.stopbits = stopbits;
            this.parity = parity;
            this.handshake = handshake;
            this.options = options;
            // The port name is assigned before this line, so the PortName property already returns
            // the constructor argument when it is copied into the port.
            serialPort = new SerialPort
            {
                PortName = PortName
            };
        }

        /// <summary>
        /// Calling Open on an open connection closes it and reopens it with the stored settings, so
        /// it can be used to reset the port.
        /// </summary>
        public void Open()
        {
            ThrowIfDisposed();

            lock (this)
            {
                if (IsOpen)
                    CloseInternal();

                OpenInternal();
            }
        }

        public void Close()
        {
            ThrowIfDisposed();

            lock (this)
                CloseInternal();
        }

        public void DiscardInputBuffer()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.DiscardInBuffer();
            }
        }

        public void DiscardOutputBuffer()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.DiscardOutBuffer();
            }
        }

        public void SetBreak()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.BreakState = true;
            }
        }

        public void ClearBreak()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.BreakState = false;
            }
        }

        public void SetRts()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.RtsEnable = true;
            }
        }

        public void ClearRts()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.RtsEnable = false;
            }
        }

        public void SetDtr()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.DtrEnable = true;
            }
        }

        public void ClearDtr()
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();
                serialPort.DtrEnable = false;
            }
        }

        /// <summary>
        /// Runs under lock(this) from Open, and the settings have to be assigned before
        /// serialPort.Open.
        /// </summary>
        private void OpenInternal()
        {
            try
            {
                serialPort.DataBits = Databits;
                serialPort.StopBits = Stopbits;
                serialPort.Parity = Parity;
                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
                serialPort.Handshake = Handshake;
                // A write that cannot finish within 100 ms throws TimeoutException from
                // serialPort.Write, which TransmitData logs and rethrows.
                serialPort.WriteTimeout = 100;
                serialPort.ReadTimeout = 0;

                // Force change of baudrate not to get same as current
                if ((Options & ConnectionOptions.ForceBaudrateChangeAfterOpen) != 0)
                    serialPort.BaudRate = Baudrate == 9600 ? 19200 : 9600;
                else
                    serialPort.BaudRate = Baudrate;

                serialPort.Open();

                // Set correct baudrate after open
                if ((Options & ConnectionOptions.ForceBaudrateChangeAfterOpen) != 0)
                    serialPort.BaudRate = Baudrate;

                // The input buffer is emptied before DataReceived is attached, so bytes that
                // arrived before the open are not passed to subscribers.
                serialPort.DiscardInBuffer();
                serialPort.DataReceived += SerialPort_DataReceived;
                serialPort.ErrorReceived += SerialPort_ErrorReceived;
                serialPort.PinChanged += SerialPort_PinChanged;

                Log.InfoFormat("Open {0} (Baudrate: {1} Parity:{2} Stopbits:{3} Handshake:{4})", PortName, Baudrate, Parity, Stopbits, Handshake);
            }
            catch (Exception ex)
            {
                // Close detaches any handlers that were already attached and closes the port if it
                // did open, then the original exception is rethrown to the caller.
                Log.Warn("Open " + PortName + " failed", ex);
                Close();
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the port is not open, so it is safe to repeat, and a failing close is
        /// logged instead of thrown.
        /// </summary>
        private void CloseInternal()
        {
            if (IsOpen)
            {
                try
                {
                    // The handlers are detached before the close, so no event from this port
                    // reaches subscribers once it is closed.
                    serialPort.DataReceived -= SerialPort_DataReceived;
                    serialPort.ErrorReceived -= SerialPort_ErrorReceived;
                    serialPort.PinChanged -= SerialPort_PinChanged;

                    serialPort.Close();

                    Log.Info("Close COM");
                }
                catch (Exception ex)
                {
                    Log.Warn("Close COM failed", ex);
                }
            }
        }

        /// <summary>
        /// Uses the port's own IsOpen rather than the locking property, because callers already
        /// hold the lock.
        /// </summary>
        private void EnsureOpen()
        {
            if (serialPort == null || !serialPort.IsOpen)
                throw new ConnectionClosedException("You must be connected to the serial port before performing this operation.");
        }

        public void TransmitData(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();

            lock (this)
            {
                EnsureOpen();

                // The byte dump is built only when this level check passes, so quieter log levels
                // do not pay for formatting each buffer.
                if (Log.Level >= LogLevel.Debug)
                    Log.Debug("TX: " + BinaryString.ToString(buffer, offset, count));

                try
                {
                    serialPort.Write(buffer, offset, count);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Exception when transmitting data: {0}", ex));
                    throw;
                }
            }

            // This runs after the lock is released and only when Write did not throw, so
            // subscribers see only data that was accepted and do not block other threads while
            // they run.
            if (DataTransmitted != null)
                DataTransmitted.TriggerEvent(this, new DataTransmittedEventArgs(buffer, offset, count));
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private bool disposed;

        /// <summary>
        /// The flag is set under the lock, so only the first call, from any thread or from the
        /// finalizer, goes on to close the port and dispose the logger.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (disposed)
                    return;

                disposed = true;
            }

            if (IsOpen)
                CloseInternal();
            ((IDisposable)Log).Dispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalization closes a port that was never disposed; Dispose suppresses this once it has
        /// run.
        /// </summary>
        ~Connection()
        {
            if (!disposed)
                Dispose();
        }

        public override string ToString()
        {
            // A null port name gives an empty string rather than null.
            return PortName ?? "";
        }

        /// <summary>
        /// Raised by SerialPort on its own thread, so the read is done under lock(this) to avoid
        /// overlapping with Open, Close or a transmit on another thread.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int length;
                byte[] readBuffer;
                int bytesRead;

                lock (this)
                {
                    // Reads only the byte count that is already buffered, so Read returns without
                    // waiting. If the count is zero, subscribers get an empty buffer with a count
                    // of 0.
                    length = serialPort.BytesToRead;
                    readBuffer = new byte[length];
                    bytesRead = serialPort.Read(readBuffer, 0, length);
                }

                if (Log.Level >= LogLevel.Debug)
                    Log.Debug("RX: " + BinaryString.ToString(readBuffer, 0, bytesRead));

                // A fresh array is created for each read, so subscribers may keep it. Exceptions
                // thrown by subscribers are caught and logged below and never reach the SerialPort
                // thread.
                DataReceived.TriggerEvent(this, new DataReceivedEventArgs(readBuffer, 0, bytesRead));
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to read serial data", ex);
            }
        }

        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // The kind of serial error is not passed on; subscribers only learn that an error
            // occurred.
            ErrorDetected.TriggerEvent(this);
        }

        private void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Only break signals are forwarded, and other pin changes such as CTS or DSR are
            // ignored.
            if (e.EventType == SerialPinChange.Break)
                BreakDetected.TriggerEvent(this);
        }
    }
}
