/*
 * Runs queued callbacks one at a time, in queue order, on a single background thread started by
 * the first QueueUserWorkItem call. Callers enqueue under a lock on the queue and signal an
 * AutoResetEvent. The thread wakes on that event or on cancellation, drains the queue and runs
 * each callback in the execution context captured when it was queued. Dispose cancels the token,
 * waits for the thread to end and drops any items not yet run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Utility {
    public class FifoExecution : IDisposable
    {
        #region Fields

        private readonly ThreadPriority _threadPriority;

        private readonly ILog _log;

        private readonly Queue<WorkItem> _queue;

        /// <summary>
        /// _event, _thread and _cancellation stay null until the first item is queued.
        /// </summary>
        private AutoResetEvent _event;

        private Thread _thread;

        private CancellationTokenSource _cancellation;

        private bool _disposed;

        #endregion

        #region Properties

        public ThreadPriority ThreadPriority
        {
            get
            {
                return _threadPriority;
            }
        }

        public ILog Log
        {
            get
            {
                return _log;
            }
        }

        #endregion

        #region Construction and Destruction

        public FifoExecution(ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            _threadPriority = threadPriority;
            // Each instance gets a new logger under the same fixed name, and LogManager keeps
            // every one in its list, so Find on that name returns one logger per instance.
            _log = LogManager.GetLogger("Talralor.DotNETLibrary.Utility.FifoExecution");
            _queue = new Queue<WorkItem>();
        }

        #endregion

        #region Methods

        private void ExecutionThreadMethod()
        {
            try
            {
                // The thread sleeps until an item is signalled or Dispose cancels the token.
                var waitHandles = new WaitHandle[] { _event, _cancellation.Token.WaitHandle };
                do
                {
                    WaitHandle.WaitAny(waitHandles);
                    WorkItem workItem;
                    // The queue is drained fully after each wake-up, because an AutoResetEvent
                    // folds several Set calls into one wake-up and taking only one item could
                    // leave others waiting.
                    do
                    {
                        // This check runs before each item, so no further item starts after
                        // Cancel; the resulting OperationCanceledException is the normal exit and
                        // is swallowed below.
                        _cancellation.Token.ThrowIfCancellationRequested();
                        lock(_queue)
                        {
                            if (_queue.Count > 0)
                            {
                                workItem = _queue.Dequeue();
                            }
                            else
                            {
                                workItem = null;
                            }
                        }
                        // The callback runs outside the lock, so other threads can keep queueing
                        // while it executes.
                        if (workItem != null)
                        {
                            try
                            {
                                workItem.Run();
                            }
                            catch (Exception e)
                            {
                                // A failing item is logged, and the loop moves on to the next one.
                                Log.Warn("FIFO work item caused exception", e);
                            }
                        }
                    }
                    while(workItem != null);
                }
                while (!_cancellation.IsCancellationRequested);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error("FIFO execution thread terminated unexpected", e);
            }
        }

        public void QueueUserWorkItem(WaitCallback callback, object state = null)
        {
            ThrowIfDisposed();
            if (_thread == null)
            {
                // The wait handle, token source and thread are created here on first use;
                // IsBackground keeps the thread from holding the process open.
                _event = new AutoResetEvent(false);
                _cancellation = new CancellationTokenSource();
                _thread = new Thread(ExecutionThreadMethod)
                {
                    Priority = ThreadPriority,
                    IsBackground = true
                };
                _thread.Start();
            }
            // The caller's ExecutionContext is captured now and restored when the item runs on the
            // worker thread.
            var workItem = new WorkItem
            {
                Callback = callback,
                State = state,
                ExecutionContext = ExecutionContext.Capture()
            };
            lock (_queue)
            {
                _queue.Enqueue(workItem);
                // Set may wake the thread after it has already taken this item; the extra pass
                // finds the queue empty and waits again.
                _event.Set();
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("FifoExecution");
            }
        }

        public void Dispose()
        {
            // The flag is set under a lock, so only the first Dispose call runs the teardown.
            lock (this)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }
            _cancellation?.Cancel();
            // Cancellation is observed only between items, so Join blocks until any running item
            // returns.
            _thread?.Join();
            _thread = null;
            _cancellation?.Dispose();
            _cancellation = null;
            // Items still in the queue are dropped without running.
            _queue.Clear();
            Log.Dispose();
        }

        #endregion
        #region Types

        class WorkItem
        {
            /// <summary>
            /// Kept in a static field so that the same delegate serves every Run.
            /// </summary>
            private static readonly ContextCallback ExecutionContextCallback = WorkItemExecutionContextCallback;

            public WaitCallback Callback;

            public object State;

            public ExecutionContext ExecutionContext;

            public void Run()
            {
                // ExecutionContext.Capture returns null when flow is suppressed; the callback then
                // runs directly in the worker thread's own context.
                if (ExecutionContext != null)
                {
                    ExecutionContext.Run(ExecutionContext, ExecutionContextCallback, this);
                }
                else
                {
                    Callback(State);
                }
            }

            private static void WorkItemExecutionContextCallback(object state)
            {
                // ExecutionContext.Run passes the WorkItem itself as state, and it is cast back
                // here.
                var workItem = (WorkItem)state;
                workItem.Callback(workItem.State);
            }
        }

        #endregion

    }
}
