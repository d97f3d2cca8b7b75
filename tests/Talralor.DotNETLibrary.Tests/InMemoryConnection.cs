using System;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Tests
{
    /// <summary>
    /// Test helper, stands in for a serial line: one end of an in-memory link. The two ends made by
    /// <see cref="CreatePair"/> are crossed like a null-modem cable, so the bytes one end transmits
    /// are raised as DataReceived on the other, one chunk at a time and in order.
    /// </summary>
    internal sealed class InMemoryConnection : IConnection
    {
        private readonly object rxLock = new object();
        private InMemoryConnection peer;
        private int transmitCount;

        private InMemoryConnection(string name)
        {
            InstanceName = name;
            Log = LogManager.GetLogger("InMemoryConnection[" + name + "]");
            IsOpen = true;
        }

        public static (InMemoryConnection, InMemoryConnection) CreatePair(string name)
        {
            var a = new InMemoryConnection(name + ".A");
            var b = new InMemoryConnection(name + ".B");
            a.peer = b;
            b.peer = a;
            return (a, b);
        }

        public string InstanceName { get; }
        public bool IsOpen { get; private set; }
        public int TransmitTimeout { get; set; }
        public int PropagationDelay { get; set; }
        public ILog Log { get; }

        /// <summary>Number of TransmitData calls made on this end.</summary>
        public int TransmitCount => Volatile.Read(ref transmitCount);

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        public event EventHandler<EventArgs> Closed;

        public void Open() => IsOpen = true;

        public void Close()
        {
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void TransmitData(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
                throw new ConnectionClosedException(InstanceName + " is closed");

            Interlocked.Increment(ref transmitCount);
            DataTransmitted?.Invoke(this, new DataTransmittedEventArgs(buffer, offset, count));
            lock (peer.rxLock)
                peer.DataReceived?.Invoke(peer, new DataReceivedEventArgs(buffer, offset, count));
        }

        public void Dispose() => Close();

        public override string ToString() => InstanceName;
    }
}
