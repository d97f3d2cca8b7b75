/*
 * Maps the ITransport frame API onto an HDLC protocol over a serial connection, routing frames by
 * SAPI: softdevice on 0, tester on 2 and control on 1. Outgoing frames are wrapped with control
 * field 3 and sent through Protocol. Incoming frames reach OnProtocolFrameReceived, which turns
 * data frames into FrameReceived events and decodes control startup indications into the info
 * properties before raising StartupIndication. Reset and EnterBootloader each send a one-byte
 * control command.
 */
using System;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Protocol;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.HDLC;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.Transport.Hdlc
{
    public sealed class TransportHdlc : ITransport, IDisposable
    {
        private const int SapiSoftdevice = 0;
        private const int SapiControl = 1;
        private const int SapiTester = 2;
        private const byte ControlField = 3;
        private const int StartupIndicationId = 1;
        private const int ApplicationBuildLowIndex = 16;
        private const int ApplicationBuildHighIndex = 17;
        private const int CommandReset = 240;
        private const int CommandEnterBootloader = 241;
        private bool _disposed;
        private readonly Protocol<SapiControlFrame> _protocol;
        private IConnection _connection;
        /// <summary>
        /// Null until the first startup indication, and set back to null by a later indication too
        /// short to carry reset data.
        /// </summary>
        private ResetInfo _resetInfo;
        private ApplicationInfo _applicationInfo;
        private BootloaderInfo _bootloaderInfo;
        private SoftdeviceInfo _softdeviceInfo;
        private HardwareInfo _hardwareInfo;
        private readonly ILog _log;

        public Protocol<SapiControlFrame> Protocol => _protocol;

        public IConnection Connection
        {
          get
          {
            return _connection;
          }
          private set
          {
            _connection = value;
          }
        }

        public ResetInfo ResetInfo
        {
          get
          {
            return _resetInfo;
          }
          private set
          {
            _resetInfo = value;
          }
        }

        public ApplicationInfo ApplicationInfo
        {
          get
          {
            return _applicationInfo;
          }
          private set
          {
            _applicationInfo = value;
          }
        }

        public BootloaderInfo BootloaderInfo
        {
          get
          {
            return _bootloaderInfo;
          }
          private set
          {
            _bootloaderInfo = value;
          }
        }

        public SoftdeviceInfo SoftdeviceInfo
        {
          get
          {
            return _softdeviceInfo;
          }
          private set
          {
            _softdeviceInfo = value;
          }
        }

        public HardwareInfo HardwareInfo
        {
          get
          {
            return _hardwareInfo;
          }
          private set
          {
            _hardwareInfo = value;
          }
        }

        public ILog Log => _log;

        private bool IsDisposed => _disposed;

        /// <summary>
        /// The events start with empty delegates, so raising them needs no null check.
        /// </summary>
        public event EventHandler<FrameReceivedEventArgs> FrameReceived = delegate { };

        public event EventHandler<FrameTransmittedEventArgs> FrameTransmitted = delegate { };

        public event EventHandler<StartupIndicationEventArgs> StartupIndication = delegate { };

        public TransportHdlc(IConnection connection, string instanceName = null)
        {
            // Appends the instance name in parentheses, so "A" yields a logger named
            // "...TransportHdlc (A)".
            _log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.Transport.Hdlc.TransportHdlc" + (instanceName != null ? " (" + instanceName + ")" : string.Empty));
            Connection = connection;
            // The factory lets Protocol turn each decoded HDLC body into a SapiControlFrame.
            // Subscribing here means startup indications update the info properties even when no
            // Reset is waiting.
            _protocol = new Protocol<SapiControlFrame>((IConnection)Connection, (Func<byte[], SapiControlFrame>)(data => new SapiControlFrame(data)));
            Protocol.FrameReceived += (EventHandler<FrameReceivedEventArgs<SapiControlFrame>>)OnProtocolFrameReceived;
        }

        public void TransmitFrame(Frame frame)
        {
            ThrowIfDisposed();
            // Softdevice frames go out on SAPI 0 and tester frames on SAPI 2, both with control
            // field 3; any other type throws before anything is sent.
            if (frame.Type == FrameType.Softdevice)
            {
                SapiControlFrame frame1 = new SapiControlFrame(0, 3, frame.Data);
                Protocol.TransmitFrame(frame1);
                // Raised only after Protocol.TransmitFrame returns without throwing, and it
                // carries the caller's frame rather than the wrapped one.
                EventHelper.TriggerEvent<FrameTransmittedEventArgs>(FrameTransmitted, this, new FrameTransmittedEventArgs(frame));
            }
            else
            {
                if (frame.Type != FrameType.Tester)
                    throw new Exception("Frame type not supported");
                SapiControlFrame frame1 = new SapiControlFrame(2, 3, frame.Data);
                Protocol.TransmitFrame(frame1);
                EventHelper.TriggerEvent<FrameTransmittedEventArgs>(FrameTransmitted, this, new FrameTransmittedEventArgs(frame));
            }
        }

        /// <summary>
        /// Sends the reset command and blocks until a startup indication arrives or 2000 ms pass.
        /// The timeout is not reported, so a return does not prove the device restarted.
        /// </summary>
        public void Reset()
        {
            ThrowIfDisposed();
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            EventHandler<FrameReceivedEventArgs<SapiControlFrame>> eventHandler = (sender, e) =>
            {
                // Uses the same test as OnProtocolFrameReceived: SAPI 1, at least 21 bytes, and a
                // first byte of 1.
                if (e.Frame.Sapi != (byte)1 || e.Frame.Payload.Length < 21 || (int)e.Frame.Payload[0] != 1)
                    return;
                resetEvent.Set();
            };
            try
            {
                // Subscribed before sending, so an indication that comes back quickly is not
                // missed.
                Protocol.FrameReceived += eventHandler;
                Protocol.TransmitFrame(new SapiControlFrame(1, 3, new byte[1]
                {
                    240
                }));
                resetEvent.WaitOne(2000);
            }
            finally
            {
                // Removed in finally, so a throwing TransmitFrame or a timeout leaves no stale
                // handler behind.
                Protocol.FrameReceived -= eventHandler;
            }
        }

        /// <summary>
        /// The command goes out on the control SAPI, and nothing waits for the device to respond.
        /// </summary>
        public void EnterBootloader()
        {
            ThrowIfDisposed();
            Protocol.TransmitFrame(new SapiControlFrame(1, 3, new byte[1]
            {
                241
            }));
        }

        /// <summary>
        /// The lock serialises overlapping calls, so the five info properties are replaced together
        /// before any other frame is handled.
        /// </summary>
        private void OnProtocolFrameReceived(object sender, FrameReceivedEventArgs<SapiControlFrame> e)
        {
            lock (this)
            {
                try
                {
                    if ((int)e.Frame.Sapi == 0)
                        EventHelper.TriggerEvent<FrameReceivedEventArgs>(FrameReceived, this, new FrameReceivedEventArgs(new Frame(FrameType.Softdevice, e.Frame.Payload)));
                    else if ((int)e.Frame.Sapi == 2)
                    {
                        EventHelper.TriggerEvent<FrameReceivedEventArgs>(FrameReceived, this, new FrameReceivedEventArgs(new Frame(FrameType.Tester, e.Frame.Payload)));
                    }
                    else
                    {
                        // Any control frame that is not a startup indication (first byte 1, at
                        // least 21 bytes) is dropped here, as are frames on unknown SAPIs.
                        if ((int)e.Frame.Sapi != 1 || e.Frame.Payload.Length < 21 || (int)e.Frame.Payload[0] != 1)
                            return;
                        // Byte 1 names the softdevice, bytes 2–4 give its version and bytes 5–6
                        // its id. Bytes 7–13 hold the bootloader and 14–20 the application, each
                        // as major, minor, build, revision and a flag that means modified when it
                        // is zero. Two-byte values are low byte first, so build bytes 0x10 0x02
                        // give 16 + 256 × 2 = 528.
                        SoftdeviceInfo = new SoftdeviceInfo(string.Format("S{0}", (object)e.Frame.Payload[1]), e.Frame.Payload[2], e.Frame.Payload[3], e.Frame.Payload[4], (ushort)((uint)e.Frame.Payload[5] + 256U * (uint)e.Frame.Payload[6]));
                        BootloaderInfo = new BootloaderInfo(e.Frame.Payload[7], e.Frame.Payload[8], (ushort)((uint)e.Frame.Payload[9] + 256U * (uint)e.Frame.Payload[10]), (ushort)((uint)e.Frame.Payload[11] + 256U * (uint)e.Frame.Payload[12]), e.Frame.Payload[13] == (byte)0);
                        ApplicationInfo = new ApplicationInfo(e.Frame.Payload[14], e.Frame.Payload[15], (ushort)((uint)e.Frame.Payload[16] + 256U * (uint)e.Frame.Payload[17]), (ushort)((uint)e.Frame.Payload[18] + 256U * (uint)e.Frame.Payload[19]), e.Frame.Payload[20] == (byte)0);
                        // Payloads of up to 34 bytes use the short layout, with an id-only
                        // hardware byte at 21. Longer ones add hardware major and minor at 22–23
                        // and shift the reset data by two bytes.
                        if (e.Frame.Payload.Length <= 34)
                        {
                            if (e.Frame.Payload.Length >= 22)
                                HardwareInfo = new HardwareInfo(e.Frame.Payload[21]);
                            else
                                HardwareInfo = new HardwareInfo();
                            ResetInfo = (ResetInfo)null;
                            // Reset data takes 12 bytes from offset 22, so in this layout only a
                            // 34-byte payload carries it; payloads of 22–33 bytes leave ResetInfo
                            // null.
                            if (e.Frame.Payload.Length >= 34)
                                ResetInfo = new ResetInfo(BufferAccess.ReadUInt32LittleEndian(e.Frame.Payload, 22), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 26), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 28), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 30), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 32));
                        }
                        else
                        {
                            HardwareInfo = new HardwareInfo(e.Frame.Payload[21], e.Frame.Payload[22], e.Frame.Payload[23]);
                            ResetInfo = new ResetInfo(BufferAccess.ReadUInt32LittleEndian(e.Frame.Payload, 24), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 28), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 30), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 32), BufferAccess.ReadUInt16LittleEndian(e.Frame.Payload, 34));
                        }
                        Log.Info((object)("Softdevice - " + (object)SoftdeviceInfo));
                        Log.Info((object)("Bootloader - " + (object)BootloaderInfo));
                        Log.Info((object)("Connectivity - " + (object)ApplicationInfo));
                        Log.Info((object)("Hardware - " + (object)HardwareInfo));
                        if (ResetInfo != null)
                            Log.Info((object)("Reset - " + (object)ResetInfo));
                        // Raised inside the lock, so another frame's handling waits until the
                        // StartupIndication handlers return.
                        EventHelper.TriggerEvent<StartupIndicationEventArgs>(StartupIndication, this, new StartupIndicationEventArgs(SoftdeviceInfo, BootloaderInfo, ApplicationInfo, HardwareInfo, ResetInfo));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from decoding or from event subscribers are logged as warnings
                    // and not rethrown.
                    Log.Warn((object)"Exception in HDLC PacketReceived event handler", ex);
                }
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        /// <summary>
        /// Only the explicit Dispose path releases anything; the finalizer passes false, so this
        /// method does nothing then.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            Protocol.FrameReceived -= (EventHandler<FrameReceivedEventArgs<SapiControlFrame>>)OnProtocolFrameReceived;
            Protocol.Dispose();
            ((IDisposable)Log)?.Dispose();
        }

        public void Dispose()
        {
            lock (this)
            {
                // The flag is set under the lock, so repeated or concurrent Dispose calls clean up
                // only once.
                if (_disposed)
                    return;
                _disposed = true;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TransportHdlc() => Dispose(false);
    }
}
