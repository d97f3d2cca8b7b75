using System;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.EventStorage
{
    /// <summary>
    /// A log event: cause (8 bits), a 32-bit little-endian number of seconds, then the cause's data.
    /// Startup, RTC set and emergency stop entries carry the absolute time (seconds since 1970-01-01
    /// UTC); every other entry the time since the last of those, which the reader turns into
    /// <see cref="Time"/>.
    /// </summary>
    public class EventStorageEntryLogBase : EventStorageEntry
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public EsLogCause Cause { get; }

        public DateTime Time { get; set; }

        public TimeSpan TimeSpan { get; }

        protected EventStorageEntryLogBase(byte[] data, int index, int count) : base(data, index, count)
        {
            Cause = (EsLogCause)data[index];
            var seconds = BufferAccess.ReadUInt32LittleEndian(data, index + 1);
            if (Cause == EsLogCause.EmergencyStop || Cause == EsLogCause.Startup || Cause == EsLogCause.RtcSet)
                Time = Epoch.AddSeconds(seconds);
            else
                TimeSpan = TimeSpan.FromSeconds(seconds);
        }

        public static EventStorageEntryLogBase CreateEntry(byte[] data, int index, int count)
        {
            return new EventStorageEntryLogBase(data, index, count);
        }

        public override string ToString()
        {
            return string.Format("{0:u} {1}", Time, Cause);
        }
    }
}
