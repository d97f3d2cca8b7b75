using System;
using System.Linq;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci
{
    /// <summary>
    /// Represents the space where all data of a connection is stored.
    /// </summary>
    internal class ConnectionData
    {
        /// <summary>
        /// A buffer for received ACL-Data. Used for defragmentation.
        /// </summary>
        const int DATA_BUFFER_SIZE = 4096;
        private readonly byte[] dataBuffer;                               //progress of reconstruction            

        /// <summary>
        /// The number of valid bytes in the <see cref="DataBuffer"/>.
        /// </summary>
        private int dataBufferValidCount = 0;

        /// <summary>
        /// A reference to the Logger.
        /// </summary>
        private readonly ILog log;

        #region Lifecycle

        /// <summary>
        /// Creates the connection data. Sets the MTU to the default MTU.
        /// </summary>
        public ConnectionData()
        {
            log = LogManager.GetLogger("Talralor.Bluetooth.Hci.ConnectionData");
            dataBuffer = new byte[DATA_BUFFER_SIZE];
            // Runs after the buffer is allocated and sets count, handle and both MTUs to their
            // starting values.
            Reset();            
        }

        #endregion

        /// <summary>
        /// Complete the buffer from packet data. Returns true when complete ACL packet is received (L2CAP packet defragmented).
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="startedPacket"></param>
        /// <returns></returns>
        public bool UpdateBuffer(byte[] data, int offset, int count, bool startedPacket)
        {
            // A start fragment means any bytes still buffered belong to a packet that never
            // finished. They are dropped so the new packet begins at offset 0.
            if(startedPacket)
            {
                if(DataBufferValidCount>0)
                {
                    log.Info("Started ACL packet not continued and now discarded");
                    DataBufferValidCount = 0;
                }
            }

            // The buffer holds at most 4096 bytes. For example, 4000 buffered plus 100 new would
            // exceed it, so this throws and leaves the buffered bytes untouched.
            if (DataBufferValidCount + count > DATA_BUFFER_SIZE)
            {
                log.Error("Unable to add data to buffer (overflow)");
                throw new Exception("Unable to add data to buffer (overflow)");
            }

            // add subdata packet to current total packet
            Array.Copy(data, offset, DataBuffer, DataBufferValidCount, count);
            // adjust counters
            DataBufferValidCount += count;

            // packet complete? Packet must at least contain 4 bytes packet header, otherwise not complete
            if (DataBufferValidCount < 4)
            {
                // Fewer than 4 bytes means the length header cannot be read yet.
                return false; // no,not complete
            }

            //packet type, length of l2cap packet specified in l2cap hdr
            var length = BufferAccess.ReadUInt16LittleEndian(DataBuffer, 0 + 0);

            //data remaining => packet not complete
            if (DataBufferValidCount < 4 + length)
            {
                // The length in the first two bytes counts the payload only. A length of 10 needs
                // 14 bytes in the buffer before the packet is complete.
                return false;
            }
            // Complete once header plus length bytes are present. The caller must consume the
            // packet and call DataProcessed, otherwise the next fragment is appended behind it.
            return true;
        }

        /// <summary>
        /// Marks the assembled packet as consumed, so the next fragment starts a new packet at
        /// offset 0.
        /// </summary>
        public void DataProcessed()
        {
            DataBufferValidCount = 0;
        }

        /// <summary>
        /// Throw away all partially built packets. Reset to the initial state.
        /// </summary>
        private void Reset()
        {
            DataBufferValidCount = 0;
            Handle = 0;
            // Both MTUs start at 27 until changed through the setters.
            MtuMaster = 27;
            MtuSlave = 27;
        }


        #region Properties

        /// <summary>
        /// Contains all packets that are part of a complete L2CAP-PDU.
        /// </summary>
        public byte[] DataBuffer
        {
            get { return dataBuffer; }
        }
        
        /// <summary>
        /// The number of valid bytes in the <see cref="DataBuffer"/>.
        /// </summary>
        public int DataBufferValidCount
        {
            get { return dataBufferValidCount; }
            private set { dataBufferValidCount = value; }
        }

        /// <summary>
        /// The connection handle.
        /// </summary>
        public int Handle { get; set; }

        /// <summary>
        /// The remote master MTU.
        /// </summary>
        public int MtuMaster { get; set; }

        /// <summary>
        /// The remote slave MTU.
        /// </summary>
        public int MtuSlave { get; set; }
        
        /// <summary>
        /// The number of ACL packets sent on this connection that the controller has not yet
        /// reported as completed.
        /// </summary>
        public int NumberOfCompletePackets { get; set; }

        /// <summary>
        /// The negotiated maximum number of payload octets per link layer packet sent; 27 until
        /// a data length change is reported.
        /// </summary>
        public ushort MaximumTxOctets { get; set; } = 27;

        /// <summary>
        /// The negotiated maximum number of payload octets per link layer packet received; 27
        /// until a data length change is reported.
        /// </summary>
        public ushort MaximumRxOctets { get; set; } = 27;

        public ILog Log
        {
            get { return log; }
        }

        #endregion
    }
}
