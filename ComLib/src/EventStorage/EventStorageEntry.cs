using System;

namespace ComLib.EventStorage
{
    /// <summary>
    /// An event as the product stored it, undecoded.
    /// </summary>
    public class EventStorageEntry : IEventStorageEntry
    {
        public byte[] Data { get; }

        public EventStorageEntry(byte[] data, int index, int count)
        {
            Data = new byte[count];
            Array.Copy(data, index, Data, 0, count);
        }
    }
}
