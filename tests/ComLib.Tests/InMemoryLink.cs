// Test helper: the byte pipe between the app and a product, in place of the product's GATT write and
// notify characteristics. Each end is an IDataExchange; what one end transmits arrives at the other
// end's DataReceived on that end's own thread, in chunks of at most MaxDataLength bytes, and is logged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using ComLib.Protocol;

namespace ComLib.Tests
{
    internal sealed class InMemoryLink : IDisposable
    {
        public End Host { get; }

        public End Product { get; }

        public InMemoryLink(int maxDataLength = 20)
        {
            Host = new End(maxDataLength);
            Product = new End(maxDataLength);
            Host.Peer = Product;
            Product.Peer = Host;
        }

        public void Dispose()
        {
            Host.Close();
            Product.Close();
        }

        internal sealed class End : IDataExchange
        {
            private readonly BlockingCollection<byte[]> inbox = new BlockingCollection<byte[]>();
            private readonly List<byte> sent = new List<byte>();
            private readonly Thread thread;

            public event EventHandler<DataReceivedEventArgs> DataReceived = (a, b) => { };

            public End Peer { get; set; }

            public int MaxDataLength { get; }

            public End(int maxDataLength)
            {
                MaxDataLength = maxDataLength;
                thread = new Thread(Deliver) { IsBackground = true };
                thread.Start();
            }

            /// <summary>
            /// Every byte this end has transmitted.
            /// </summary>
            public byte[] Sent
            {
                get { lock (sent) return sent.ToArray(); }
            }

            public void InitializeDataExchange()
            {
            }

            public void Transmit(byte[] data)
            {
                if (data.Length > MaxDataLength)
                    throw new ArgumentException("More bytes than the link carries at once");
                lock (sent)
                    sent.AddRange(data);
                Peer.inbox.Add(data);
            }

            private void Deliver()
            {
                foreach (var data in inbox.GetConsumingEnumerable())
                    DataReceived(this, new DataReceivedEventArgs(data));
            }

            public void Close()
            {
                inbox.CompleteAdding();
            }

            public void Dispose()
            {
            }
        }
    }
}
