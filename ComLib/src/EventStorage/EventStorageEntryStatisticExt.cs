namespace ComLib.EventStorage
{
    /// <summary>
    /// One event of an extended statistic storage (type and info), or a startup mark.
    /// <see cref="TimeStamp"/> is in minutes.
    /// </summary>
    public class EventStorageEntryStatisticExt : IEventStorageEntry
    {
        public int TimeStamp { get; set; }

        public bool IsStartup { get; set; }

        public byte EventType { get; set; }

        public byte Info { get; set; }
    }
}
