/*
 * Runs one operation synchronously and turns its asynchronous completion into a return value. Run
 * attaches a handler to a private completion event, optionally arms an adapter timer that reports
 * Timeout through the same path, calls the derived Start, and then blocks until the derived class
 * calls Completed or the cancellation token is signalled. Whatever result ends the wait, Run then
 * detaches the handler, calls the OnCompleted and Cleanup hooks in that order, and disposes the
 * timer. It returns the result and hands back the completion exception through the out parameter.
 */
using System;
using System.Threading;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Utility {
    public abstract class TaskBase : ITask {
        /// <summary>
        /// Carries the result and exception from Completed to the handler that Run has attached.
        /// </summary>
        private class CompletedEventArgs : EventArgs {
            public CompletedEventArgs(BleResult result, Exception innerException) {
                Result = result;
                InnerException = innerException;
            }

            public BleResult Result { get; }
            public Exception InnerException { get; }
        }

        private static readonly object Lock = new object();
        private static ILog _log = null;
        /// <summary>
        /// Starts with an empty delegate, so Completed can raise it even when no Run is waiting and
        /// no handler is attached.
        /// </summary>
        private event EventHandler<CompletedEventArgs> CompletedInternal = delegate { };

        protected TaskBase() {
        }

        /// <summary>
        /// May be called from any thread, including the timer callback. It only signals a Run that
        /// is currently waiting.
        /// </summary>
        protected void Completed(BleResult result, Exception exception = null) {
            CompletedInternal(this, new CompletedEventArgs(result, exception));
        }

        /// <summary>
        /// The default allows this task to run alongside any other task.
        /// </summary>
        public virtual bool IsParallelExecutionProhibited(ITask task) {
            return false;
        }

        public BleResult Run(Adapter.IAdapter adapter, out Exception innerException, int timeout, CancellationToken cancellationToken = default) {
            BleResult taskResult = BleResult.Pending;
            Exception taskException = null;
            innerException = null;
            Adapter.ITimer timer = null;
            // A manual-reset event stays set once signalled. If Start calls Completed before it
            // returns, the following wait still ends at once.
            var manualResetEvent = new ManualResetEvent(false);
            EventHandler<CompletedEventArgs> completedHandler = (sender, args) => {
                taskResult = args.Result;
                taskException = args.InnerException;
                //c: send signal to continue
                manualResetEvent.Set();
            };

            //run
            try {
                // The handler is attached before the timer is created, so a very short timeout
                // firing at once still ends the wait.
                CompletedInternal += completedHandler;
                //timer
                if (timeout != Timeout.Infinite)
                    timer = adapter.CreateTimer(delegate { Completed(BleResult.Timeout, null); }, null, timeout, Timeout.Infinite);

                //b: start task
                Start(cancellationToken);
                //c: wait for signal
                WaitHandle.WaitAny(new WaitHandle[] { manualResetEvent, cancellationToken.WaitHandle });
                // If cancellation ended the wait, this throws OperationCanceledException. The
                // finally block then calls OnCompleted with Pending, unless Completed had already
                // set a result.
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally {
                // The handler is detached before the hooks run, so a late Completed call, such as
                // the timer firing, no longer changes the values Run returns.
                CompletedInternal -= completedHandler;
                OnCompleted(taskResult);
                Cleanup();
                //cancel timer
                if (timer != null)
                    timer.Dispose();
            }

            //return
            innerException = taskException;
            return taskResult;
        }

        /// <summary>
        /// Called on the thread that runs Run. It must eventually call Completed, or the call waits
        /// until the timeout or the cancellation token ends it.
        /// </summary>
        protected abstract void Start(CancellationToken cancellationToken = default);

        private static ILog Log {
            get {
                lock (Lock) {
                    return _log ?? (_log = LogManager.GetLogger("Talralor.BleLibrary.Utility.TaskBase"));
                }
            }
        }

        /// <summary>
        /// Receives the result even when cancellation is ending Run with an exception.
        /// </summary>
        protected virtual void OnCompleted(BleResult result) {
        }

        /// <summary>
        /// Runs after OnCompleted and before the timer is disposed.
        /// </summary>
        protected virtual void Cleanup() {
        }
    }
}
