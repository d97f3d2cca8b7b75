/*
 * Runs work items on a single long-running background task, which the first Enqueue creates.
 * Enqueue adds an item to a pending list and signals an auto-reset event. The worker then wakes,
 * takes the first pending item that is compatible with every running item, moves it into Items and
 * starts it, with OnItemFinished as its callback. When an item finishes, OnItemFinished removes it
 * from Items, raises ItemCompleted and wakes the worker again, so that blocked items get
 * reconsidered. Dispose sets the exit flag and wakes the worker, which stops after its current
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.BleOperations
{
    internal class WorkQueue : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WorkQueue));

        public event EventHandler<ItemEventArgs> ItemReceived;

        public event EventHandler<BleResultEventArgs> ItemCompleted;

        /// <summary>
        /// Wakes the worker. Sets made while it is already signalled merge into one, and each wake
        /// starts at most one item.
        /// </summary>
        private AutoResetEvent _initialized;

        private bool _exit;

        /// <summary>
        /// Pending items in enqueue order, guarded by lock(this).
        /// </summary>
        private List<WorkItem> _queue;

        private Task _task;

        /// <summary>
        /// Items that have been started and not yet finished. The list itself is used as the lock.
        /// </summary>
        private List<WorkItem> _items;

        public List<WorkItem> Items
        {
            get
            {
                return this._items;
            }
            private set
            {
                this._items = value;
            }
        }

        public WorkQueue()
        {
            // Empty handlers mean raising either event never meets a null delegate.
            this.ItemReceived = delegate (object s, ItemEventArgs e) {
            };
            this.ItemCompleted = delegate (object s, BleResultEventArgs e) {
            };
        }

        public void Enqueue(WorkItem item)
        {
            // The lock ensures that concurrent first calls create only one worker task and one set
            // of lists.
            lock (this)
            {
                this.ConfigureAndStart();
                this._queue.Add(item);
            }
            this._initialized.Set();
        }

        public void Dispose()
        {
            this.DisposeManagedResources();
        }

        /// <summary>
        /// Scans the pending items in order. An item that is not blocked can pass earlier items
        /// that are. For example, with pending [A, B] and A conflicting with a running item, B is
        /// returned and A stays. Returns null when the list is empty or every item is blocked.
        /// </summary>
        private WorkItem FindNextItem()
        {
            lock (this)
            {
                int num = 0;
                while (num < this._queue.Count)
                {
                    bool blocked = false;
                    lock (this.Items)
                    {
                        foreach (WorkItem current in this.Items)
                        {
                            // An item is held back if CanStart returns false in either direction
                            // between it and any running item.
                            if (!current.CanStart(this._queue[num]) || !this._queue[num].CanStart(current))
                            {
                                blocked = true;
                                break;
                            }
                        }
                    }
                    if (!blocked)
                    {
                        WorkItem item = this._queue[num];
                        this._queue.RemoveAt(num);
                        return item;
                    }
                    num++;
                }
            }
            return null;
        }

        private void ProcessItems()
        {
            bool flag;
            do
            {
                // Blocks until Enqueue, a finished item or Dispose signals.
                this._initialized.WaitOne();
                WorkItem item = this.FindNextItem();
                if (item != null)
                {
                    SafeEventInvoker.Raise(this.ItemReceived, this, new ItemEventArgs(item));
                    try
                    {
                        lock (this.Items)
                        {
                            // The item is added before Start, so a finish callback raised during
                            // Start still finds it in Items.
                            this.Items.Add(item);
                        }
                        item.Start(new ProcessingCallback(this.OnItemFinished));
                    }
                    catch (Exception exception)
                    {
                        WorkQueue.Log.FatalFormat("Unhandled exception in characteristic: {0}. Exception: {1}", item, exception);
                        WorkQueue.Log.Warn(exception.ToString());
                        // The failed item leaves no finish callback, so it is finished here with
                        // a failure result: removed from Items, reported and the worker signalled.
                        this.OnItemFinished(item, BleResult.Exception);
                    }
                }
                // The exit flag is read only after a pass, so the Set in Dispose lets the loop
                // reach this check and end.
                if (this._exit)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            while (!flag);
        }

        private void OnItemFinished(WorkItem item, BleResult result)
        {
            lock (this.Items)
            {
                // An item that is no longer running is only logged and is not reported a second
                // time.
                if (!this.Items.Contains(item))
                {
                    WorkQueue.Log.Warn(StringTable.GetString(5268));
                    return;
                }
                this.Items.Remove(item);
            }
            SafeEventInvoker.Raise(this.ItemCompleted, this, new BleResultEventArgs(item, result));
            // A finished item may have been blocking pending ones, so the worker rescans.
            this._initialized.Set();
        }

        private void ConfigureAndStart()
        {
            // Everything is created together, only on the first call, and always under the lock in
            // Enqueue.
            if (this._task == null)
            {
                this._queue = new List<WorkItem>();
                this.Items = new List<WorkItem>();
                this._initialized = new AutoResetEvent(false);
                this._task = Task.Factory.StartNew(new Action(this.ProcessItems), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        private void DisposeManagedResources()
        {
            this._exit = true;
            // If nothing was ever enqueued, there is no worker to wake.
            if (this._initialized != null)
            {
                this._initialized.Set();
            }
        }
    }
}
