using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Linq;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol.HDLC
{
	/// <summary>
	/// A protocol implementing HDLC-based framing with byte-stuffing.
	/// </summary>
	public class Protocol<TFrame> : IProtocol<TFrame>, IDisposable where TFrame : IFrame
	{
		/// <summary>
		/// Declaration of the FrameReceived event.
		/// </summary>
		public event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived = delegate { };
		/// <summary>
		/// Declaration of the FrameTransmitted event.
		/// </summary>
		public event EventHandler<FrameTransmittedEventArgs<TFrame>> FrameTransmitted = delegate { };

		/// <summary>
		/// The maximum Frame size
		/// </summary>
		public int MaxFrameSize { get { return _MaxFrameSize; } }

		/// <summary>
		/// Indicates if the transmission and reception of data is currently suspended.
		/// </summary>
		public bool Suspended { get; private set; }

		/// <summary>
		/// Used to log wire traffic.
		/// </summary>
		public ILog Log
		{
			get { return _log; }
		}

		#region Constants

		/// <summary>
		/// Size of the receive buffer. The unstuffed payload plus its CRC must fit in this many
		/// bytes, or the frame is dropped as an overflow.
		/// </summary>
		private const int DefaultMaxFrameSize = 65536;
		private const byte FlagValue = 0x7E;            // flag byte - marks frame boundaries
		private const byte ControlEscape = 0x7D;        // control escape byte - marks escaped sequences
		private const byte EscapeXOR = 0x20;            // escaped bytes are inverted by XOR-ing with this mask

		#endregion

		#region Member variables

		private readonly IConnection _connection;

		private readonly ICrcProvider _crcProvider;

		private Func<byte[], TFrame> _createFrameFunction;

		private readonly EventHandler<DataReceivedEventArgs> _eventHandler;

		private State _state;

		private readonly byte[] _rxBuffer;
		private int _rxIndex;
		private bool _isDisposed;
		
		private readonly int _MaxFrameSize;

		private readonly ILog _log;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new protocol instance.
		/// </summary>
		/// <param name="connection">IConnection implementation used for data transfer.</param>
		/// <param name="createFrameFunction">Used to create TFrame objects from the received raw byte arrays.</param>
		public Protocol(IConnection connection, Func<byte[], TFrame> createFrameFunction)
			: this(connection, new Crc8Provider(0x31, 0xFF, 0x00, true, true), createFrameFunction)
		{
		}

		/// <summary>
		/// Creates a new protocol instance.
		/// </summary>
		/// <param name="connection">IConnection implementation used for data transfer.</param>
		/// <param name="crcProvider">The used ICrcProvider implementation.</param>
		/// <param name="createFrameFunction">Used to create TFrame objects from the received raw byte arrays.</param>
		public Protocol(IConnection connection, ICrcProvider crcProvider, Func<byte[], TFrame> createFrameFunction)
		{
			// The connection's ToString is part of the logger name, so instances on different
			// connections log under separate names.
			_log = LogManager.GetLogger("Talralor.DotNETLibrary.Communication.Serial.Protocol.HDLC.Protocol[" + connection.ToString() + "]");
			_connection = connection;
			_crcProvider = crcProvider;
			_createFrameFunction = createFrameFunction;
			_MaxFrameSize = DefaultMaxFrameSize;
			Suspended = false;
			// The handler is stored once and reused for every += and -=, so Suspend, Resume and
			// Dispose always attach and detach the same delegate.
			_eventHandler = _connection_DataReceived;
			_rxIndex = 0;
			// Holds unstuffed bytes only: escape bytes are removed before storing, and the
			// trailing CRC bytes are kept.
			_rxBuffer = new byte[MaxFrameSize];
			_state = State.Idle;

			// Subscribing last means data arriving during construction finds every field already
			// set.
			_connection.DataReceived += _eventHandler;
		}

		#endregion

		#region Protocol Implementation

		/// <summary>
		/// Resumes the transmission and reception of data after a suspension.
		/// </summary>
		/// <seealso cref="Suspended"/>
		/// <seealso cref="Suspend()"/>
		public void Resume()
		{
			DisposedCheck();

			if (!Suspended)
			{
				return;
			}

			// Any partial frame from before the suspension is discarded, and the parser waits for
			// a fresh flag, so old and new bytes never join into one frame.
			_state = State.Idle;
			_rxIndex = 0;

			// The Suspended check above keeps this from subscribing twice, which would parse every
			// chunk twice.
			_connection.DataReceived += _eventHandler;
			Suspended = false;
		}

		/// <summary>
		/// Suspends the transmission and reception of data.
		/// </summary>
		/// <seealso cref="Suspended"/>
		/// <seealso cref="Resume()"/>
		public void Suspend()
		{
			DisposedCheck();

			if (Suspended)
			{
				return;
			}

			_connection.DataReceived -= _eventHandler;
			Suspended = true;
		}

		/// <summary>
		/// Transmits a frame via the underlying <see cref="IConnection"/> instance used on construction.
		/// </summary>
		/// <param name="frame">The TFrame instance to transmit.</param>
		public void TransmitFrame(TFrame frame)
		{
			DisposedCheck();

			// Make this method thread-safe so that multiple framese sent from different threads 
			// aren't mixed in the frame transmission process
			lock (this)
			{
				// Subframe could consist of the following parts:
				// Byte stuffed payload with...
				// ... double payload length (each byte will be encoded within 2 bytes in the worst case)
				// + Frame start flag
				// + Max. byte stuffed CRC length
				// + Frame end flag
				byte[] frameTX = new byte[frame.Data.Length * 2 + 1 + _crcProvider.CrcLength * 2 + 1];

				// Worst case for a 3-byte payload with a 1-byte CRC: 3*2 + 1 + 1*2 + 1 = 10 bytes.
				// idx ends at the real length, which is what gets sent.
				int idx = 0;
				frameTX[idx++] = FlagValue;

				// Apply byte stuffing for all relevant characters
				for (int i = 0; i < frame.Data.Length; i++)
				{
					byte value = frame.Data[i];
					// Only the flag and escape values are stuffed. 0x7E goes out as 7D 5E and 0x7D
					// as 7D 5D, so a flag byte on the wire always marks a boundary.
					if (value == FlagValue || value == ControlEscape)
					{
						frameTX[idx++] = ControlEscape;
						value = (byte)(value ^ EscapeXOR);
					}
					frameTX[idx++] = value;
				}

				// Apply byte stuffing to CRC bytes
				foreach (byte checksum in _crcProvider.Calculate(frame.Data, 0, frame.Data.Length))
				{
					// The CRC is computed over the unstuffed payload. Its bytes can equal a flag
					// or escape value, so they are stuffed the same way.
					byte b = checksum;
					if (b == FlagValue || b == ControlEscape)
					{
						frameTX[idx++] = ControlEscape;
						b = (byte)(b ^ EscapeXOR);
					}
					frameTX[idx++] = b;
				}
				frameTX[idx++] = FlagValue;
				// The level check avoids formatting the frame when debug logging is off.
				if (Log.Level >= LogLevel.Debug)
				{
					this.Log.DebugFormat("TX - {0}", frame);
				}

				// Transmit subframe
				_connection.TransmitData(frameTX, 0, idx);

				// The event is raised while the lock is held. Handlers run before another thread
				// can send, and a blocking handler holds up every sender.
				EventHelper.TriggerEvent(FrameTransmitted, this, new FrameTransmittedEventArgs<TFrame>(frame));
			}
		}

		#endregion

		#region Receive Parser

		/// <summary>
		/// Parses the byte stream for the HDLC start and end signals and starts processing the contained data.
		/// </summary>
		private void ParseBytestream(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				byte value = data[i];

				// Check if this is a frame boundary
				if (value == FlagValue)
				{
					// A flag closes the current frame when Receiving; in any other state it opens
					// one.
					switch (this._state)
					{
						case State.Receiving:
							// Check if data has been read since a new marker was found
							if (_rxIndex <= 0)
							{
								// Back-to-back flags produce empty frames. These are skipped and
								// the state stays Receiving.
								continue;
							}

							// Verify CRC
							if (_rxIndex <= _crcProvider.CrcLength)
							{
								// With CrcLength bytes or fewer there is no payload, so the frame
								// is dropped.
								_log.Warn("Received frame is too short");
							}
							else
							{
								// The last CrcLength bytes are the received CRC. For example, with
								// _rxIndex 5 and CrcLength 1, bytes 0-3 are checked against byte
								// 4.
								byte[] checksum = _crcProvider.Calculate(_rxBuffer, 0, _rxIndex - _crcProvider.CrcLength);
								if (CompareBytes(checksum, 0, _rxBuffer, _rxIndex - _crcProvider.CrcLength, _crcProvider.CrcLength))
								{
									// Create a new TFrame instance without the CRC value
									TFrame frame = default(TFrame);
									// A throwing create function only logs and drops this frame,
									// so parsing of the remaining bytes continues.
									try
									{
										// The payload is copied because _rxBuffer is reused for
										// the next frame.
										byte[] frameData = new byte[_rxIndex - _crcProvider.CrcLength];
										Array.Copy(_rxBuffer, 0, frameData, 0, frameData.Length);
										frame = _createFrameFunction(frameData);
									}
									catch (Exception)
									{
										this._log.WarnFormat("Invalid frame payload (0x{0})!", BinaryString.ToString(_rxBuffer, 0, _rxIndex - _crcProvider.CrcLength));
									}

									// This check is required since the create function could have returned null, indicating that it was responsible for processing the raw data
									if (frame != null)
									{
										if (Log.Level >= LogLevel.Debug)
										{
											this.Log.DebugFormat("RX - {0}", frame);
										}

										EventHelper.TriggerEvent<FrameReceivedEventArgs<TFrame>>(FrameReceived, this, new FrameReceivedEventArgs<TFrame>(frame));
									}
								}
								else
								{
									_log.WarnFormat("Frame RX: invalid checksum");

								}
							}

							// Reset buffer index
							_rxIndex = 0;
							// The state stays Receiving, so this closing flag also serves as the
							// opening flag of the next frame.
							break;

						// Either idle, escaped or overflow mode
						case State.Idle:
						case State.ReceivedEscape:
						// After an overflow, the rest of the oversized frame is ignored until this
						// next flag arrives.
						case State.Overflow:
							// We have read a valid frame start marker so begin processing it
							this._state = State.Receiving;
							break;
					}

					continue;
				}

				// Remove byte stuffing
				if (value == ControlEscape && _state == State.Receiving)
				{
					// The escape byte itself is not stored; only the byte after it is, once
					// un-XORed.
					_state = State.ReceivedEscape;
					continue;
				}

				// Invert bits for escaped data
				if (_state == State.ReceivedEscape)
				{
					// For example, 0x5E becomes 0x7E again.
					value = (byte)(value ^ EscapeXOR);
					_state = State.Receiving;
				}
				else if (this._state != State.Receiving)
				{
					// Do not accept any data until a begin of frame marker has been found
					continue;
				}

				// Check if the receive buffer has enough space left, if not restart frame reading
				if (_rxIndex >= _rxBuffer.Length)
				{
					// An oversized frame is discarded entirely. Overflow is not Receiving, so
					// later bytes are skipped until a flag.
					_rxIndex = 0;
					_state = State.Overflow;
					continue;
				}

				_rxBuffer[_rxIndex++] = value;
			}
		}

		/// <summary>
		/// Compares two byte arrays using their offsets and length.
		/// </summary>
		/// <returns>True if the memory sections are equal. Also returns false if one of the arrays is null.</returns>
		private bool CompareBytes(byte[] firstBuffer, int firstBufferOffset, byte[] secondBuffer, int secondBufferOffset, int count)
		{
			// Handle null references
			if (firstBuffer == null || secondBuffer == null)
			{
				// Returning false for nulls or ranges that don't fit makes such a CRC count as a
				// mismatch rather than throw.
				return false;
			}

			// Check if buffer sizes can accomodate the desired comparison range
			if (firstBuffer.Length - firstBufferOffset < count)
			{
				return false;
			}

			if (secondBuffer.Length - secondBufferOffset < count)
			{
				return false;
			}

			// Check each byte
			for (int i = 0; i < count; i++)
			{
				if (firstBuffer[i + firstBufferOffset] != secondBuffer[i + secondBufferOffset])
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Helpers

		private void DisposedCheck()
		{
			if (this._isDisposed)
			{
				throw new ObjectDisposedException("Protocol");
			}
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Callback for the protocols incoming data connection.
		/// </summary>
		private void _connection_DataReceived(object sender, DataReceivedEventArgs e)
		{
			// Parsing runs on whatever thread raises DataReceived. The parser state is not locked.
			ParseBytestream(e.Data);
		}

		#endregion

		#region Dispose

		// Dispose code according to http://msdn.microsoft.com/de-de/library/b1yfkh5e%28v=VS.80%29.aspx
		// and http://msdn.microsoft.com/de-de/library/ms244737%28v=VS.80%29.aspx

		/// <summary>
		/// Cleans up all unmanaged and managed resources allocated by this instance.
		/// </summary>
		public void Dispose()
		{
			// Encapsulate dispose() to ensure that it is called only once
			lock (this)
			{
				// Only the first caller gets past this check; later calls return without doing
				// anything.
				if (_isDisposed)
				{
					return;
				}

				_isDisposed = true;
			}

			// Detach from the connection and release the logger
			_connection.DataReceived -= _eventHandler;

			// The logger is disposed here, so Log must not be used after Dispose.
			this.Log.Dispose();
		}

		#endregion

		#region Sub-types

		/// <summary>
		/// Different states that the protocol instance can be in.
		/// </summary>
		private enum State
		{
			Idle,
			Receiving,
			ReceivedEscape,
			Overflow
		}

		#endregion
	}
}
