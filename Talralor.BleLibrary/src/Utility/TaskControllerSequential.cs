using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Utility
{
	/// <summary>
	/// Task Controller used to execute tasks sequentially on a remote device
	/// </summary>
	public class TaskControllerSequential : IDisposable
	{
		//--Sequential
		private AutoResetEvent _autoResetEvent;
		/// <summary>
		/// Only set by disposeInternal; the worker loop checks it after each wake-up, so it stops
		/// at the next pass rather than at once.
		/// </summary>
		private bool _isDisposing;
		private readonly IAdapter _adapter;
		private Queue<TaskQueueItem> _queue;
		private Task _task;

		//Events
		public event EventHandler<TaskStartedEventArgs> TaskStarted = delegate { };
		public event EventHandler<TaskCompletedEventArgs> TaskCompleted = delegate { };

        ///<summary>
        ///Definition of the logger
        /// </summary>
		private readonly ILog _log = null;

		#region Properties

		/// <summary>
		/// Get log component
		/// </summary>
		public ILog Log
		{
			get { return _log; }
		}

		#endregion

		#region Constructor and destructor

		/// <summary>
		/// Create a Task Controller instance.
		/// </summary>
		/// <param name="adapter">The adapter on which the tasks will be executed.</param>
		/// <param name="log">The logger used for debugging.</param>
		public TaskControllerSequential(IAdapter adapter, ILog log)
		{
			// Not checked for null here; the adapter is only used when the worker thread runs a
			// task.
			_adapter = adapter;

			if (log != null)
				_log = log;
			else
				_log = LogManager.GetLogger("Talralor.BleLibrary.Utility.TaskControllerSequential");
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Enqueue the given task to be executed.
		/// </summary>
		/// <param name="task">The task to enqueue.</param>
		/// <param name="timeout">The default timeout for requests of the task in ms, Int32.MaxValue for using default timeout of the task (usually default timeout of the device.</param>
		/// <param name="cancellationToken">Token to cancel execution.</param>
		public void Enqueue(ITask task, int timeout, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The lock makes the lazy start and the enqueue atomic, so two first callers cannot
			// both create a queue and a worker.
			lock (this)
			{
				lazyInit();

				_queue.Enqueue(new TaskQueueItem(task, timeout, cancellationToken));
			}

			// Set outside the lock. Several Set calls before one WaitOne merge into one wake-up,
			// and the worker's own Set after each task drains the rest.
			_autoResetEvent.Set();
		}

		/// <summary>
		/// Runs the given task in background and completes when the task is finished.
		/// </summary>
		/// <param name="task">The task to execute.</param>
		/// <param name="timeout">The default timeout for requests of the task in ms, Int32.MaxValue for using default timeout of the task (usually default timeout of the device.</param>
		/// <param name="cancellationToken">Token to cancel execution.</param>
		/// <exception cref="BleException">Exception with result information while task execution.</exception>
		public async Task RunAsync(ITask task, int timeout, CancellationToken cancellationToken = default(CancellationToken))
		{
			var localTask = task;
			var semaphore = new SemaphoreSlim(0);
			TaskCompletedEventArgs result = null;
			// Many callers share the one TaskCompleted event, so the handler filters by reference
			// to its own task. Enqueuing the same ITask instance twice would let either completion
			// release both waiters.
			EventHandler<TaskCompletedEventArgs> handler = (s, e) =>
			{
				if (ReferenceEquals(localTask, e.Task))
				{
					result = e;
					semaphore.Release();
				}
			};
			try
			{
				// Subscribe before enqueuing, or a task that finishes at once could raise
				// TaskCompleted before anyone is listening, and the wait would never end.
				TaskCompleted += handler;
				Enqueue(localTask, timeout, cancellationToken);
				// If the token cancels while waiting, this throws OperationCanceledException and
				// result stays null. The finally block still unsubscribes.
				await semaphore.WaitAsync(cancellationToken);

				if (result.Result != BleResult.Success)
					throw new BleException(result.Result, result.Exception);
			}
			finally
			{
				TaskCompleted -= handler;
			}
		}

		/// <summary>
		/// Blocking twin of RunAsync with the same subscribe, enqueue and wait order. It blocks the
		/// calling thread until the worker reports this task.
		/// </summary>
		public void Run(ITask task, int timeout, CancellationToken cancellationToken = default(CancellationToken))
		{
			var localTask = task;
			var semaphore = new SemaphoreSlim(0);
			TaskCompletedEventArgs result = null;
			EventHandler<TaskCompletedEventArgs> handler = (s, e) =>
			{
				if (ReferenceEquals(localTask, e.Task))
				{
					result = e;
					semaphore.Release();
				}
			};
			try
			{
				TaskCompleted += handler;
				Enqueue(localTask, timeout, cancellationToken);
				// This must not be called from the worker thread, for example from a TaskCompleted
				// handler, or it waits on itself forever.
				semaphore.Wait(cancellationToken);

				if (result.Result != BleResult.Success)
					throw new BleException(result.Result, result.Exception);
			}
			finally
			{
				TaskCompleted -= handler;
			}
		}

		/// <summary>
		/// Dispose task controller instance.
		/// </summary>
		public void Dispose()
		{
			disposeInternal();
		}
		#endregion

		#region Helpers

		//Helpers
		
		//Helper for sequential tasks
		private void sequentialRun()
		{
			//Run until we are disposing
			do
			{
				//wait for a new item in the queue
				_autoResetEvent.WaitOne();

				// After a merged or extra wake-up the queue may be empty. In that case item stays
				// null and the loop just waits again.
				TaskQueueItem item = null;
				lock (this)
				{
					//Get the next task
					if (_queue.Count > 0)
					{
						item = _queue.Dequeue();
					}
				}
				if (item != null)
				{
					//Start task
					TaskStarted.TriggerEvent(this, new TaskStartedEventArgs(item.Task));

					//Log
					if(Log.Level >= LogLevel.DEBUG)
						Log.Debug(String.Format("Start task '{0}'", item.Task));

					//Run task
					BleResult taskResult = BleResult.Pending;
					Exception taskException = null;
					try
					{
						// The timeout and token are passed through unchanged. A task may report
						// Canceled itself or throw, and both paths end in the same completion
						// event.
						taskResult = item.Task.Run(_adapter, out taskException, item.Timeout, item.CancellationToken);
					}
					catch (OperationCanceledException exc)
					{
						taskException = exc;
						taskResult = BleResult.Canceled;
					}
					catch (Exception exc)
					{
						// Any other exception is caught so one failing task cannot end the worker
						// loop. It is reported as BleResult.Exception.
						taskException = exc;
						taskResult = BleResult.Exception;
					}
					finally
					{
						//Log
						if (Log.Level >= LogLevel.DEBUG)
							Log.Debug(String.Format("Task '{0}' completed (Result:{1})", item.Task, taskResult), taskException);

						//Task complete
						TaskCompleted.TriggerEvent(this, new TaskCompletedEventArgs(item.Task, taskResult, taskException));

						//Wait for the next task
						_autoResetEvent.Set();
					}
				}
			} while (!_isDisposing);
		}

		/// <summary>
		/// Lazy initialization of the adapter commands queue.
		/// </summary>
		private void lazyInit()
		{
			//Create this instance queue if not already created
			if (_task == null)
			{
				_autoResetEvent = new AutoResetEvent(false);
				_queue = new Queue<TaskQueueItem>();
				// LongRunning gives the blocking loop its own thread instead of tying up a pool
				// thread. No token is passed, so only _isDisposing ends the loop.
				_task = Task.Factory.StartNew(this.sequentialRun, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			}
		}

		/// <summary>
		/// Schedule a disposing of the queue.
		/// </summary>
		private void disposeInternal()
		{
			// Items still in the queue when the loop exits are never run and never get a
			// TaskCompleted.
			_isDisposing = true;
			if (_autoResetEvent != null)
			{
				_autoResetEvent.Set();
			}
		}

		private class TaskQueueItem
		{
			/// <summary>
			/// Get the task of the queue item
			/// </summary>
			public ITask Task { get; private set; }

			/// <summary>
			/// Gets the default timeout for requests of the task
			/// </summary>
			public int Timeout { get; private set; }

			/// <summary>
			/// Get the task cancellation token
			/// </summary>
			public CancellationToken CancellationToken { get; private set; }

			/// <summary>
			/// Create a Task Queue item
			/// </summary>
			/// <param name="task">The task</param>
			/// <param name="timeout">The default timeout for requests of the task in ms, Int32.MaxValue for using default timeout of the task (usually default timeout of the device.</param>
			/// <param name="cancellationToken">Token to cancel execution.</param>
			public TaskQueueItem(ITask task, int timeout, CancellationToken cancellationToken = default(CancellationToken))
			{
				Task = task;
				Timeout = timeout;
				CancellationToken = cancellationToken;
			}
		}
		#endregion
	}

}
