using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ComLib.Frame;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.EventStorage
{
    /// <summary>
    /// An event storage of the product, created from its inventory entry: storage id (16 bits), size of
    /// one event in bytes (8 bits) and the storage's capacity in events (16 bits), little endian.
    /// </summary>
    internal class EventStorage : IEventStorage
    {
        private readonly FrameHandler frameHandler;

        public event EventHandler<EventStorageReadProgressEventArgs> ReadProgress = (a, b) => { };

        public EsId Id { get; }

        public int EventSize { get; }

        public int MaxEntries { get; }

        public List<IEventStorageEntry> Entries { get; } = new List<IEventStorageEntry>();

        public EventStorage(byte[] inventoryData, FrameHandler frameHandler)
        {
            Id = (EsId)BufferAccess.ReadUInt16LittleEndian(inventoryData, 0);
            EventSize = inventoryData[2];
            MaxEntries = BufferAccess.ReadUInt16LittleEndian(inventoryData, 3);
            this.frameHandler = frameHandler;
        }

        /// <summary>
        /// Reads all <see cref="MaxEntries"/> events from the product.
        /// </summary>
        public Task ReadAllAsync(CancellationToken token)
        {
            return Task.Run(() => frameHandler.ReadEventStorage(this, 0, MaxEntries, token));
        }

        public void UpdateProgress(int progress, int total)
        {
            ReadProgress(this, new EventStorageReadProgressEventArgs(progress, total));
        }
    }
}
