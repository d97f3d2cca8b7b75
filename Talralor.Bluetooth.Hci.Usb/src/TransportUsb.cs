using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace Talralor.Bluetooth.Hci.Usb
{
	/// <summary>
	/// Transport layer implementation using the USB interface.
	/// </summary>
	public sealed class TransportUsb : ITransport, IDisposable
	{
		/// <summary>
		/// Timeout in milliseconds for receiving a complete packet.
		/// </summary>
		private const int EventBufferTimeout = 250;

		/// <summary>
		/// Size of the receive buffers.
		/// </summary>
		private const int BufferMaximumSize = 255;

		/// <summary>
		/// Application side USB device object.
		/// </summary>
		private UsbDevice _usbDevice;

		/// <summary>
		/// Gets the USB device object.
		/// </summary>
		public UsbDevice UsbDevice
		{
			get { return _usbDevice; }
			private set { _usbDevice = value; }
		}

		/// <summary>
		/// Gets the HCI event endpoint reader.
		/// </summary>
		public UsbEndpointReader HciEventEndpointReader { get; }

		/// <summary>
		/// Gets the ACL output endpoint writer.
		/// </summary>
		public UsbEndpointWriter AclOutputEndpointWriter { get; }

		/// <summary>
		/// Gets the ACL input endpoint reader.
		/// </summary>
		public UsbEndpointReader AclInputEndpointReader { get; }

		#region HCI Artifacts

		private readonly string _identifier;

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Identifier
		{
			get { return _identifier; }
		}

		#endregion

		/// <summary>
		/// Gets the diagnostic logger.
		/// </summary>
		public ILog Log { get; }

		/// <summary>
		/// True if TransportUsb has been disposed
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Implements an event received queue for passing from threads to tasks.
		/// </summary>
		private Queue<byte[]> _eventReceivedQueue;

		/// <summary>
		/// HCI event handling.
		/// </summary>
		private byte[] _eventBuffer;
		private int _eventBufferCount;
		private int _eventBufferExpectedBytes;
		private bool _eventBufferPending;
		private Timer _eventBufferTimer;
		private AutoResetEvent _eventReceivedEvent;
		private AutoResetEvent _eventBufferTimeoutEvent;

		/// <summary>
		/// Implements an ACL data received queue for passing from threads to tasks.
		/// </summary>
		private Queue<byte[]> _aclReceivedQueue;

		/// <summary>
		/// ACL data handling.
		/// </summary>
		private byte[] _aclBuffer;
		private int _aclBufferCount;
		private int _aclBufferExpectedBytes;
		private bool _aclBufferPending;
		private Timer _aclBufferTimer;
		private AutoResetEvent _aclReceivedEvent;
		private AutoResetEvent _aclBufferTimeoutEvent;

		private Thread _hciDecoderTask;
		private CancellationTokenSource _hciDecoderTaskCancellationTokenSource;

		/// <summary>
		/// Starting with an empty delegate means triggering never sees null; _packetTransmitted has
		/// no such default and is null-checked before use.
		/// </summary>
		private EventHandler<PacketReceivedEventArgs> _packetReceived = delegate {};

		public event EventHandler<PacketReceivedEventArgs> PacketReceived
		{
			add { _packetReceived += value; }
			remove { _packetReceived -= value; }
		}

		public event EventHandler<PacketTransmittedEventArgs> PacketTransmitted
		{
			add { _packetTransmitted += value; }
			remove { _packetTransmitted -= value; }
		}

		private EventHandler<PacketTransmittedEventArgs> _packetTransmitted;

		private EventHandler<EventArgs> _errorOccurred = delegate {};

		public event EventHandler<EventArgs> Error
		{
			add { _errorOccurred += value; }
			remove { _errorOccurred -= value; }
		}

		/// <summary>
		/// Gets global USB error information.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Error event arguments.</param>
		private void ErrorHandler(object sender, UsbError e)
		{
			EventHelper.TriggerEvent(_errorOccurred, this, EventArgs.Empty);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TransportUsb"/> class.
		/// </summary>
		/// <param name="usbDevice">The usb device.</param>
		/// <param name="threadPriority">(Optional) transport thread priority</param>
		public TransportUsb(UsbDevice usbDevice, ThreadPriority threadPriority = ThreadPriority.AboveNormal)
		{
			_identifier = usbDevice.Info.SerialString;
			Log = LogManager.GetLogger("Talralor.Bluetooth.Hci.Usb.TransportUsb(" + Identifier + ")");

			UsbDevice = usbDevice;

			_eventReceivedQueue = new Queue<byte[]>();
			_eventBuffer = new byte[BufferMaximumSize];
			_eventBufferPending = false;
			_eventBufferCount = 0;
			_eventBufferExpectedBytes = 0;
			_eventReceivedEvent = new AutoResetEvent(initialState: false);
			_eventBufferTimeoutEvent = new AutoResetEvent(initialState: false);

			_aclReceivedQueue = new Queue<byte[]>();
			_aclBuffer = new byte[BufferMaximumSize];
			_aclBufferPending = false;
			_aclBufferCount = 0;
			_aclBufferExpectedBytes = 0;
			_aclReceivedEvent = new AutoResetEvent(initialState: false);
			_aclBufferTimeoutEvent = new AutoResetEvent(initialState: false);

			//Check if we are already opened. We are already opened if someone called
			//this method with the same IUsbDevice multiple times.
			if (!UsbDevice.IsOpen)
			{
				UsbDevice.Open();
			}

			var wholeUsbDevice = UsbDevice as IUsbDevice;

			if (wholeUsbDevice != null)
			{
				// This is a 'whole' USB device. Before it can be used, the desired configuration and interface must be selected.

				// Select config #1
				wholeUsbDevice.SetConfiguration(1);

				// Claim interface #0.
				wholeUsbDevice.ClaimInterface(0);
			}

			// HCI events arrive on IN endpoint 1 and ACL data on IN endpoint 2, each through its
			// own reader callback.
			HciEventEndpointReader = UsbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
			HciEventEndpointReader.DataReceived += HciEventEndpointReaderDataReceived;
			HciEventEndpointReader.DataReceivedEnabled = true;

			AclInputEndpointReader = UsbDevice.OpenEndpointReader(ReadEndpointID.Ep02);
			AclInputEndpointReader.DataReceived += AclInputEndpointReaderDataReceived;
			AclInputEndpointReader.DataReceivedEnabled = true;

			// Not all devices have 2 ACL output endpoints
			AclOutputEndpointWriter = UsbDevice.OpenEndpointWriter(WriteEndpointID.Ep02);
			// EndpointInfo is null when OUT endpoint 2 does not exist, so ACL output falls back to
			// OUT endpoint 1.
			if (AclOutputEndpointWriter.EndpointInfo == null)
			{
				AclOutputEndpointWriter = UsbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
			}

			// Hook the error event to the device so you can get usb error info
			UsbDevice.UsbErrorEvent += ErrorHandler;

			// Fire-up the HCI decoder task
			_hciDecoderTaskCancellationTokenSource = new CancellationTokenSource();

			// One dedicated thread does all packet reassembly, so the buffer, count and pending
			// fields need no locking.
			_hciDecoderTask = new Thread(HciDecoderTask)
			{
				Priority = threadPriority,
				Name = "TransportUsb",
			};

			_hciDecoderTask.Start();
		}

		/// <summary>
		/// Transmit a packet over Usb to the Bluetooth controller.
		/// </summary>
		/// <param name="frame">The packet to transmit.</param>
		public void Transmit(HciPacket frame)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("TransportUsb", "TransportUsb object already disposed.");
			}

			// Locking serializes transmissions, so the chunks of two ACL frames never interleave
			// on the endpoint.
			lock (this)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(string.Format("TX ({0})", frame));
				}

				if (_packetTransmitted != null)
				{
					EventHelper.TriggerEvent(_packetTransmitted, this, new PacketTransmittedEventArgs(frame));
				}

				switch (frame.PacketType)
				{
					case HciPacketType.Command:
					{
						int bytesWritten;

						// HCI commands go to the device as a class-specific control transfer on
						// the default endpoint, not through an endpoint writer.
						var setup = new UsbSetupPacket((byte)(UsbCtrlFlags.Recipient_Device | UsbCtrlFlags.RequestType_Class | UsbCtrlFlags.Direction_Out), 0x00, 0x0000, 0x00, 0x0000);

						if (!UsbDevice.ControlTransfer(ref setup, frame.PacketData, frame.PacketData.Length, out bytesWritten))
						{
							const string errorMessage = "USB HCI command transmit failed";

							Log.Error(errorMessage);

							throw new Exception(errorMessage);
						}

						// A short control write is treated as a failure, because the controller
						// would see a truncated command.
						if (bytesWritten != frame.PacketData.Length)
						{
							string errorMessage = String.Format("USB HCI command transmit failed with unexpected byte count (Expected:{0}, Actual:{1})", frame.PacketData.Length, bytesWritten);

							Log.Error(errorMessage);

							throw new Exception(errorMessage);
						}
					}
						break;

					case HciPacketType.AclDataPacket:
					{
						int bytesTransferred = 0;

						while (bytesTransferred < frame.PacketData.Length)
						{
							// Each write is capped at the endpoint's maximum packet size. For
							// example, 100 bytes with a 64-byte maximum are sent as 64 bytes, then
							// 36.
							int bytesToWrite = Math.Min(AclOutputEndpointWriter.EndpointInfo.Descriptor.MaxPacketSize, frame.PacketData.Length - bytesTransferred);
							int bytesWritten;

							ErrorCode errorCode = AclOutputEndpointWriter.Write(frame.PacketData, bytesTransferred, bytesToWrite, 2000, out bytesWritten);

							if (errorCode != ErrorCode.None)
							{
								string errorMessage = "USB ACL data transmit failed ('" + UsbDevice.LastErrorString + "')";

								Log.Error(errorMessage);

								throw new Exception(errorMessage);
							}

							// Without this check, a write that reports success but moves nothing
							// would loop forever.
							if (bytesWritten == 0)
							{
								const string errorMessage = "USB ACL data transfer terminated with 0 bytes written";

								Log.Error(errorMessage);

								throw new Exception(errorMessage);
							}

							bytesTransferred += bytesWritten;
						}
					}
						break;

					default:
					{
						string errorMessage = String.Format("USB transmit of packet type '{0}' not supported", frame.PacketType);

						Log.Error(errorMessage);

						throw new Exception(errorMessage);
					}
				}
			}
		}

		/// <summary>
		/// This runs on the reader's thread. The bytes are copied because the library's buffer may
		/// be reused for the next transfer.
		/// </summary>
		private void HciEventEndpointReaderDataReceived(object sender, EndpointDataEventArgs e)
		{
			lock (_eventReceivedQueue)
			{
				// Copy the buffer 
				var data = new byte[e.Count];

				Array.Copy(e.Buffer, 0, data, 0, e.Count);

				// Queue the data for processing
				_eventReceivedQueue.Enqueue(data);
			}

			// Notify task that there is data ready for processing
			_eventReceivedEvent.Set();
		}

		private void AclInputEndpointReaderDataReceived(object sender, EndpointDataEventArgs e)
		{
			lock (_aclReceivedQueue)
			{
				// Copy the buffer 
				var data = new byte[e.Count];

				Array.Copy(e.Buffer, 0, data, 0, e.Count);

				// Queue the data for processing
				_aclReceivedQueue.Enqueue(data);
			}

			// Notify task that there is data ready for processing
			_aclReceivedEvent.Set();
		}

		/// <summary>
		/// Decoder task.
		/// </summary>
		private void HciDecoderTask()
		{
			try
			{
				WaitHandle[] waitHandles = { _eventReceivedEvent, _eventBufferTimeoutEvent, _aclReceivedEvent, _aclBufferTimeoutEvent, _hciDecoderTaskCancellationTokenSource.Token.WaitHandle };

				do
				{
					// WaitAny reports the lowest signalled index, so event data and event timeouts
					// are handled before ACL data. Cancellation is handled last.
					int index = WaitHandle.WaitAny(waitHandles);

					if (index < 0 || index >= waitHandles.Length)
					{
						continue;
					}

					if (waitHandles[index] == _eventReceivedEvent)
					{
						// One queued transfer is processed per wake-up.
						Queue<byte[]> eventBuffers = _eventReceivedQueue;

						bool eventPending;
						byte[] buffer;

						lock (eventBuffers)
						{
							buffer = _eventReceivedQueue.Count > 0 ? _eventReceivedQueue.Dequeue() : null;
							eventPending = _eventReceivedQueue.Count > 0;
						}

						if (buffer != null)
						{
							foreach (byte @byte in buffer)
							{
								ByteReceivedEventHandler(@byte);
							}
						}

						// An AutoResetEvent collapses several Set calls into one wake-up, so it is
						// signalled again while transfers remain queued.
						if (eventPending)
						{
							_eventReceivedEvent.Set();
						}
					}
					else if (waitHandles[index] == _eventBufferTimeoutEvent)
					{
						Log.Warn("HCI event packet timeout");

						// Drops the partial event packet, so the next byte is read as a new
						// header.
						ResetEventBuffer();
					}
					else if (waitHandles[index] == _aclReceivedEvent)
					{
						Queue<byte[]> aclBuffers = _aclReceivedQueue;

						bool aclPending;
						byte[] buffer;

						lock (aclBuffers)
						{
							buffer = _aclReceivedQueue.Count > 0 ? _aclReceivedQueue.Dequeue() : null;
							aclPending = _aclReceivedQueue.Count > 0;
						}

						if (buffer != null)
						{
							foreach (byte @byte in buffer)
							{
								ByteReceivedAclHandler(@byte);
							}
						}

						if (aclPending)
						{
							_aclReceivedEvent.Set();
						}
					}
					else if (waitHandles[index] == _aclBufferTimeoutEvent)
					{
						Log.Warn("ACL input packet timeout");

						ResetAclBuffer();
					}
				}
				while (!_hciDecoderTaskCancellationTokenSource.IsCancellationRequested);

				Log.Debug("HCI Decoder Task completed");
			}
			// This is thrown when we are disposing the USB interface.
			catch (ObjectDisposedException)
			{
			}
			catch (AggregateException)
			{
			}
			catch (Exception exception)
			{
				Log.Fatal(ToString() + " - HCI Decoder Task failed", exception);
			}
		}

		/// <summary>
		/// Reset byte reception
		/// </summary>
		private void ResetEventBuffer()
		{
			// Close the packet timer.
			_eventBufferTimer?.Dispose();
			_eventBufferTimer = null;

			_eventBufferPending = false;
			_eventBufferCount = 0;
		}

		/// <summary>
		/// Rebuilds one HCI event packet byte by byte. The layout is an event code, a parameter
		/// length, then that many parameter bytes.
		/// </summary>
		private void ByteReceivedEventHandler(byte data)
		{
			if (!_eventBufferPending)
			{
				_eventBufferCount = 0;
				_eventBufferPending = true;

				// A one-shot timer (period -1) starts on the first byte of a packet. If the packet
				// is not complete within 250 ms, the timeout handle wakes the decoder, which
				// discards the partial bytes.
				_eventBufferTimer = new Timer(EventPacketReadTimerExpired, null, EventBufferTimeout, -1);
			}

			// Rx data is read 1 byte at a time
			_eventBuffer[_eventBufferCount++] = data;

			// Header is 1 byte event code | 1 byte parameter length
			if (_eventBufferCount >= 2)
			{
				if (_eventBufferCount == 2)
				{
					// The total length is the 2-byte header plus the parameter length, e.g. a
					// length byte of 4 gives 6. It can reach 257, which exceeds the initial
					// 255-byte buffer.
					_eventBufferExpectedBytes = 2 + data;

					if (_eventBufferExpectedBytes > _eventBuffer.Length)
					{
						// The buffer only ever grows and keeps its larger size for later packets.
						Array.Resize(ref _eventBuffer, _eventBufferExpectedBytes);
					}
				}
				if (_eventBufferCount >= _eventBufferExpectedBytes)
				{
					HciEventPacket hciPacket = null;

					try
					{
						hciPacket = new HciEventPacket(_eventBuffer, 0, _eventBufferExpectedBytes);

						if (Log.Level >= LogLevel.Debug)
						{
							Log.Debug(string.Format("RX ({0})", hciPacket));
						}

						EventHelper.TriggerEvent(_packetReceived, this, new PacketReceivedEventArgs(hciPacket));
					}
					catch (Exception exception)
					{
						Log.Error("HCI event packet decoded but failed to create object", exception);
					}

					ResetEventBuffer();
				}
			}
		}

		/// <summary>
		/// HCI event packet read timer expired.
		/// </summary>
		private void EventPacketReadTimerExpired(object state)
		{
			// The timer fires on a thread-pool thread. It only signals, leaving the buffer reset
			// to the decoder thread.
			_eventBufferTimeoutEvent.Set();
		}

		/// <summary>
		/// Reset byte reception
		/// </summary>
		private void ResetAclBuffer()
		{
			// Close the packet timer.
			_aclBufferTimer?.Dispose();
			_aclBufferTimer = null;

			_aclBufferPending = false;
			_aclBufferCount = 0;
		}

		/// <summary>
		/// Rebuilds one ACL data packet. The 4-byte header is a 2-byte handle followed by a 2-byte
		/// little-endian data length.
		/// </summary>
		private void ByteReceivedAclHandler(byte data)
		{
			if (!_aclBufferPending)
			{
				_aclBufferCount = 0;
				_aclBufferPending = true;

				_aclBufferTimer = new Timer(AclPacketReadTimerExpired, null, EventBufferTimeout, -1);
			}

			// Rx data is read 1 byte at a time
			_aclBuffer[_aclBufferCount++] = data;

			if (_aclBufferCount >= 4)
			{
				if (_aclBufferCount == 4)
				{
					// Get the Data total length - Header is 2 bytes handle | 2 bytes length
					_aclBufferExpectedBytes = 4 + BufferAccess.ReadUInt16LittleEndian(_aclBuffer, 2);

					if (_aclBufferExpectedBytes > _aclBuffer.Length)
					{
						Array.Resize(ref _aclBuffer, _aclBufferExpectedBytes);
					}
				}
				if (_aclBufferCount >= _aclBufferExpectedBytes)
				{
					HciAclDataPacket hciPacket = null;

					try
					{
						// On completion the count equals the expected total, because each byte is
						// checked as it arrives.
						hciPacket = new HciAclDataPacket(_aclBuffer, 0, _aclBufferCount);

						if (Log.Level >= LogLevel.Debug)
						{
							Log.Debug(string.Format("RX ({0})", hciPacket));
						}

						EventHelper.TriggerEvent(_packetReceived, this, new PacketReceivedEventArgs(hciPacket));
					}
					catch (Exception exception)
					{
						Log.Error("HCI ACL packet decoded but failed to create object", exception);
					}

					ResetAclBuffer();
				}
			}
		}

		/// <summary>
		/// ACL packet read timer expired.
		/// </summary>
		private void AclPacketReadTimerExpired(object state)
		{
			// The ACL timer uses the same 250 ms limit as events.
			_aclBufferTimeoutEvent.Set();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing,
		/// releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The flag is set under the same lock as Transmit, so a send already in progress
			// finishes before disposal continues. A second Dispose call returns at once.
			lock (this)
			{
				if (_disposed)
				{
					return;
				}

				_disposed = true;
			}

			// Callbacks are detached first, so no new data is queued while the device is closed.
			HciEventEndpointReader.DataReceived -= HciEventEndpointReaderDataReceived;
			HciEventEndpointReader.DataReceivedEnabled = false;

			AclInputEndpointReader.DataReceived -= AclInputEndpointReaderDataReceived;
			AclInputEndpointReader.DataReceivedEnabled = false;

			if (UsbDevice != null)
			{
				// Unregister for the device error events
				UsbDevice.UsbErrorEvent -= ErrorHandler;

				if (UsbDevice.IsOpen)
				{
					// If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
					// it exposes an IUsbDevice interface. If not (WinUSB) the 
					// 'wholeUsbDevice' variable will be null indicating this is 
					// an interface of a device; it does not require or support 
					// configuration and interface selection.
					var wholeUsbDevice = UsbDevice as IUsbDevice;

					if (wholeUsbDevice != null)
					{
						// Release interface #0.
						wholeUsbDevice.ReleaseInterface(0);
					}

					UsbDevice.Close();
				}
			}

			UsbDevice = null;

			UsbDevice.Exit();

			// Cancelling signals the token's wait handle, which wakes the decoder thread. Join
			// then waits for that thread to leave its loop.
			_hciDecoderTaskCancellationTokenSource?.Cancel();

			_hciDecoderTask?.Join();
			_hciDecoderTask = null;

			_hciDecoderTaskCancellationTokenSource?.Dispose();
			_hciDecoderTaskCancellationTokenSource = null;

			Log?.Dispose();
		}
	}
}
