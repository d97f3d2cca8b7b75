/*
 * Describes an event storage identified by EsId, whose entries are read asynchronously with
 * cancellation, with progress reported through the ReadProgress event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ComLib.EventStorage
{
    public interface IEventStorage
    {
        event EventHandler<EventStorageReadProgressEventArgs> ReadProgress;

        EsId Id { get; }
        int MaxEntries { get; }
        List<IEventStorageEntry> Entries { get; }

        Task ReadAllAsync(CancellationToken token);
    }
}
