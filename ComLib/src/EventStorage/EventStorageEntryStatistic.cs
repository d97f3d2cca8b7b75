namespace ComLib.EventStorage
{
    /// <summary>
    /// Counts of the seven event types in one interval of a statistic storage, or a startup mark.
    /// <see cref="TimeStamp"/> is in minutes.
    /// </summary>
    public class EventStorageEntryStatistic : IEventStorageEntry
    {
        public int TimeStamp { get; set; }

        public bool IsStartup { get; set; }

        public int Event0 { get; set; }

        public int Event1 { get; set; }

        public int Event2 { get; set; }

        public int Event3 { get; set; }

        public int Event4 { get; set; }

        public int Event5 { get; set; }

        public int Event6 { get; set; }

        public bool IsEmpty()
        {
            return !IsStartup && Event0 == 0 && Event1 == 0 && Event2 == 0 && Event3 == 0 && Event4 == 0 && Event5 == 0 && Event6 == 0;
        }
    }
}
