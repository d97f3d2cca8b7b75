using System;

namespace ComLib.EventStorage
{
    /// <summary>
    /// Progress of <see cref="IEventStorage.ReadAllAsync"/>: <see cref="Progress"/> of <see cref="Total"/>
    /// read.
    /// </summary>
    public class EventStorageReadProgressEventArgs : EventArgs
    {
        public int Progress { get; }

        public int Total { get; }

        public EventStorageReadProgressEventArgs(int progress, int total)
        {
            Progress = progress;
            Total = total;
        }
    }
}
