/*
 * Simulates a statistic event storage filled with random data. The constructor builds the entries
 * newest-first, counting timestamps down from 1000000. It can insert a zeroed startup entry after
 * every restartCount entries. It then reverses the list into chronological order and snapshots it
 * into preparedEntries. ReadAllAsync empties Entries and refills it from that snapshot on a
 * background task, raising ReadProgress as it goes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ComLib.EventStorage;


namespace ComLib.Mock
{
    public class EventStorageStatisticMock : IEventStorage
    {
        #region Properties

        /// <summary>
        /// The empty default handler lets ReadProgress be invoked without a null check.
        /// </summary>
        public event EventHandler<EventStorageReadProgressEventArgs> ReadProgress = (a, b) => { };


        public EsId Id { get; }


        public int MaxEntries
        {
            // This counts the snapshot, startup entries included, so it stays fixed while
            // ReadAllAsync clears and refills Entries.
            get { return preparedEntries.Count; }
        }


        public List<IEventStorageEntry> Entries { get; }


        private readonly
            List<IEventStorageEntry> preparedEntries;

        #endregion

        #region Constructors

        public
            EventStorageStatisticMock(int count, int restartCount = 0, int maxEvent0 = 100, int maxEvent1 = 100, int maxEvent2 = 100, int maxEvent3 = 100, int maxEvent4 = 100, int maxEvent5 = 100, int maxEvent6 = 100)
        {
            Id = EsId.EsStatistic;
            Entries = new List<IEventStorageEntry>(count);

            Random rnd = new Random();
            int time = 1000000;
            for (int i = 0; i < count; i++)
            {
                // rnd.Next(100) yields 0 to 99, so each entry is 1 to 100 ticks older than the
                // previous one.
                time -= rnd.Next(100) + 1;

                Entries.Add(new EventStorageEntryStatistic
                            {
                                TimeStamp = time,
                                Event0 = rnd.Next(maxEvent0),
                                Event1 = rnd.Next(maxEvent1),
                                Event2 = rnd.Next(maxEvent2),
                                Event3 = rnd.Next(maxEvent3),
                                Event4 = rnd.Next(maxEvent4),
                                Event5 = rnd.Next(maxEvent5),
                                Event6 = rnd.Next(maxEvent6),
                                IsStartup = false
                            });

                // With restartCount 3, i equals 2, 5, 8 and so on, giving one startup entry after
                // every third random entry.
                if ((restartCount != 0)
                    && ((i % restartCount) == (restartCount - 1)))
                {
                    // At time - 1 the startup entry precedes its neighbour once the list is
                    // reversed. The time-- keeps the next random entry older still.
                    Entries.Add(new
                                    EventStorageEntryStatistic
                                {
                                    TimeStamp = time - 1,
                                    Event0 = 0,
                                    Event1 = 0,
                                    Event2 = 0,
                                    Event3 = 0,
                                    Event4 = 0,
                                    Event5 = 0,
                                    Event6 = 0,
                                    IsStartup = true
                                });
                    time--;
                }
            }
            // Reversing turns the descending timestamps into ascending order.
            Entries.Reverse();
            // A separate copy keeps the data after ReadAllAsync clears Entries.
            preparedEntries = new List<IEventStorageEntry>(Entries);
        }

        #endregion

        #region Methods


        public Task ReadAllAsync(CancellationToken token)
        {
            Entries.Clear();
            return Task.Run(() =>
                            {
                                int progress = 0;
                                foreach (var entry in preparedEntries)
                                {
                                    // Progress is reported before each add, running 0 to
                                    // MaxEntries - 1, with a final MaxEntries report after the
                                    // loop.
                                    ReadProgress(this, new EventStorageReadProgressEventArgs(progress, MaxEntries));
                                    progress++;
                                    Entries.Add(entry);
                                    Task.Delay(2).Wait();
                                }
                                ReadProgress(this, new EventStorageReadProgressEventArgs(MaxEntries, MaxEntries));
                            });
        }

        #endregion
    }
}
