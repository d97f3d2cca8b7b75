using System.Collections.Generic;

namespace ComLib.EventStorage
{
    /// <summary>
    /// Holds the event storages of a product, filled by the event storage inventory.
    /// </summary>
    internal class EventStorageManager
    {
        public List<IEventStorage> EventStorageList { get; } = new List<IEventStorage>();
    }
}
