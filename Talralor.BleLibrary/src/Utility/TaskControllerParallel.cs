/*
 * Queues ITask items and starts them in FIFO order, letting several run at once. A running task
 * and the queue head are kept apart whenever either one's IsParallelExecutionProhibited reports
 * true for the other. The first Enqueue creates the queue, the pending list, the wake-up event and
 * one long-running worker loop. The loop sleeps on an AutoResetEvent that is set by Enqueue, after
 * each start and after each completion. Each start gives the task its own long-running task, which
 * reports through TaskStarted and TaskCompleted. Run and RunAsync enqueue a task and wait for its
 * TaskCompleted. Dispose asks the loop to stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Adapter;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Utility {
    public class TaskControllerParallel : IDisposable {
        /// <summary>
        /// The queued task together with the timeout and token that are later passed to its Run.
        /// </summary>
        private class TaskInfo {
            public TaskInfo(ITask task, int timeout, CancellationToken cancellationToken = default) {
                Task = task;
                Timeout = timeout;
                CancellationToken = cancellationToken;
            }

            public ITask Task { get; }
            public int Timeout { get; }
            public CancellationToken CancellationToken { get; }
        }

        /// <summary>
        /// Auto-reset, so several Set calls made while the loop is busy merge into one wake-up.
        /// Each wake-up re-examines the queue head, so no task is lost.
        /// </summary>
        private AutoResetEvent _event;
        /// <summary>
        /// Read by the loop only after each wake-up.
        /// </summary>
        private bool _exitWorkingTask;
        private readonly IAdapter _adapter;
        private Queue<TaskInfo> _queue;
        private Task _workerTask;

        public event EventHandler<TaskStartedEventArgs> TaskStarted = delegate { };

        public event EventHandler<TaskCompletedEventArgs> TaskCompleted = delegate { };

        /// <summary>
        /// Tasks currently running. It stays null until the first Enqueue and is guarded by locking
        /// the list itself.
        /// </summary>
        public List<ITask> PendingTaskList { get; private set; }
        public ILog Log { get; }

        public TaskControllerParallel(IAdapter adapter, ILog log) {
            _adapter = adapter;
            if (log != null)
                Log = log;
            else
                Log = LogManager.GetLogger("Talralor.BleLibrary.Utility.TaskControllerParallel");
        }

        public void Enqueue(ITask task, int timeout, CancellationToken cancellationToken = default) {
            // Locking here keeps two first callers from both creating a worker loop.
            lock (this) {
                InitTaskControllerParallel();
            }

            lock (_queue) {
                _queue.Enqueue(new TaskInfo(task, timeout, cancellationToken));
            }

            _event.Set();
        }

        public async Task RunAsync(ITask task, int timeout, CancellationToken cancellationToken = default) {
            var semaphore = new SemaphoreSlim(0);
            TaskCompletedEventArgs completedArgs = null;
            // Matches by reference, because all callers share the one TaskCompleted event.
            EventHandler<TaskCompletedEventArgs> handler = delegate(object sender, TaskCompletedEventArgs args) {
                if (task == args.Task) {
                    completedArgs = args;
                    semaphore.Release();
                }
            };

            try {
                // The handler is subscribed before Enqueue, so a task that finishes very quickly
                // cannot complete unseen.
                TaskCompleted += handler;
                Enqueue(task, timeout, cancellationToken);
                // If the token is cancelled first, this throws OperationCanceledException. The
                // queued task itself receives the same token.
                await semaphore.WaitAsync(cancellationToken);
                // For example, a task ended by its timer completes with Timeout and surfaces here
                // as a BleException carrying Timeout.
                if (completedArgs.Result != BleResult.Success)
                    throw new BleException(completedArgs.Result, completedArgs.Exception);
            }
            finally {
                TaskCompleted -= handler;
            }
        }

        /// <summary>
        /// The blocking counterpart of RunAsync, with the same subscribe-before-enqueue order.
        /// </summary>
        public void Run(ITask task, int timeout, CancellationToken cancellationToken = default) {
            var semaphore = new SemaphoreSlim(0);
            TaskCompletedEventArgs completedArgs = null;
            EventHandler<TaskCompletedEventArgs> handler = delegate (object sender, TaskCompletedEventArgs args) {
                if (task == args.Task) {
                    completedArgs = args;
                    semaphore.Release();
                }
            };

            try {
                TaskCompleted += handler;
                Enqueue(task, timeout, cancellationToken);
                semaphore.Wait(cancellationToken);
                if (completedArgs.Result != BleResult.Success)
                    throw new BleException(completedArgs.Result, completedArgs.Exception);
            }
            finally {
                TaskCompleted -= handler;
            }
        }

        public void Dispose() {
            ExitTaskControllerParallel();
        }

        /// <summary>
        /// Returns null when the queue is empty or its head is blocked. Peek keeps a blocked head
        /// in front, so later tasks never overtake it.
        /// </summary>
        private TaskInfo DeQueue() {
            lock (_queue) {
                if (_queue.Count == 0)
                    return null;
                var queueItem = _queue.Peek();

                // Locks are taken in the order queue first, then pending list.
                lock (PendingTaskList) {
                    foreach (var pendingTask in PendingTaskList) {
                        // Both directions are checked, so a prohibition declared by either task
                        // alone is enough to hold the head back.
                        if (pendingTask.IsParallelExecutionProhibited(queueItem.Task) || queueItem.Task.IsParallelExecutionProhibited(pendingTask)) {
                            if (Log.Level >= LogLevel.Debug)
                                Log.Debug($"Task '{ queueItem.Task }' blocked by task '{ pendingTask }'");
                            return null;
                        }
                    }
                }

                //dequeue
                return _queue.Dequeue();
            }
        }

        /// <summary>
        /// Each wake-up starts at most one task. Setting the event again after a start makes the
        /// next pass check the new head.
        /// </summary>
        private void TaskLoop() {
            do {
                //wait for signal
                _event.WaitOne();

                //start next task if possible
                TaskInfo taskInfo;
                if ((taskInfo = DeQueue()) != null) {
                    //add task to pendingTaskList
                    lock (PendingTaskList) {
                        // Added before the task is started, so the next DeQueue already sees it as
                        // running.
                        PendingTaskList.Add(taskInfo.Task);
                    }

                    Task.Factory.StartNew(delegate {
                        EventHelper.TriggerEvent(TaskStarted, this, new TaskStartedEventArgs(taskInfo.Task));

                        if (Log.Level >= LogLevel.Debug)
                            Log.Debug($"Start task '{ taskInfo.Task }'");

                        var result = BleResult.Pending;
                        Exception exception = null;
                        try {
                            // A thrown OperationCanceledException becomes Canceled, and any other
                            // exception becomes Exception. Either way, TaskCompleted is still
                            // raised.
                            result = taskInfo.Task.Run(_adapter, out exception, taskInfo.Timeout, taskInfo.CancellationToken);
                        }
                        catch (OperationCanceledException ex) {
                            exception = ex;
                            result = BleResult.Canceled;
                        }
                        catch (Exception ex) {
                            exception = ex;
                            result = BleResult.Exception;
                        }
                        finally {
                            if (Log.Level >= LogLevel.Debug)
                                Log.Debug($"Task '{ taskInfo.Task }' completed (Result:{ result })", exception);

                            // Raised before the task leaves the pending list, so a task blocked by
                            // this one cannot start until after the handlers return.
                            EventHelper.TriggerEvent(TaskCompleted, this, new TaskCompletedEventArgs(taskInfo.Task, result, exception));

                            //remove task from pendingTaskList
                            lock (PendingTaskList) {
                                PendingTaskList.Remove(taskInfo.Task);
                            }

                            //wake up loop
                            _event.Set();
                        }
                    }, TaskCreationOptions.LongRunning);

                    //check queue again for a further task
                    _event.Set();
                }
            } while (!_exitWorkingTask);
        }

        /// <summary>
        /// Called under lock(this) from Enqueue. The null check on _workerTask makes every call
        /// after the first do nothing.
        /// </summary>
        private void InitTaskControllerParallel() {
            //thread already started?
            if (_workerTask == null) {
                PendingTaskList = new List<ITask>();
                _event = new AutoResetEvent(false);
                _queue = new Queue<TaskInfo>();
                _workerTask = Task.Factory.StartNew(TaskLoop, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// The loop checks the flag only after waking, which is why the event is set. Tasks that
        /// are already running are not stopped.
        /// </summary>
        private void ExitTaskControllerParallel() {
            _exitWorkingTask = true;
            if (_event != null)
                _event.Set();
        }
    }
}
