/*
 * Builds outgoing byte payloads and moves framed messages over a serial connection. DataBlock is a
 * byte list whose Add overloads append values in little-endian order through Utility. Dongle lays
 * a Frame out as header, parameters and an inverted CRC. It COBS-encodes the result and sends it
 * between zero bytes. Its receive handler collects the bytes between zeros, decodes and checks
 * them the same way, and raises FrameReceived with a rebuilt Frame. Transmits are serialised by a
 * lock on the Dongle. Received bytes are handled on the connection's thread, and the receive
 * buffer fields carry state from one chunk to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using COBS = Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC.Cobs;

namespace Talralor.BleLibrary.BriraVo.Driver
{
	public class DataBlock : List<byte>
	{
		/// <summary>
		/// C# picks this overload over the List&lt;byte&gt; one when the argument is a DataBlock,
		/// and it appends the bytes unchanged.
		/// </summary>
		public void Add(DataBlock block)
		{
			this.AddRange(block);
		}

		public void Add(bool value)
		{
			this.Add(value ? (byte)1 : (byte)0);
		}

		/// <summary>
		/// Calls base.Add because this.Add with a byte argument would bind to this same overload
		/// and recurse without end.
		/// </summary>
		public void Add(byte value)
		{
			base.Add(value);
		}

		/// <summary>
		/// Appends two bytes, low byte first; for example -2 gives 0xFE, 0xFF.
		/// </summary>
		public void Add(short value)
		{
			var buffer = new byte[2];
			Utility.WriteInt16LittleEndian(value, buffer, 0);
			this.AddRange(buffer);
		}

		public void Add(ushort value)
		{
			var buffer = new byte[2];
			Utility.WriteUInt16LittleEndian(value, buffer, 0);
			this.AddRange(buffer);
		}

		public void Add(int value)
		{
			var buffer = new byte[4];
			Utility.WriteInt32LittleEndian(value, buffer, 0);
			this.AddRange(buffer);
		}

		/// <summary>
		/// Appends four bytes with the low byte first, so 0x12345678 gives 0x78, 0x56, 0x34, 0x12.
		/// </summary>
		public void Add(uint value)
		{
			var buffer = new byte[4];
			Utility.WriteUInt32LittleEndian(value, buffer, 0);
			this.AddRange(buffer);
		}

		public void Add(byte[] value)
		{
			this.AddRange(value);
		}

		/// <summary>
		/// Each element takes two bytes and no count prefix is written, so {0x1234, 0x0001} appends
		/// 0x34, 0x12, 0x01, 0x00.
		/// </summary>
		public void Add(ushort[] value)
		{
			foreach (var item in value)
			{
				this.Add(item);
			}
		}

		public void Add(uint[] value)
		{
			foreach (var item in value)
			{
				this.Add(item);
			}
		}

		public void Add(List<byte> value)
		{
			foreach (var item in value)
			{
				this.Add(item);
			}
		}

		/// <summary>
		/// Appends whatever Encode returns, in the order it returns it.
		/// </summary>
		public void Add(IEncodable value)
		{
			this.AddRange(value.Encode());
		}
	}

	public class Dongle : IDisposable
	{
		/// <summary>
		/// Starts with an empty delegate so raising the event needs no null check when nobody has
		/// subscribed.
		/// </summary>
		public event EventHandler<FrameReceivedEventArgs> FrameReceived = delegate { };
		private Talralor.DotNETLibrary.Communication.Serial.Driver.IConnection mConnection;
		private readonly Talralor.DotNETLibrary.Log.ILog mLog;
		public Talralor.DotNETLibrary.Log.ILog Log { get { return this.mLog; } }

		/// <summary>
		/// Holds the COBS-encoded bytes of the frame being received, and mRxBufferIndex counts the
		/// bytes stored so far. A null buffer means bytes are skipped until the next zero.
		/// </summary>
		private byte[] mRxBuffer;
		private int mRxBufferIndex;

		public Dongle(String comPort) : this(new SerialPortConnection(comPort))
		{
		}

		/// <summary>
		/// Works over a connection that is already open: frames go out through TransmitData and
		/// come in through DataReceived.
		/// </summary>
		internal Dongle(Talralor.DotNETLibrary.Communication.Serial.Driver.IConnection connection)
		{
			this.mLog = Talralor.DotNETLibrary.Log.LogManager.GetLogger("BriraVo.RSL10.Driver.Dongle");
			this.mRxBufferIndex = 0;

			this.mConnection = connection;
			// Receive handling starts as soon as the handler is attached, so a frame that arrives
			// before the caller subscribes goes only to the empty delegate.
			this.mConnection.DataReceived += _UartRxHandler;
		}

		/// <summary>
		/// Before encoding, the frame is laid out as the message id (2 bytes), destination type and
		/// instance, source type and instance, parameter length (2 bytes), the parameters, then the
		/// complemented CRC. Multi-byte fields are little endian. With no parameters the raw frame
		/// is 10 bytes.
		/// </summary>
		public void TransmitFrame(Frame frame)
		{
			// The lock keeps frames from concurrent callers from interleaving on the connection.
			lock (this)
			{
				var rawFrame = new byte[Frame.HeaderLength + frame.ParameterData.Length + Frame.CrcLength];

				Utility.WriteUInt16LittleEndian((ushort)frame.Id, rawFrame, 0);
				rawFrame[2] = (byte)frame.DestinationTask.Type;
				rawFrame[3] = frame.DestinationTask.Instance;
				rawFrame[4] = (byte)frame.SourceTask.Type;
				rawFrame[5] = frame.SourceTask.Instance;
				Utility.WriteUInt16LittleEndian((ushort)frame.ParameterData.Length, rawFrame, 6);
				if (frame.ParameterData.Length > 0)
				{
					Array.Copy(frame.ParameterData, 0, rawFrame, 8, frame.ParameterData.Length);
				}
				// The CRC covers the header and parameters and is stored inverted; the receiver
				// recomputes and inverts it the same way before comparing.
				Utility.WriteUInt16LittleEndian((ushort)~_CalculateCRC(rawFrame, 0, Frame.HeaderLength + frame.ParameterData.Length), rawFrame, Frame.HeaderLength + frame.ParameterData.Length);

				// COBS leaves no zero bytes in the encoded data, so zero can mark frame edges. A
				// zero is sent both before and after the frame, so the receiver can find a frame
				// start after stray data.
				var encodedFrame = COBS.Encode(rawFrame);
				var frameData = new byte[1 + encodedFrame.Count() + 1];
				frameData[0] = 0;
				Array.Copy(encodedFrame.ToArray(), 0, frameData, 1, encodedFrame.Count());
				frameData[1 + encodedFrame.Count()] = 0;

				this.mConnection.TransmitData(frameData, 0, frameData.Length);
			}
		}

		/// <summary>
		/// Runs on the connection's receive thread. The buffer is null until the first zero byte,
		/// so any data before it is discarded.
		/// </summary>
		private void _UartRxHandler(object sender, Talralor.DotNETLibrary.Communication.Serial.Driver.DataReceivedEventArgs e)
		{
			try
			{
				var data = e.Data;
				for (var i = 0; i < data.Length; ++i)
				{
					var b = data[i];
					if (b == 0)
					{ // END
						// Back-to-back zeros, one frame's end followed by the next frame's start,
						// reach this point with an empty buffer and only reset it.
						if (this.mRxBuffer != null && this.mRxBufferIndex > 0)
						{
							var encodedFrame = new List<byte>();
							for (var j = 0; j < this.mRxBufferIndex; ++j)
							{
								encodedFrame.Add(this.mRxBuffer[j]);
							}
							var frame = COBS.Decode(encodedFrame.ToArray());
							// Fewer than 10 bytes cannot hold a header and a CRC. Otherwise the
							// last two bytes must equal the complemented CRC of all the bytes
							// before them.
							if (frame.Count() < Frame.HeaderLength + Frame.CrcLength)
							{
								this.Log.Warn("Received frame is too short");
							}
							else if ((ushort)~_CalculateCRC(frame, 0, frame.Length - Frame.CrcLength) != Utility.ReadUInt16LittleEndian(frame, frame.Length - Frame.CrcLength))
							{
								this.Log.Warn("Received frame with invalid CRC");
							}
							else
							{
								Frame f = null;
								try
								{
									var id = Utility.ReadUInt16LittleEndian(frame, 0);
									var destinationTask = new TaskId((TaskType)frame[2], frame[3]);
									var sourceTask = new TaskId((TaskType)frame[4], frame[5]);
									var parameterLength = Utility.ReadUInt16LittleEndian(frame, 6);
									// Bytes past the declared parameter length are accepted but
									// not read. A declared length longer than the frame throws,
									// and the exception is logged below.
									if (frame.Length < Frame.HeaderLength + parameterLength + Frame.CrcLength)
									{
										throw new Exception("Frame has unexpected length");
									}
									var parameterData = new byte[parameterLength];
									if (parameterLength > 0)
									{
										Array.Copy(frame, Frame.HeaderLength, parameterData, 0, parameterLength);
									}
									// Frame takes the source task before the destination task, the
									// reverse of their order on the wire.
									f = new Frame((MessageId)id, sourceTask, destinationTask, parameterData);
								}
								catch (Exception)
								{
									this.Log.WarnFormat("Invalid frame payload (0x{0})!", Utility.BinaryToString(frame, 0, frame.Length - Frame.CrcLength));
								}

								if (f != null)
								{
									// Signal frame event
									try
									{
										// A subscriber that throws is logged here, so the
										// remaining bytes of this chunk are still processed.
										this.FrameReceived(this, new FrameReceivedEventArgs(f));
									}
									catch (Exception ex)
									{
										this.Log.Warn("Exception in FrameReceived handler", ex);
									}
								}
							}
						}
						// Every zero opens a fresh 512-byte buffer; this is what ends the skipping
						// state at start-up or after an overrun.
						this.mRxBuffer = new byte[512];
						this.mRxBufferIndex = 0;
					}
					else
					{
						if (this.mRxBuffer != null)
						{
							if (this.mRxBufferIndex < this.mRxBuffer.Length)
							{
								this.mRxBuffer[this.mRxBufferIndex++] = b;
							}
							else
							{ // Buffer overrun, start over
								this.Log.Warn("RX buffer overrun");
								// Dropping the buffer discards the partial frame, and each further
								// byte until the next zero logs a not-in-a-frame warning.
								this.mRxBuffer = null;
								this.mRxBufferIndex = 0;
							}
						}
						else
						{
							this.Log.Warn("Received data while not in a frame");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Reached only if something outside the inner handlers throws. The rest of the
				// chunk is then not processed, but the buffer state is kept for the next chunk.
				this.Log.Warn("Failed to read from serial port", ex);
			}
		}

		public void Dispose()
		{
			if (this.mConnection != null)
			{
				// Unsubscribing before Close stops further receive callbacks, and clearing the
				// field makes a second Dispose do nothing.
				this.mConnection.DataReceived -= _UartRxHandler;
				this.mConnection.Close();
				this.mConnection = null;
			}
		}

		private ushort _CalculateCRC(byte[] buffer, int offset, int length)
		{
			// Byte-wise CRC-16 starting at 0xFFFF. For one zero byte, d starts at 0xFF and 0xFF ^
			// 0xFF0 truncates to 0x0F. The crc then becomes 0x00FF ^ 0x78 ^ 0x0F00 = 0x0F87, which
			// is sent inverted as 0x78, 0xF0. A zero length returns 0xFFFF, whose complement is 0.
			ushort crc = 0xFFFF;
			for (int i = 0; i < length; i++)
			{
				byte d = (byte)(crc ^ buffer[offset + i]);
				d = (byte)(d ^ (d << 4));
				d = (byte)(d & 255);
				crc = (ushort)((crc >> 8) ^ (d >> 4) ^ (d << 3) ^ (d << 8));
			}
			return crc;
		}
	}
}
