using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using Microsoft.Win32.SafeHandles;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Comport
{
    /// <summary>
    /// Native implementation of IConnection using Win32 API.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public sealed class ConnectionNative : IComportConnection
    {
        private Thread _commThread;
        private CancellationTokenSource _cancellationTokenSource;
        private SafeFileHandle _fileHandle;
        private bool _isDisposed;

        // ReSharper disable UnusedField.Local
        // ReSharper disable MemberCanBePrivate.Local
        private const int PURGE_TXABORT = 0x0001;
        private const int PURGE_RXABORT = 0x0002;
        private const int PURGE_TXCLEAR = 0x0004;
        private const int PURGE_RXCLEAR = 0x0008;
        private const uint EVENTFLAG_BREAK = 0x0040;
        private const uint EVENTFLAG_CTS = 0x0008;
        private const uint EVENTFLAG_DSR = 0x0010;
        private const uint EVENTFLAG_ERR = 0x0080;
        private const uint EVENTFLAG_RING = 0x0100;
        private const uint EVENTFLAG_RLSD = 0x0020;
        private const uint EVENTFLAG_RXCHAR = 0x0001;
        private const uint EVENTFLAG_RXFLAG = 0x0002;
        private const uint EVENTFLAG_TXEMPTY = 0x0004;
        private const int FILE_FLAG_OVERLAPPED = 0x40000000;
        private const int ERROR_IO_PENDING = 997;

        private readonly ILog _log;
        private readonly string _portName;
        private readonly int _baudrate;
        private readonly int _databits;
        private readonly StopBits _stopbits;
        private readonly Parity _parity;
        private readonly Handshake _handshake;
        private readonly ThreadPriority _threadPriority;

        private struct DCB
        {
            public int length;
            public uint BaudRate;
            public uint fBitFields;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public sbyte XonChar;
            public sbyte XoffChar;
            public sbyte ErrorChar;
            public sbyte EofChar;
            public sbyte EvtChar;
            public ushort wReserved1;
        }

        private struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        /// <summary>
        /// CreateFile(): Is used to open an existing object with a specified amount of access or create a new file or directory.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dwAccess"></param>
        /// <param name="dwShare"></param>
        /// <param name="secuity_attr"></param>
        /// <param name="creation"></param>
        /// <param name="flags"></param>
        /// <param name="template_file"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName,
            [MarshalAs(UnmanagedType.U4)] FileAccess dwAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare dwShare,
            IntPtr secuity_attr,
            [MarshalAs(UnmanagedType.U4)] FileMode creation,
            int flags, IntPtr template_file);

        /// <summary>
        /// CloseHandle(): Closes an open object handle.
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(SafeFileHandle hObject);

        /// <summary>
        /// GetCommState: Gets the current control setting for a specified communications device.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpDCB"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetCommState(SafeFileHandle hFile,
            ref DCB lpDCB);

        /// <summary>
        /// SetCommState(): Configures a communications device according to the specifications 
        /// in a device-control block (a DCB structure). The function reinitializes all hardware 
        /// and control settings, but it does not empty output or input queues.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpDCB"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommState(SafeFileHandle hFile,
            [In] ref DCB lpDCB);

        /// <summary>
        /// SetCommTimeouts(): Sets the time-out parameters for all read and write operations on a specified communications device.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpCommTimeouts"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommTimeouts(SafeFileHandle hFile,
            ref COMMTIMEOUTS lpCommTimeouts);

        /// <summary>
        /// ReadFile: Reads data from a file, starting at the position indicated by the file pointer.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="nNumberOfBytesToRead"></param>
        /// <param name="lpNumberOfBytesRead"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool ReadFile(SafeFileHandle hFile,
            byte[] lpBuffer,
            int nNumberOfBytesToRead,
            int* lpNumberOfBytesRead,
            NativeOverlapped* lpOverlapped);

        /// <summary>
        /// WriteFile(): Writes data to a file, starting at the position indicated by the file pointer. 
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="nNumberOfBytesToWrite"></param>
        /// <param name="lpNumberOfBytesWrote"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool WriteFile(SafeFileHandle hFile,
            byte[] lpBuffer,
            int nNumberOfBytesToWrite,
            int* lpNumberOfBytesWrote,
            NativeOverlapped* lpOverlapped);

        /// <summary>
        /// PurgeComm(): Discards all characters from the output or input buffer of a specified communications resource.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PurgeComm(SafeFileHandle hFile, int dwFlags);

        /// <summary>
        /// EscapeCommFunction(): Directs a communications device to perform an extended function.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool EscapeCommFunction(SafeFileHandle hFile, int dwFlags);

        /// <summary>
        /// WaitCommEvent(): Waits for an event to occur for a specified communications device.
        /// The set of events that will be monitored by this function is set using the SetCommMask function.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpEventMask"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool WaitCommEvent(SafeFileHandle hFile,
            ref int lpEventMask,
            NativeOverlapped* lpOverlapped);

        /// <summary>
        /// SetCommMask(): Sets a 32-bit variable that specifies the set of events to be monitored for a communications device.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="dwEvtMask"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommMask(SafeFileHandle hFile, int dwEvtMask);

        /// <summary>
        /// SetCommBreak: Suspends character transmission and places the transmission line in a break state until the ClearCommBreak function is called (or EscapeCommFunction is called with the CLRBREAK extended function code).
        /// </summary>
        /// <param name="hFile"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommBreak(SafeFileHandle hFile);

        /// <summary>
        /// ClearCommBreak: Restores character transmission for a specified communications device and places the transmission line in a nonbreak state.
        /// </summary>
        /// <param name="hFile"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ClearCommBreak(SafeFileHandle hFile);

        /// <summary>
        /// GetOverlappedResult: Returns the results of an overlapped operation on the specified file, named pipe, or communications device.
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpOverlapped"></param>
        /// <param name="lpNumberOfBytesTransferred"></param>
        /// <param name="bWait"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool GetOverlappedResult(SafeFileHandle hFile,
            NativeOverlapped* lpOverlapped,
            out uint lpNumberOfBytesTransferred,
            bool bWait);

        // ReSharper restore UnusedField.Local
        // ReSharper restore MemberCanBePrivate.Local

        #region IConnection Members

        /// <see cref="IConnection.IsOpen" />
        public bool IsOpen
        {
            get
            {
                // This is read under the same lock that Open, Close and the receive thread take
                // around open and close, so a caller sees either the open handle or null, never a
                // handle that is half released.
                lock (this)
                    return _fileHandle != null;
            }
        }

        /// <summary>
        /// Gets or sets the transmit timeout.
        /// </summary>
        /// <value>The transmit timeout.</value>
        public int TransmitTimeout
        {
            // The transmit timeout always reads as 0, and setting it is refused.
            get { return 0; }
            set { throw new NotSupportedException("Set transmit timeout not supported"); }
        }

        /// <summary>
        /// Gets or sets the propagation delay. This delay is added while transmitting and receiving data
        /// in half-duplex multi-slave connections.
        /// </summary>
        public int PropagationDelay { get; set; }

        /// <see cref="IConnection.Log" />
        public ILog Log { get { return _log; } }

        /// <summary>
        /// Gets the name of the port.
        /// </summary>
        public string PortName { get { return _portName; } }

        /// <summary>
        /// The connection is known by its port name, as in its logger name and ToString.
        /// </summary>
        public string InstanceName { get { return _portName; } }

        /// <summary>
        /// Gets the baudrate.
        /// </summary>
        public int Baudrate { get { return _baudrate; } }

        /// <summary>
        /// Gets the number of data bits.
        /// </summary>
        public int Databits { get { return _databits; } }

        /// <summary>
        /// Gets the stop bits.
        /// </summary>
        public StopBits Stopbits { get { return _stopbits; } }

        /// <summary>
        /// Gets the parity.
        /// </summary>
        public Parity Parity { get { return _parity; } }

        /// <summary>
        /// Gets the handshake.
        /// </summary>
        public Handshake Handshake { get { return _handshake; } }

        /// <summary>
        /// Parameter for dividing between 2 compatibility modes
        /// 0 -> Read/Writefile in Overlapped mode, WaitCommEvent
        /// >0 -> Read/Writefile in Synchronous mode, polling with the value as interval in milliseconds.
        /// </summary>
        public int CompatibilityMode { get; set; }

        /// <summary>
        /// Gets the priority of the communication thread.
        /// </summary>
        public ThreadPriority ThreadPriority { get { return _threadPriority; } }

        /// <see cref="IConnection.DataReceived" />
        public event EventHandler<DataReceivedEventArgs> DataReceived = delegate { };
        /// <see cref="IConnection.DataTransmitted" />
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        /// <see cref="IConnection.Closed" />
        public event EventHandler<EventArgs> Closed = delegate { };
        /// <see cref="IConnection.BreakDetected" />
        public event EventHandler BreakDetected = delegate { };
        /// <see cref="IConnection.ErrorDetected" />
        public event EventHandler ErrorDetected = delegate { };

        #endregion

        public ConnectionNative(InterfaceComport interfaceComport, int baudrate, int databits, StopBits stopbits, Parity parity, Handshake handshake = Handshake.None, ThreadPriority threadPriority = ThreadPriority.AboveNormal)
            : this(interfaceComport.Port, baudrate, databits, stopbits, parity, handshake, threadPriority)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionNative" /> class.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <param name="baudrate">The baudrate.</param>
        /// <param name="databits">The databits.</param>
        /// <param name="stopbits">The stopbits.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="handshake">The handshake.</param>
        public ConnectionNative(string portName, int baudrate, int databits, StopBits stopbits, Parity parity, Handshake handshake = Handshake.None, ThreadPriority threadPriority = ThreadPriority.AboveNormal)
        {
            // The checks below reject combinations that Win32 framing does not allow. 1.5 stop
            // bits is only valid with 5 data bits, and 2 stop bits is not valid with 5.
            if (stopbits == StopBits.None)
            {
                throw new ArgumentException("stopBits cannot be StopBits.None", "stopbits");
            }

            if ((databits < 5) || (databits > 8))
            {
                throw new ArgumentOutOfRangeException("databits", "The number of data bits must be 5 to 8 bits.");
            }

            if (((databits == 5) && (stopbits == StopBits.Two)) ||
                ((stopbits == StopBits.OnePointFive) && (databits > 5)))
                throw new ArgumentException("The use of 5 data bits with 2 stop bits is an invalid combination, as is 6, 7, or 8 data bits with 1.5 stop bits.");

            // The logger name includes the port name, so two connections on different ports log
            // separately.
            _log = LogManager.GetLogger("Talralor.DotNETLibrary.Communication.Serial.Driver.Serial.ConnectionNative[" + portName + "]");
            PropagationDelay = 0;
            _portName = portName;
            _baudrate = baudrate;
            _databits = databits;
            _stopbits = stopbits;
            _parity = parity;
            _handshake = handshake;
            _threadPriority = threadPriority;
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        public void Open()
        {
            checkDisposed();
            lock (this)
                openThread();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            checkDisposed();
            lock (this)
                closeThread();
        }

        /// <see cref="IConnection.TransmitData" />
        public unsafe void TransmitData(byte[] buffer, int offset, int count)
        {
            checkDisposed();
            checkCloseException();

            // A null buffer or a count of 0 returns without writing anything and without raising
            // DataTransmitted.
            if (buffer == null || count == 0)
                return;

            // The slice is copied so that the bytes passed to WriteFile and reported through
            // DataTransmitted stay independent of later changes the caller makes to its buffer.
            // offset and count are checked only by Array.Copy.
            var temp = new byte[count];
            Array.Copy(buffer, offset, temp, 0, count);

            if (CompatibilityMode != 0)
            {
                int countwrote;
                // In polling mode the handle was opened without the overlapped flag, so this write
                // blocks until it is done and must report every byte as written.
                if (!WriteFile(_fileHandle, temp, temp.Length, &countwrote, null))
                    throw new Exception("Failed to write data");

                if (countwrote != count)
                    throw new Exception("Not all bytes could be written");

                // Notify data transmitted event observers
                if (DataTransmitted != null)
                    EventHelper.TriggerEvent(DataTransmitted, this, new DataTransmittedEventArgs(temp));
            }
            else
            {
                var writeEvent = new AutoResetEvent(false);
                NativeOverlapped waitOverlapped = new NativeOverlapped();
                // DangerousGetHandle does not add a reference, so writeEvent has to stay alive
                // until the write has been checked. That holds here because it is a local variable
                // that is used again further down.
                waitOverlapped.EventHandle = writeEvent.SafeWaitHandle.DangerousGetHandle();

                // The buffer stays pinned while the write can be pending, because the driver keeps
                // using its address after WriteFile returns.
                GCHandle pinnedTemp = GCHandle.Alloc(temp, GCHandleType.Pinned);

                // Perform an overlapped write
                if (!WriteFile(_fileHandle, temp, temp.Length, null, &waitOverlapped))
                {
                    int gle = Marshal.GetLastWin32Error();
                    if (gle != ERROR_IO_PENDING)
                    {
                        pinnedTemp.Free();
                        throw new Exception(string.Format("WriteFile caused error {0}", gle));
                    }

                    // Wait for write completion
                    if (!writeEvent.WaitOne(500))
                    {
                        // Abort the pending write and wait until the driver has released the
                        // OVERLAPPED structure and the buffer before they go out of scope.
                        uint dwBytesAborted;
                        PurgeComm(_fileHandle, PURGE_TXABORT);
                        GetOverlappedResult(_fileHandle, &waitOverlapped, out dwBytesAborted, true);
                        GC.KeepAlive(writeEvent);
                        pinnedTemp.Free();
                        throw new Exception("WriteFile not completed within timeout");
                    }
                }
                pinnedTemp.Free();

                uint dwBytesWritten;
                // bWait is false because completion has already been seen, either synchronously or
                // through writeEvent. The call only collects the byte count.
                if (!GetOverlappedResult(_fileHandle, &waitOverlapped, out dwBytesWritten, false))
                {
                    throw new Exception("GetOverlappedResult failed to get byte count");
                }

                if (dwBytesWritten != count)
                    throw new Exception("Not all bytes could be written");

                // Notify data transmitted event observers
                if (DataTransmitted != null)
                    EventHelper.TriggerEvent(DataTransmitted, this, new DataTransmittedEventArgs(temp));
            }
        }

        /// <see cref="ISerialConnection.DiscardInputBuffer" />
        public void DiscardInputBuffer()
        {
            checkDisposed();
            checkCloseException();
            if (!PurgeComm(_fileHandle, PURGE_RXCLEAR))
                throw new Exception("Discard input buffer failed");
        }

        /// <see cref="ISerialConnection.DiscardOutputBuffer" />
        public void DiscardOutputBuffer()
        {
            checkDisposed();
            checkCloseException();
            if (!PurgeComm(_fileHandle, PURGE_TXCLEAR))
                throw new Exception("Discard output buffer failed");
        }

        /// <see cref="ISerialConnection.SetBreak" />
        public void SetBreak()
        {
            checkDisposed();
            checkCloseException();
            if (!SetCommBreak(_fileHandle))
                throw new Exception("Set break signal failed");
        }

        /// <see cref="ISerialConnection.ClearBreak" />
        public void ClearBreak()
        {
            checkDisposed();
            checkCloseException();
            if (!ClearCommBreak(_fileHandle))
                throw new Exception("Clear break signal failed");
        }

        /// <see cref="ISerialConnection.SetRts" />
        public void SetRts()
        {
            checkDisposed();
            checkCloseException();
            // EscapeCommFunction codes: SETRTS=3, CLRRTS=4, SETDTR=5, CLRDTR=6. With the RTS
            // handshake modes the driver controls RTS itself.
            if (!EscapeCommFunction(_fileHandle, 3))
                throw new Exception("Set RTS signal failed");
        }

        /// <see cref="ISerialConnection.ClearRts" />
        public void ClearRts()
        {
            checkDisposed();
            checkCloseException();
            if (!EscapeCommFunction(_fileHandle, 4))
                throw new Exception("Clear RTS signal failed");
        }

        /// <see cref="ISerialConnection.SetDtr" />
        public void SetDtr()
        {
            checkDisposed();
            checkCloseException();
            if (!EscapeCommFunction(_fileHandle, 5))
                throw new Exception("Set DTR signal failed");
        }

        /// <see cref="ISerialConnection.ClearDtr" />
        public void ClearDtr()
        {
            checkDisposed();
            checkCloseException();
            if (!EscapeCommFunction(_fileHandle, 6))
                throw new Exception("Clear DTR signal failed");
        }

        /// <summary>
        /// Checks if the object is Disposed and throws ObjectDisposedException if is Disposed.
        /// </summary>
        private void checkDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Connection");
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="T:System.ComponentModel.Component" />.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_isDisposed)
                    return;
                // The flag is set under the lock so that only the first call tears the connection
                // down. Later calls and the finalizer return early.
                _isDisposed = true;
            }
            // Tear-down everything.
            if (IsOpen)
                lock (this)
                    closeThread();
            ((IDisposable) Log).Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="T:System.ComponentModel.Component" /> is reclaimed by garbage collection.
        /// </summary>
        ~ConnectionNative()
        {
            // The finalizer runs the full Dispose path, which closes the port thread and the
            // handle if it is still open.
            if (!_isDisposed)
                Dispose();
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return PortName ?? "";
        }

        #endregion

        private void openThread()
        {
            // Opening a port that is already open closes it first. The old thread is stopped and
            // the old handle is released before a new exclusive handle is requested, because
            // FileShare.None would otherwise make CreateFile fail on our own handle.
            if (_fileHandle != null)
                closeThread();

            // Open the serial port
            _fileHandle = CreateFile(@"\\.\" + PortName,
                FileAccess.ReadWrite,
                FileShare.None,
                IntPtr.Zero,
                FileMode.Open,
                CompatibilityMode == 0 ? FILE_FLAG_OVERLAPPED : 0,
                IntPtr.Zero);

            if (_fileHandle == null || _fileHandle.IsInvalid)
            {
                if (_fileHandle != null)
                    _fileHandle.Dispose();
                _fileHandle = null;
                throw new IOException("Failed to open comport");
            }

            try
            {
                // Configure the serial port
                configurePort();
            }
            catch (Exception err)
            {
                // Close the serial port if a configuration error occurred
                Log.Error("Failed to configure comport", err);
                // Close takes the lock that Open already holds. Monitor locks are re-entrant, so
                // this releases the handle without deadlocking, and then the configuration error
                // is rethrown to the caller.
                Close();
                throw;
            }

            // Start the communication thread
            _cancellationTokenSource = new CancellationTokenSource();
            // The thread is created only after the port has been configured. This way no events
            // are reported for a port whose settings failed to apply.
            _commThread = new Thread(threadProc)
            {
                Priority = ThreadPriority,
                Name = "ConnectionNative"
            };
            _commThread.Start();
        }

        private void closeThread()
        {
            if (_fileHandle != null)
            {
                var fileHandle = _fileHandle;
                if (_cancellationTokenSource != null)
                    _cancellationTokenSource.Cancel();
                // Cancelling the token alone does not wake a WaitCommEvent that is in progress.
                // Setting the event mask to 0 makes the pending wait complete, so the thread can
                // see the cancellation and leave its loop.
                SetCommMask(_fileHandle, 0);

                // The receive thread itself calls closeThread when it detects a lost connection.
                // Joining from that thread would wait forever on itself, so the join only happens
                // when another thread closes the port.
                // Waiting releases the lock, so the receive thread can still take it in its own
                // close path or in a handler that reads IsOpen, and then finish.
                var commThread = _commThread;
                if (commThread != null && commThread != Thread.CurrentThread)
                    while (!commThread.Join(0))
                        Monitor.Wait(this, 1);
                // Another caller or the receive thread may have closed or reopened the port while
                // the lock was released; that close is then already complete.
                if (_fileHandle != fileHandle)
                    return;
                _commThread = null;

                if (_cancellationTokenSource != null)
                    _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;

                // The handle is released only after the thread has been joined, so the receive
                // loop never uses a disposed handle while it is in a ReadFile or WaitCommEvent
                // call. _fileHandle becoming null is what IsOpen and checkCloseException treat as
                // closed.
                _fileHandle.Dispose();
                _fileHandle = null;
            }
        }

        private unsafe void threadProc()
        {
            try
            {
                if (CompatibilityMode != 0)
                {
                    // Data reception thread
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        // A new 32-byte buffer is allocated for every read in polling mode, so one
                        // read never overwrites a buffer that an earlier DataReceived handler
                        // still holds.
                        var buffer = new byte[32];
                        int countread;
                        if (ReadFile(_fileHandle, buffer, buffer.Length, &countread, null))
                        {
                            if (countread > 0)
                            {
                                // Notify data received event
                                EventHelper.TriggerEvent(DataReceived, this, new DataReceivedEventArgs(buffer, 0, countread));
                            }
                            else
                            {
                                // Wait for the polling interval or a cancellation
                                _cancellationTokenSource.Token.WaitHandle.WaitOne(CompatibilityMode);
                            }
                        }
                        else
                        {
                            int gle = Marshal.GetLastWin32Error();
                            // The handle in this mode is synchronous, so a failed read is treated
                            // as loss of the connection: the port is closed and Closed is raised.
                            // ERROR_IO_PENDING is only logged past and retried after one interval.
                            if (gle != ERROR_IO_PENDING)
                            {
                                Log.Warn(string.Format("ReadFile caused error {0}", gle));
                                lock (this)
                                {
                                    closeThread();
                                    EventHelper.TriggerEvent(Closed, this, new EventArgs());
                                }
                                break;
                            }
                            // Wait for the polling interval or a cancellation
                            _cancellationTokenSource.Token.WaitHandle.WaitOne(CompatibilityMode);
                        }
                    }
                }
                else
                {
                    // Set the communication events that are to be monitored and reported.
                    if (!SetCommMask(_fileHandle, (int) (EVENTFLAG_RXCHAR | EVENTFLAG_RXFLAG | EVENTFLAG_BREAK | EVENTFLAG_ERR)))
                        Log.Error("Failed to set CommMask");

                    // One event and one OVERLAPPED structure are reused for WaitCommEvent and for
                    // every ReadFile. This works because only one of these operations is
                    // outstanding at a time. The structure lives on this method's stack, so it
                    // stays valid for as long as the loop runs.
                    var waitEvent = new AutoResetEvent(false);
                    NativeOverlapped waitOverlapped = new NativeOverlapped();
                    waitOverlapped.EventHandle = waitEvent.SafeWaitHandle.DangerousGetHandle();

                    // Data reception thread
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        int mask = 0;

                        // Perform an overlapped wait
                        if (!WaitCommEvent(_fileHandle, ref mask, &waitOverlapped))
                        {
                            int gle = Marshal.GetLastWin32Error();
                            if (gle != ERROR_IO_PENDING)
                            {
                                // Treat unexpected errors, such as the connection
                                // being killed externally, by stopping the thread.
                                Log.Warn(string.Format("Unexpected WaitCommEvent error ({0})", gle));
                                lock (this)
                                {
                                    // The Closed event is raised under the lock, after the handle
                                    // has already been released. Handlers therefore see IsOpen as
                                    // false.
                                    closeThread();
                                    EventHelper.TriggerEvent(Closed, this, new EventArgs());
                                }
                                return;
                            }
                            // Wait for a wait completion or cancellation
                            WaitHandle.WaitAny(new WaitHandle[]
                            {
                                waitEvent,
                                _cancellationTokenSource.Token.WaitHandle
                            });
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        }

                        // Check if data was available
                        if ((mask & (int) (EVENTFLAG_RXCHAR | EVENTFLAG_RXFLAG)) != 0)
                        {
                            // Data is available, read all of it until ReadFile
                            // indicates there is no more to read.
                            var buffer = new byte[32];
                            // The buffer stays pinned while a read can be pending, because the
                            // driver keeps using its address after ReadFile returns.
                            GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                            uint bytesRead;
                            do
                            {
                                if (!ReadFile(_fileHandle, buffer, buffer.Length, null, &waitOverlapped))
                                {
                                    int gle = Marshal.GetLastWin32Error();
                                    if (gle != ERROR_IO_PENDING)
                                    {
                                        pinnedBuffer.Free();
                                        Log.Warn(string.Format("ReadFile caused error {0}", gle));
                                        lock (this)
                                        {
                                            closeThread();
                                            EventHelper.TriggerEvent(Closed, this, new EventArgs());
                                        }
                                        return;
                                    }
                                    // The immediate-return read timeouts mean a pending read
                                    // normally completes at once. The 500 ms limit only ends a
                                    // drain that does not finish.
                                    if (!waitEvent.WaitOne(500))
                                    {
                                        Log.Warn("ReadFile not completed within timeout");
                                        // Abort the pending read and wait until the driver has
                                        // released the buffer before it is unpinned.
                                        PurgeComm(_fileHandle, PURGE_RXABORT);
                                        GetOverlappedResult(_fileHandle, &waitOverlapped, out bytesRead, true);
                                        break;
                                    }
                                }
                                if (!GetOverlappedResult(_fileHandle, &waitOverlapped, out bytesRead, false))
                                    break;
                                // A read of 0 bytes means the driver's input queue is empty under
                                // the MAXDWORD interval timeout, so the drain is complete.
                                if (bytesRead == 0)
                                    break;

                                // Notify data received event
                                EventHelper.TriggerEvent(DataReceived, this, new DataReceivedEventArgs(buffer, 0, (int) bytesRead));
                            } while (true);
                            pinnedBuffer.Free();
                        }

                        if ((mask & EVENTFLAG_BREAK) != 0)
                        {
                            // Notify break detected event
                            EventHelper.TriggerEvent(BreakDetected, this);
                        }
                        if ((mask & (int) EVENTFLAG_ERR) != 0)
                        {
                            // Notify error detected event
                            EventHelper.TriggerEvent(ErrorDetected, this);
                        }
                    }
                }
            }
            catch (OperationCanceledException) {}
            catch (Exception err)
            {
                Log.Warn("CommThread terminated unexpectedly", err);
            }
        }

        /// <summary>
        /// Configures the active instance of the DCB structure. 
        /// </summary>
        private void configurePort()
        {
            DCB dcb = new DCB();
            if (!GetCommState(_fileHandle, ref dcb))
                throw new IOException(string.Format("GetCommState failed with error {0}", Marshal.GetLastWin32Error()));

            dcb.BaudRate = (uint) _baudrate;
            dcb.ByteSize = (byte) _databits;

            // Set the fBinary and fParity member bit fields.
            dcb.fBitFields = 0x00000003;

            // Set the Parity member (enum Parity in SerialPort.cs).
            switch (_parity)
            {
                case Parity.Even:
                    dcb.Parity = 2;
                    break;
                case Parity.Mark:
                    dcb.Parity = 3;
                    break;
                case Parity.Odd:
                    dcb.Parity = 1;
                    break;
                case Parity.Space:
                    dcb.Parity = 4;
                    break;
                case Parity.None:
                default:
                    dcb.Parity = 0;
                    break;
            }

            // Set the StopBits member (enum StopBits in SerialPort.cs).
            switch (_stopbits)
            {
                case StopBits.One:
                    dcb.StopBits = 0;
                    break;
                case StopBits.OnePointFive:
                    dcb.StopBits = 1;
                    break;
                case StopBits.Two:
                    dcb.StopBits = 2;
                    break;
                case StopBits.None:
                default:
                    throw new ArgumentException("stopBits cannot be StopBits.None");
            }

            // Setup the flow control.
            switch (Handshake)
            {
                case Handshake.None:
                    // Enable the RTS line without hardware handshaking.
                    dcb.fBitFields |= 0x00001000;
                    // Enable the DTR line.
                    dcb.fBitFields |= 0x00000010;
                    break;
                case Handshake.XOnXOff:
                    // Enables the XON/XOFF flow control for transmission and reception.
                    dcb.fBitFields |= 0x00000100;
                    dcb.fBitFields |= 0x00000200;
                    // Enable the RTS line without hardware handshaking.
                    dcb.fBitFields |= 0x00001000;
                    // Enable the DTR line.
                    dcb.fBitFields |= 0x00000010;
                    break;
                case Handshake.RequestToSend:
                    // Enables the CTS output flow control and the RTS handshaking.
                    dcb.fBitFields |= 0x00000004;
                    dcb.fBitFields |= 0x00002000;
                    // Enable the DTR line.
                    dcb.fBitFields |= 0x00000010;
                    break;
                case Handshake.RequestToSendXOnXOff:
                    // Enables the XON/XOFF flow control for transmission and reception.
                    dcb.fBitFields |= 0x00000100;
                    dcb.fBitFields |= 0x00000200;
                    // Enables the CTS output flow control and the RTS handshaking.
                    dcb.fBitFields |= 0x00000004;
                    dcb.fBitFields |= 0x00002000;
                    // Enable the DTR line.
                    dcb.fBitFields |= 0x00000010;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!SetCommState(_fileHandle, ref dcb))
                throw new IOException(string.Format("SetCommState failed with error {0}", Marshal.GetLastWin32Error()));

            // Setup the connection

            // Initialize the COMMTIMEOUTS structure.
            var CommTimeOuts = new COMMTIMEOUTS();
            // The value of MAXDWORD (0xffffffff) tells Windows to return the data immediately when 
            // the call is made, regardless of whether any data was returned.
            CommTimeOuts.ReadIntervalTimeout = 0xffffffff; // MAXDWORD
            // Specify constant read timeout (not used).
            CommTimeOuts.ReadTotalTimeoutConstant = 0;
            // Specify multiplier read timeout (not used).
            CommTimeOuts.ReadTotalTimeoutMultiplier = 0;
            // Specify constant write timeout (not used).
            CommTimeOuts.WriteTotalTimeoutConstant = 0;
            // Specify multiplier write timeout (not used).
            CommTimeOuts.WriteTotalTimeoutMultiplier = 0;
            // Write timeouts of zero mean a write never times out in the driver. The only limit on
            // sending is the 500 ms wait in TransmitData's overlapped path.
            if (!SetCommTimeouts(_fileHandle, ref CommTimeOuts))
                throw new IOException(string.Format("SetCommTimeouts failed with error {0}", Marshal.GetLastWin32Error()));

            // Stale input that arrived before the port was opened or reconfigured is dropped, so
            // the first DataReceived only carries bytes received after Open.
            if (!PurgeComm(_fileHandle, PURGE_RXABORT | PURGE_RXCLEAR))
                throw new IOException(string.Format("PurgeComm failed with error {0}", Marshal.GetLastWin32Error()));
        }

        private void checkCloseException()
        {
            // Operations on the port require an open handle. Once the receive thread has closed a
            // lost connection, every call here throws ConnectionClosedException until Open is
            // called again.
            if (_fileHandle == null)
                throw new ConnectionClosedException("You must be connected to the serial port before performing this operation.");
        }
    }
}
