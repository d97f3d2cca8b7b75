/*
 * Frames outgoing data and parses incoming bytes in an HDLC-style byte-stuffed format. Each frame
 * sits between 0x7E flags, and any 0x7E or 0x7D in the payload or CRC is sent as 0x7D followed by
 * that byte XOR 0x20. TransmitFrame appends a one-byte CRC-8 (Maxim) to the data, stuffs the
 * result and sends it through the connection. Incoming chunks arrive through the connection's
 * DataReceived event and go to FrameReceiver. FrameReceiver is a state machine that keeps partial
 * frames in _buffer and _count across calls, checks the CRC, builds a frame with the supplied
 * factory and raises FrameReceived. Suspend and Resume detach and reattach the handler, and
 * Dispose suspends.
 */
using System;
using Talralor.DotNETLibrary.Communication.SerialConnection.Driver;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol.HDLC
{
   public class Protocol<TFrame> : IProtocol<TFrame>, IDisposable
      where TFrame : IFrame
   {
      private static readonly ILog Logger = LogManager.GetLogger(typeof (Protocol<TFrame>));
      /// <summary>
      /// Size of the receive buffer; a frame whose unescaped payload plus CRC exceeds it is
      /// dropped.
      /// </summary>
      private const int FrameDataMaximumLength = 65536;

      /// <summary>
      /// Both events start with an empty handler, so they can be raised without a null check.
      /// </summary>
      public event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived = (sender, e) => { };
      public event EventHandler<FrameTransmitedEventArgs<TFrame>> FrameTransmited = (sender, e) => { };
      public const int CrcLength = 1;

      /// <summary>
      /// SearchBeginFlag only waits for a flag; DiscardData is entered on buffer overflow and drops
      /// bytes until the next flag.
      /// </summary>
      private enum ReceiverState
      {
         SearchBeginFlag,
         ReceiveData,
         ReceiveEscapedData,
         DiscardData
      }

      #region const byte

      private const byte FlagSequence = 0x7E; // Begin + End Flag
      private const byte CommandResponse = 0x03; // Kommando und Response Feld
      private const byte ControlEscape = 0x7D; // Datentransparenz Flag
      private const byte SpecialCharacterStuffing = 0x20; // Datentransparenz Flag

      #endregion

      private readonly IConnection _connection;
      /// <summary>
      /// Turns the unescaped payload, CRC already stripped, into a frame; any exception it throws
      /// drops that frame.
      /// </summary>
      private Func<byte[], TFrame> _createFrameFunction;

      private readonly EventHandler<DataReceivedEventArgs> _dataReceivedEventHandler;

      #region FrameReceiver

      /// <summary>
      /// Receiver state, buffer and count persist between DataReceived calls, so a frame split
      /// across chunks is reassembled.
      /// </summary>
      private ReceiverState _receiveState;
      private readonly byte[] _buffer;
      private int _count;

      #endregion

      public Protocol(IConnection connection, Func<byte[], TFrame> createFrameFunction)
      {
         _connection = connection;
         // The delegate is stored once so that Suspend removes the same instance that was added.
         _dataReceivedEventHandler = DataReceived;
         _count = 0;
         _createFrameFunction = createFrameFunction;
         _receiveState = ReceiverState.SearchBeginFlag;
         _buffer = new byte[FrameDataMaximumLength];
         _connection.DataReceived += _dataReceivedEventHandler;
      }

      public void Resume()
      {
         // Any partial frame is dropped and flag search restarts, since bytes that arrived while
         // suspended were missed.
         _receiveState = ReceiverState.SearchBeginFlag;
         _count = 0;
         _connection.DataReceived += _dataReceivedEventHandler;
      }

      public void Suspend()
      {
         _connection.DataReceived -= _dataReceivedEventHandler;
      }

      public void TransmitFrame(TFrame frame)
      {
         lock (this)
         {
            int i = 0;
            // Worst case, every data byte and the CRC are escaped to two bytes, plus two flags; 3
            // data bytes give 6 + 1 + 2 + 1 = 10, and only the first i bytes are sent.
            var transmitBuffer = new byte[frame.Data.Length*2 + 1 + CrcLength*2 + 1];
            transmitBuffer[i++] = FlagSequence;
            for (int j = 0; j < frame.Data.Length; j++)
            {
               byte rawValue = frame.Data[j];
               switch (rawValue)
               {
                  case FlagSequence:
                     transmitBuffer[i++] = ControlEscape;
                     // 0x7E is sent as 0x7D 0x5E.
                     transmitBuffer[i++] = (FlagSequence^SpecialCharacterStuffing);
                     break;
                  case ControlEscape:
                     transmitBuffer[i++] = ControlEscape;
                     // 0x7D is sent as 0x7D 0x5D.
                     rawValue = (byte) (rawValue ^ SpecialCharacterStuffing);
                     transmitBuffer[i++] = rawValue;
                     break;
                  default:
                     transmitBuffer[i++] = rawValue;
                     break;
               }
            }
            // The CRC covers the unescaped data and is then stuffed like a data byte, so it cannot
            // be read as a flag.
            byte crc = new Crc.Crc8(Crc.Crc8Algorithm.Maxim).Calculate(frame.Data, 0, frame.Data.Length);
            switch (crc)
            {
                  case FlagSequence:
                     transmitBuffer[i++] = ControlEscape;
                     transmitBuffer[i++] = (FlagSequence^SpecialCharacterStuffing);
                     break;
                  case ControlEscape:
                     transmitBuffer[i++] = ControlEscape;
                     crc = (byte) (crc ^ SpecialCharacterStuffing);
                     transmitBuffer[i++] = crc;
                     break;
                  default:
                     transmitBuffer[i++] = crc;
                     break;
            }
            transmitBuffer[i++] = FlagSequence;

            Logger.DebugFormat("Sending Frame {0}...", frame);
            _connection.TransmitData(transmitBuffer, 0, i);
            // Subscriber exceptions are logged and swallowed, so the caller does not see an error
            // after the data has already gone out.
            try
            {
               FrameTransmited(this, new FrameTransmitedEventArgs<TFrame>(frame));
            }
            catch (Exception ex)
            {
               Logger.Warn("Unhandled Exception from Plugin occured", ex);
            }
         }
      }

      /// <summary>
      /// Frames on ReceivedBuffer from external Data by
      /// setting constant Flags and search for them, like FlagSequence,
      /// ControlEscape 
      /// </summary>
      /// <param name="buffer">Data in buffer</param>
      /// <param name="offset">Buffer index</param>
      /// <param name="count">Read Byte's from index</param>
      private void FrameReceiver(byte[] buffer, int offset, int count)
      {
         for (int i = 0; i < count; i++)
         {
            byte rawValue = buffer[offset + i];
            // An escape byte only counts inside a frame; in SearchBeginFlag or DiscardData a 0x7D
            // is ignored.
            if (rawValue == ControlEscape && _receiveState == ReceiverState.ReceiveData)
            {
               _receiveState = ReceiverState.ReceiveEscapedData;
            }
            else if (rawValue == FlagSequence)
            {
               // A flag outside a frame opens one. Inside a frame it closes the collected bytes;
               // with _count at 0, as with consecutive flags, nothing happens. The state stays
               // ReceiveData afterwards, so a closing flag also opens the next frame.
               if (_receiveState != ReceiverState.ReceiveData)
               {
                  _receiveState = ReceiverState.ReceiveData;
               }
               else if (_count > 0)
               {
                  // The last buffered byte is the received CRC and is compared with the CRC of the
                  // bytes before it. With _count 5, the CRC over bytes 0 to 3 is checked against
                  // byte 4. One byte or fewer cannot hold data plus a CRC.
                  if (_count <= CrcLength)
                  {
                     Logger.Warn("Discarding frame due to invalid frame size.");
                  }
                  else if (new Crc.Crc8(Crc.Crc8Algorithm.Maxim).Calculate(_buffer, 0, _count - CrcLength) == _buffer[_count - CrcLength])
                  {
                     TFrame frame = default(TFrame);
                     try
                     {
                        var frameData = new byte[_count - CrcLength];
                        Array.Copy(_buffer, 0, frameData, 0, frameData.Length);
                        // If the factory throws, frame keeps its default value and the null check
                        // below skips the event.
                        frame = _createFrameFunction(frameData);
                     }
                     catch (Exception )
                     {
                        Logger.WarnFormat("Received frame discartds due to unkown data command. \n {0}", BinaryString.ToString(_buffer, 0, _count - CrcLength));
                     }
                     if (frame != null)
                     {
                        Logger.DebugFormat("Received {0}.", frame);

                        try
                        {
                           FrameReceived(this, new FrameReceivedEventArgs<TFrame>(frame));
                        }
                        catch (Exception ex)
                        {
                           Logger.Warn("Unhandled Exception from Plugin occured", ex);
                        }
                     }
                  }
                  else
                  {
                     Logger.WarnFormat("Discarding frame figure due to invalid frame checksum.");
                  }
                  // Reset after every closing flag, whether the frame was accepted, rejected or
                  // dropped.
                  _count = 0;
               }
            }
            else if (_receiveState == ReceiverState.ReceiveData || _receiveState == ReceiverState.ReceiveEscapedData)
            {
               if (_receiveState == ReceiverState.ReceiveEscapedData)
               {
                  // Undoes the stuffing: 0x5E becomes 0x7E again and 0x5D becomes 0x7D.
                  rawValue = (byte)(rawValue ^ SpecialCharacterStuffing);
                  _receiveState = ReceiverState.ReceiveData;
               }

               // On overflow the partial frame is dropped and bytes are ignored until the next
               // flag, which then starts a new frame.
               if (_count >= _buffer.Length)
               {
                  _count = 0;
                  _receiveState = ReceiverState.DiscardData;
               }
               else
               {
                  _buffer[_count++] = rawValue;
               }
            }
         }
      }

      #region Events

      /// <summary>
      /// This event is get called, wenn ever new Data is received.
      /// 
      /// The data from the buffer is next send to the parser
      /// </summary>
      /// <param name="sender">Send from</param>
      /// <param name="e">includes Buffer, offset & Count</param>
      private void DataReceived(object sender, DataReceivedEventArgs e)
      {
         // Each received chunk goes straight to the parser with its offset and count.
         FrameReceiver(e.Buffer, e.Offset, e.Count);
      }

      #endregion

      #region Implementation of IDisposable

      public void Dispose()
      {
         // Only unsubscribes from the connection; the connection itself is left open.
         Suspend();
      }

      #endregion
   }
}
