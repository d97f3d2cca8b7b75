/*
 * Runs queued operations one at a time on a single long-running worker task. The first Enqueue
 * creates the queue, the wake-up event and the worker. On each wake-up the worker takes the next
 * operation only when none is current, raises OperationCompleted for it and starts it with
 * OnResult as its callback. OnResult clears Current and wakes the worker again, which is what
 * moves the queue along. Dispose asks the worker to stop after its current pass.
 */
namespace App.BleOperations {
    using Talralor.BleLibrary;
    using Talralor.DotNETLibrary.Log;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    internal class BleOperationQueue : IDisposable {
        private AutoResetEvent signal;

        private static readonly ILog Log = LogManager.GetLogger(typeof(BleOperationQueue));

        public event EventHandler<ItemEventArgs> OperationCompleted;

        public event EventHandler<BleResultEventArgs> ResultReceived;
        private bool stopRequested;
        private Queue<IBleOperation> queue;
        private Task worker;

        private IBleOperation current;

        public IBleOperation Current {
            get { return current; }
            private set { current = value; }
        }

        public BleOperationQueue() {
            // The empty handlers mean the events are never null when raised.
            OperationCompleted += delegate {};
            ResultReceived += delegate {};
        }

        public void Enqueue(IBleOperation operation) {
            lock (this) {
                EnsureStarted();
                queue.Enqueue(operation);
            }
            signal.Set();
        }

        public void Dispose() {
            Stop();
        }

        private void ProcessQueue() {
            while (true) {
                // A wake-up while an operation is current does nothing, so B enqueued during A
                // waits until A's result signals again.
                signal.WaitOne();
                IBleOperation operation = Current;
                if (operation == null) {
                    lock (this) {
                        if (queue.Count > 0) {
                            Current = queue.Dequeue();
                        }
                    }

                    if (Current != null) {
                        SafeEventInvoker.InvokeEvent<ItemEventArgs>(OperationCompleted, this, new ItemEventArgs(Current));
                        try {
                            Current.Start(new ResultCallback(OnResult));
                        } catch (Exception ex) {
                            Log.FatalFormat("Command execution unexpectedly failed for command {0}: {1}", Current, ex);
                            Log.Warn(ex.ToString());
                            // Reported as a failed result, which clears Current and signals the
                            // worker on to the next queued operation.
                            OnResult(Current, BleResult.Exception);
                        }
                    }
                }

                if (stopRequested) {
                    break;
                }
            }
        }

        private void OnResult(IBleOperation operation, BleResult result) {
            IBleOperation received = operation;
            IBleOperation expected = Current;
            // A result from any operation other than Current is only logged; Current stays set and
            // the worker is not woken.
            if (received != expected) {
                Log.Warn("received result for an unexpected command");
            } else {
                Current = null;
                SafeEventInvoker.InvokeEvent<BleResultEventArgs>(ResultReceived, this, new BleResultEventArgs(operation, result));
                signal.Set();
            }
        }

        private void EnsureStarted() {
            // This runs under the Enqueue lock, so the queue, event and worker are created only
            // once.
            if (worker == null) {
                signal = new AutoResetEvent(false);
                queue = new Queue<IBleOperation>();
                worker = Task.Factory.StartNew(ProcessQueue, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        private void Stop() {
            // The worker checks this flag only after a wake-up, so the Set below is needed for it
            // to exit; a queue that was never started has no worker to wake.
            stopRequested = true;
            if (signal != null) {
                signal.Set();
            }
        }
    }
}
