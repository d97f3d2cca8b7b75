using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Uart
{
  /// <summary>
  /// Class implementing the HCI UART transport protocol for Bluetooth as specifed in Specification Volume 4, Part A, Chapter 2.
  /// </summary>
  public sealed class TransportUart : ITransport, IDisposable
  {
    /// <summary>
    /// Default value for <see cref="TransportUart"/> constructor parameter <c>receptionTimeout</c>.
    /// </summary>
    public const int ReceptionTimeoutDefault = 1000;

    /// <summary>
    /// Default value for <see cref="TransportUart"/> constructor parameter <c>receptionBufferSize</c>.
    /// </summary>
    public const int ReceptionBufferSizeDefault = 1024;

    #region [ Public Properties ]

    public IConnection Connection { get; private set; }

    public string Identifier { get; }

    public ILog Log { get; }

    private int ReceptionTimeout { get; }

    #endregion

    #region [ Private Properties ]

    private readonly bool disposeConnection;
    private readonly Queue<byte[]> receptionQueue;
    private readonly byte[] receptionBuffer;
    private int receptionBufferCount;
    private bool receptionActive;
    private Timer receptionTimeoutTimer;
    private int packetLength;
    private readonly AutoResetEvent packetReceived;
    private readonly AutoResetEvent packetTimeout;
    private Thread receptionThread;
    private CancellationTokenSource receptionCancellationTokenSource;

    private bool disposed;

    #endregion

    #region [ Events ]

    /// <summary>
    /// Event raised when a HCI packet has been received.
    /// </summary>
    public event EventHandler<PacketReceivedEventArgs> PacketReceived = delegate { };

    /// <summary>
    /// Event raised when a HCI packet has been transmitted.
    /// </summary>
    public event EventHandler<PacketTransmittedEventArgs> PacketTransmitted;

    /// <summary>
    /// Event raised when a transport error has been detected.
    /// </summary>
    public event EventHandler<EventArgs> Error = delegate { };

    #endregion

    #region [ Constructors/Destructor ]

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="interface"><see cref="InterfaceComport"/> identifying the COM port.</param>
    /// <param name="baudrate">Baudrate.</param>
    /// <param name="parity">Parity.</param>
    /// <param name="handshake">Handshake.</param>
    /// <param name="threadPriority">Priority to be used to reception thread.</param>
    /// <param name="receptionBufferSize">Minimum size of reception buffer.</param>
    /// <param name="receptionTimeout">Maximum time allowed to for the reception of a complete packet (in ms, 0 for no timeout).</param>
    /// <remarks>Instances of <see cref="TransportUart"/> created using this constructor will get the ownership of
    /// the underlying <see cref="IConnection"/> object and will therefore dispose it when disposing of itself.</remarks>
    public TransportUart(InterfaceComport @interface, int baudrate, Parity parity = Parity.None, Handshake handshake = Handshake.RequestToSend, ThreadPriority threadPriority = ThreadPriority.AboveNormal,
      int receptionBufferSize = ReceptionBufferSizeDefault, int receptionTimeout = ReceptionTimeoutDefault) :
        this(new ConnectionNative(@interface.Port, baudrate, 8, StopBits.One, parity, handshake, ThreadPriority.AboveNormal), true, @interface.Identifier, threadPriority, receptionBufferSize, receptionTimeout)
    {
    }

    /// <remarks>Instances of <see cref="TransportUart"/> created using this constructor will not take the
    /// ownership of the supplied <see cref="IConnection"/> object and will therefore not dispose it when
    /// disposing of themselves.</remarks>
    public TransportUart(IConnection connection, string identifier = null, ThreadPriority threadPriority = ThreadPriority.AboveNormal,
      int receptionBufferSize = ReceptionBufferSizeDefault, int receptionTimeout = ReceptionTimeoutDefault) : 
        this(connection, false, identifier, threadPriority, receptionBufferSize, receptionTimeout)
    {
    }

    /// <summary>
    /// Only the constructor that takes an InterfaceComport passes true here, and that makes this
    /// instance responsible for disposing the connection.
    /// </summary>
    private TransportUart(IConnection connection, bool disposeConnection, string identifier, ThreadPriority threadPriority, int receptionBufferSize, int receptionTimeout)
    {
      Identifier = identifier;
      ReceptionTimeout = receptionTimeout;
      Log = LogManager.GetLogger(string.IsNullOrEmpty(identifier) ? "Talralor.Bluetooth.Hci.Uart.TransportUart" : $"Talralor.Bluetooth.Hci.Uart.TransportUart({Identifier})");

      Connection = connection;
      this.disposeConnection = disposeConnection;
      // The port is opened before the handlers are attached, so any data received in between is
      // not queued.
      Connection.Open();

      receptionQueue = new Queue<byte[]>();
      receptionBuffer = new byte[receptionBufferSize];
      receptionActive = false;
      receptionBufferCount = 0;
      packetLength = 0;
      packetReceived = new AutoResetEvent(false);
      packetTimeout = new AutoResetEvent(false);
      receptionCancellationTokenSource = new CancellationTokenSource();
      receptionThread = new Thread(ReceptionLoop)
      {
        Priority = threadPriority,
        Name = "TransportUart"
      };
      receptionThread.Start();

      Connection.DataReceived += ConnectionOnDataReceived;
      Connection.Closed += ConnectionOnClosed;
    }

    #endregion

    #region [ Public Methods ]

    /// <summary>
    /// Function called by host to transmit a HCI packet.
    /// </summary>
    /// <param name="frame">HCI packet to be transmitted.</param>
    public void Transmit(HciPacket frame)
    {
      if (disposed) throw new ObjectDisposedException("TransportUart", "TransportUart object already disposed.");

      lock (this)
      {
        if (Log.Level >= LogLevel.Dbg)
          Log.Debug($"TX ({frame})");

        // Listeners are notified before the bytes are written, and they still run under the lock,
        // so a handler that blocks will also block other transmitters.
        PacketTransmitted?.TriggerEvent(this, new PacketTransmittedEventArgs(frame));

        // UART framing puts a single packet type byte in front of the packet data.
        var framebuf = new byte[1 + frame.PacketData.Length];
        framebuf[0] = (byte)frame.PacketType;
        Array.Copy(frame.PacketData, 0, framebuf, 1, frame.PacketData.Length);
        Connection.TransmitData(framebuf, 0, framebuf.Length);
      }
    }

    private void ConnectionOnDataReceived(object sender, DataReceivedEventArgs e)
    {
      // The serial driver's callback thread enqueues while the reception thread dequeues, so the
      // queue is locked.
      lock (receptionQueue)
        receptionQueue.Enqueue(e.Data);

      packetReceived.Set();
    }

    private void ConnectionOnClosed(object sender, EventArgs e)
    {
      // A closed connection is reported only through the Error event, and the reception thread
      // keeps running until Dispose.
      Error.TriggerEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reception thread decoding received data and handling packet timeouts.
    /// </summary>
    private void ReceptionLoop()
    {
      try
      {
        var receptionCancellationToken = receptionCancellationTokenSource.Token;
        var waitHandles = new WaitHandle[3];
        waitHandles[0] = packetReceived;
        waitHandles[1] = packetTimeout;
        waitHandles[2] = receptionCancellationToken.WaitHandle;

        do
        {
          // Timeouts and decoding both run on this thread, so Reset and Input never run at the
          // same time.
          var index = WaitHandle.WaitAny(waitHandles);
          if (index >= 0 && index < waitHandles.Length)
          {
            if (waitHandles[index] == packetReceived)
            {
              bool more;
              byte[] data;
              lock (receptionQueue)
              {
                data = receptionQueue.Count > 0 ? receptionQueue.Dequeue() : null;
                more = receptionQueue.Count > 0;
              }

              if (data != null)
              {
                foreach (var td in data)
                  Input(td);
              }

              // Only one chunk is dequeued for each wake-up, and the auto-reset event may have
              // collapsed several Set calls into one, so it is set again to drain the chunks that
              // remain.
              if (more)
                packetReceived.Set();
            }
            else if (waitHandles[index] == packetTimeout)
            {
              Log.Error("HCI packet timeout");
              // The partial packet is dropped and the decoder goes back to waiting for a type
              // indicator.
              Reset();
            }
          }
        } while (!receptionCancellationTokenSource.IsCancellationRequested);

        Log.Debug("HCI Decoder Task completed");
      }
      catch (ObjectDisposedException)
      {
      }
      catch (AggregateException)
      {
      }
      catch (Exception e)
      {
        Log.Fatal(ToString() + " - HCI Decoder Task failed", e);
      }
    }

    /// <summary>
    /// Function to reset internal state after having received a complete packet or after a timeout elapsed.
    /// </summary>
    private void Reset()
    {
      receptionTimeoutTimer?.Dispose();
      receptionTimeoutTimer = null;
      receptionActive = false;
      receptionBufferCount = 0;
    }

    private void Input(byte data)
    {
      if (!receptionActive)
      {
        // While no packet is active, only an event or ACL type indicator can start one, and every
        // other byte is discarded.
        if (data == 0x04 || data == 0x02)
          receptionBufferCount = 0;
        else
        {
          Log.Debug("Unexpected HCI packet ignored");
          return;
        }

        receptionActive = true;
        // The timer fires once, ReceptionTimeout ms after the first byte, and it is not restarted
        // when later bytes arrive, so the whole packet must come in within that time.
        receptionTimeoutTimer = new Timer(PacketTimeout, null, ReceptionTimeout == 0 ? Timeout.Infinite : ReceptionTimeout, -1);
      }

      // A packet longer than the buffer is dropped whole, and any of its remaining bytes are then
      // handled as if no packet were active.
      if (receptionBufferCount >= receptionBuffer.Length)
      {
        Log.Error("HCI packet exceeds reception buffer size and is dropped");
        Reset();
        return;
      }

      receptionBuffer[receptionBufferCount++] = data;
      // The first stored byte is the packet type indicator, so the rest of the buffer is parsed
      // according to the format that byte selects.
      if (receptionBuffer[0] == 0x04)
      {
        if (receptionBufferCount >= 3)
        {
          if (receptionBufferCount == 3)
          {
            // For an event packet, byte 2 is the parameter length, so the total is the indicator,
            // event code and length bytes plus that many parameters. Example: a length byte of 4
            // gives packetLength 7.
            packetLength = 3 + data;
          }
          if (receptionBufferCount >= packetLength)
          {
            try
            {
              // The type indicator at index 0 is skipped, so the packet object gets packetLength -
              // 1 bytes.
              var eventPacket = new HciEventPacket(receptionBuffer, 1, packetLength - 1);
              if (Log.Level >= LogLevel.Dbg)
                Log.Debug($"RX ({eventPacket})");
              PacketReceived.TriggerEvent(this, new PacketReceivedEventArgs(eventPacket));
            }
            catch (Exception e)
            {
              Log.Error("HCI event packet decoded but failed to create object", e);
            }

            Reset();
          }
        }
      }
      else if (receptionBuffer[0] == 0x02)
      {
        if (receptionBufferCount >= 5)
        {
          if (receptionBufferCount == 5)
          {
            // For an ACL data packet, bytes 3 and 4 hold the little-endian data length after the
            // indicator and two handle bytes. Example: bytes 0x10 0x00 give packetLength 21.
            packetLength = 5 + BufferAccess.ReadUInt16LittleEndian(receptionBuffer, 3);
          }
          if (receptionBufferCount >= packetLength)
          {
            try
            {
              var aclDataPacket = new HciAclDataPacket(receptionBuffer, 1, receptionBufferCount - 1);
              if (Log.Level >= LogLevel.Dbg)
                Log.Debug($"RX ({aclDataPacket})");
              PacketReceived.TriggerEvent(this, new PacketReceivedEventArgs(aclDataPacket));
            }
            catch (Exception e)
            {
              Log.Error("HCI ACL packet decoded but failed to create object", e);
            }

            Reset();
          }
        }
      }
    }

    /// <summary>
    /// Function to unregister the serial port event handler.
    /// </summary>
    public void Dispose()
    {
      lock (this)
      {
        // The flag is checked and set under the lock that Transmit uses, so Dispose runs only once
        // and no transmission that has already started is still inside the lock when the
        // connection goes away.
        if (disposed) return;
        disposed = true;
      }

      if (Connection != null)
      {
        // The handlers are detached first so that closing the port cannot raise Error or queue
        // more data while the transport is being torn down.
        Connection.DataReceived -= ConnectionOnDataReceived;
        Connection.Closed -= ConnectionOnClosed;

        Connection.Close();
        if (disposeConnection)
          Connection?.Dispose();

        Connection = null;
      }

      // Cancelling signals the reception thread's wait handle, and Join waits until the thread
      // exits before the token source it waits on is disposed.
      receptionCancellationTokenSource?.Cancel();
      receptionThread?.Join();
      receptionThread = null;
      receptionCancellationTokenSource?.Dispose();
      receptionCancellationTokenSource = null;

      Log?.Dispose();
    }

    private void PacketTimeout(object state)
    {
      packetTimeout.Set();
    }

    #endregion
  }
}
