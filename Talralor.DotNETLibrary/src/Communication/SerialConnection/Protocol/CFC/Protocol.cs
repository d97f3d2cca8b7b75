/*
 * Frames serial traffic. For sending, each frame's payload gets a complemented CRC-16 appended
 * little-endian, is COBS-encoded, and is wrapped in zero delimiter bytes before going to the
 * connection. For receiving, bytes from the connection's DataReceived event are collected between
 * zero bytes; at each delimiter they are COBS-decoded, checked against the trailing CRC, built
 * into a frame by the supplied factory, and raised through FrameReceived. Suspend and Resume
 * detach and reattach the receive handler, and the receive buffer and index persist between
 * events.
 */
using System;

using Talralor.DotNETLibrary.Communication.SerialConnection.Driver;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

using System.Linq;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol.CFC {
    /// <summary>
    /// Servcie communcication protocol
    /// </summary>
    /// <typeparam name="TFrame">Type of the service frame</typeparam>
    public class Protocol<TFrame> : IProtocol<TFrame>, IDisposable
    where TFrame : IFrame {
        private static readonly ILog mLog = LogManager.GetLogger( typeof( Protocol<TFrame> ) );

        /// <summary>
        /// Number of CRC bytes at the end of every decoded frame.
        /// </summary>
        public const int CrcLength = sizeof( ushort );

        /// <summary>
        /// Limit on still-encoded bytes collected between two delimiters; longer input is discarded
        /// as an overflow.
        /// </summary>
        private readonly int mMaxFrameSize;
        public int MaxFrameSize {
            get {
                return mMaxFrameSize;
            }
        }

        private bool mSuspended;
        public bool Suspended {
            get {
                return mSuspended;
            }

            private set {
                mSuspended = value;
            }
        }

        public event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived;
        public event EventHandler<FrameTransmitedEventArgs<TFrame>> FrameTransmited;

        private readonly IConnection mConnection;
        private readonly Func<byte[], TFrame> mCreateFrameFunction;
        private readonly EventHandler<DataReceivedEventArgs> mDataReceivedHandler;

        /// <summary>
        /// Null means not synchronized: bytes are dropped until a zero delimiter allocates a fresh
        /// buffer, which is also the state right after construction.
        /// </summary>
        private byte[] mReceiveBuffer;
        private int mReceiveIndex;

        public Protocol( IConnection connection, Func<byte[], TFrame> createFrameFunction, int maxFrameSize = 512 ) {
            // Empty handlers let both events be invoked below without null checks.
            FrameReceived += ( s, e ) => { };
            FrameTransmited += ( s, e ) => { };

            mConnection = connection;
            // The delegate is kept in a field so the same instance can be removed in Suspend and
            // added again in Resume.
            mDataReceivedHandler = new EventHandler<DataReceivedEventArgs>( OnDataReceived );
            mConnection.DataReceived += mDataReceivedHandler;
            mMaxFrameSize = maxFrameSize;
            mCreateFrameFunction = createFrameFunction;
        }

        /// <summary>
        /// Resumes the frame protocol.
        /// </summary>
        public void Resume() {
            if( !Suspended ) {
                return;
            }

            // Any partial frame from before the suspension is discarded, so receiving restarts at
            // the next zero delimiter.
            mReceiveIndex = 0;
            Suspended = false;
            mConnection.DataReceived += mDataReceivedHandler;
            mReceiveBuffer = null;
        }

        /// <summary>
        /// Suspends the frame protocol.
        /// </summary>
        public void Suspend() {
            if( Suspended ) {
                return;
            }

            // The receive buffer is left as is here; Resume is what clears it.
            mConnection.DataReceived -= mDataReceivedHandler;
            Suspended = true;
        }

        /// <summary>
        /// Transmits a frame through the serial connection.
        /// </summary>
        /// <param name="frame">Frame to transmit</param>
        public void TransmitFrame( TFrame frame ) {
            // Serializes concurrent TransmitFrame calls so their delimited byte sequences and
            // events do not interleave.
            lock( this ) {
                // Two extra bytes are reserved for the CRC, e.g. a 3-byte payload gives 5 bytes
                // with the CRC at indices 3 and 4.
                byte[] unstuffedData = new byte[frame.Data.Length + 2];

                Array.Copy( frame.Data, 0, unstuffedData, 0, frame.Data.Length );
                // The CRC covers only the payload bytes, not the reserved slots, and is bitwise
                // complemented before being stored.
                ushort crc = ( ushort )~new Crc.Crc16( Crc.Crc16Algorithm.CcitZero ).Calculate( unstuffedData, 0, frame.Data.Length );
                BufferAccess.WriteUInt16LittleEndian( crc, unstuffedData, frame.Data.Length );

                byte[] encodedData = Cobs.Encode( unstuffedData );

                // Leading and trailing zero delimiters, e.g. 6 encoded bytes give an 8-byte packet
                // with zeros at indices 0 and 7; the leading zero lets a receiver resynchronize.
                byte[] data = new byte[1 + encodedData.Count() + 1];
                data[0] = 0;
                Array.Copy( encodedData.ToArray(), 0, data, 1, encodedData.Count() );
                data[1 + encodedData.Count()] = 0;

                mLog.DebugFormat( "Transmitting serial frame {0}", frame );

                mConnection.TransmitData( data, 0, data.Length );

                // Subscriber exceptions are logged and swallowed, since the data has already been
                // sent.
                try {
                    FrameTransmited( this, new FrameTransmitedEventArgs<TFrame>( frame ) );
                } catch( Exception e ) {
                    mLog.Warn( "Exception occured due to Transmit Event of Protocol", e );
                }
            }
        }

        /// <summary>
        /// Called by the service connection on incoming data.
        /// </summary>
        /// <param name="buffer">buffer containing the received data</param>
        /// <param name="offset">The byte offset in buffer at which the read bytes begins.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        private void ReceiveData( byte[] buffer, int offset, int count ) {
            // Bytes are handled one at a time, because a zero may appear anywhere in a chunk and a
            // frame may span several chunks.
            for( int i = 0; i < count; ++i ) {
                // delimiter
                if( buffer[offset + i] == 0 ) {
                    // Back-to-back zeros, such as one frame's trailing delimiter followed by the
                    // next frame's leading one, leave the index at 0 and only reset the buffer.
                    if( mReceiveBuffer != null && mReceiveIndex > 0 ) {
                        // Copies only the filled part of the fixed-size buffer before decoding.
                        System.Collections.Generic.List<byte> frame = new System.Collections.Generic.List<byte>( );
                        for( int m = 0; m < mReceiveIndex; m++ ) {
                            frame.Add( mReceiveBuffer[m] );
                        }


                        try {
                            // A decoding failure is caught by the outer handler, logged, and the
                            // frame is dropped.
                            byte[] stuffedFrame = Cobs.Decode( frame.ToArray( ) );

                            // discard short frames
                            if( stuffedFrame.Count( ) > CrcLength ) {
                                // 16-bit CRC in the end
                                if( ( ushort )~new Crc.Crc16( Crc.Crc16Algorithm.CcitZero ).Calculate( stuffedFrame, 0, stuffedFrame.Length - CrcLength ) != BufferAccess.ReadUInt16LittleEndian( stuffedFrame, stuffedFrame.Length - CrcLength ) ) {
                                    mLog.Warn( "Invalid checksum on incoming frame" );
                                } else {
                                    // If the factory throws, the instance stays at its default; a
                                    // null instance raises no event.
                                    TFrame instance = default( TFrame );
                                    try {
                                        // The payload passed to the factory excludes the two CRC
                                        // bytes.
                                        byte[] data = new byte[stuffedFrame.Length - CrcLength];
                                        Array.Copy( stuffedFrame, 0, data, 0, data.Length );
                                        instance = mCreateFrameFunction( data );
                                    } catch( Exception ) {
                                        mLog.WarnFormat( "Could not create frame from: {0}", BinaryString.ToString( stuffedFrame, 0, stuffedFrame.Length - CrcLength ) );
                                    }

                                    if( instance != null ) {
                                        mLog.DebugFormat( "Received serial frame {0}", instance );
                                        try {
                                            FrameReceived( this, new FrameReceivedEventArgs<TFrame>( instance ) );
                                        } catch( Exception e ) {
                                            mLog.Warn( "Exception occured due to receive Event of Protocol", e );
                                        }
                                    }
                                }
                            } else {
                                mLog.Warn( "Received frame is too short" );
                            }
                        } catch( Exception ) {
                            mLog.Warn( "Failed to DeCOBS the received data" );
                        }
                    }

                    // A fresh buffer follows every delimiter, even after a rejected frame, so the
                    // next frame is collected.
                    mReceiveBuffer = new byte[MaxFrameSize];
                    mReceiveIndex = 0;
                } else {
                    // buffer not reserved
                    if( mReceiveBuffer == null ) {
                        // This is logged for each byte received while unsynchronized.
                        mLog.Warn( "Received data without receive buffer" );
                    }
                        // discard frame when exceeding max frame size
                    else if( mReceiveIndex < mReceiveBuffer.Length ) {
                        mReceiveBuffer[mReceiveIndex++] = buffer[offset + i];
                    } else {
                        // After an overflow the rest of that frame is dropped until the next zero.
                        mLog.Warn( "Receive buffer overflow" );
                        mReceiveBuffer = null;
                        mReceiveIndex = 0;
                    }
                }
            }
        }

        private void OnDataReceived( object s, DataReceivedEventArgs e ) {
            ReceiveData( e.Buffer, e.Offset, e.Count );
        }

        /// <summary>
        /// Disposing only detaches from the connection through Suspend; the connection itself is
        /// not closed.
        /// </summary>
        public void Dispose( ) {
            Suspend( );
        }
    }
}
