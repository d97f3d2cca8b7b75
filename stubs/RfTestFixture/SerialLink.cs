// Stand-in: the serial cable between the host and a device stand-in (the RF test fixture; the BlueGiga and
// BriraVo dongles compile this file too). Not part of the project: two
// in-memory ends of a link, each an IConnection; the bytes one end transmits arrive at the other end's
// DataReceived on that end's own thread, as a serial port delivers them.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace Stubs
{
    internal sealed class SerialLink : IDisposable
    {
        public LinkEnd Host { get; }

        public LinkEnd Device { get; }

        public SerialLink(string name)
        {
            Host = new LinkEnd(name);
            Device = new LinkEnd(name + " (device side)");
            Host.Peer = Device;
            Device.Peer = Host;
        }

        public void Dispose()
        {
            Host.Dispose();
            Device.Dispose();
        }
    }

    internal sealed class LinkEnd : IConnection
    {
        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();
        private bool _disposed;

        public event EventHandler<DataReceivedEventArgs> DataReceived = delegate { };
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted = delegate { };
        public event EventHandler<EventArgs> Closed = delegate { };

        public LinkEnd Peer { get; set; }

        public string InstanceName { get; }

        public bool IsOpen { get; private set; }

        public int TransmitTimeout { get; set; }

        public int PropagationDelay { get; set; }

        public ILog Log { get; }

        public LinkEnd(string name)
        {
            InstanceName = name;
            Log = LogManager.GetLogger("LinkEnd[" + name + "]");
            new Thread(Deliver) { IsBackground = true, Name = name }.Start();
        }

        public void Open()
        {
            ThrowIfDisposed();
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            Closed(this, EventArgs.Empty);
        }

        public void TransmitData(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();
            if (!IsOpen)
                throw new ConnectionClosedException("You must be connected to the serial port before performing this operation.");
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            try
            {
                Peer._received.Add(data);
            }
            catch (InvalidOperationException)
            {
                // The other end is gone: the bytes are lost, as on an unplugged cable.
            }
            DataTransmitted(this, new DataTransmittedEventArgs(data));
        }

        // Bytes that reach a closed end are lost, as on a closed port.
        private void Deliver()
        {
            foreach (var data in _received.GetConsumingEnumerable())
            {
                if (!IsOpen)
                    continue;
                try
                {
                    DataReceived(this, new DataReceivedEventArgs(data));
                }
                catch (Exception ex)
                {
                    Log.Warn("Exception in DataReceived handler", ex);
                }
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            Close();
            _disposed = true;
            _received.CompleteAdding();
        }

        public override string ToString() => InstanceName;
    }
}
