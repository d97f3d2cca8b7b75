/*
 * Carries a finished task's outcome to event handlers: the task, its result and an optional
 * exception, all set once at construction.
 */
using System;

namespace Talralor.BleLibrary.Utility
{
    public sealed class TaskCompletedEventArgs : EventArgs
    {
        public ITask Task { get; private set; }

        public BleResult Result { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Leaves Exception null, for completions that carry no exception.
        /// </summary>
        internal TaskCompletedEventArgs(ITask task, BleResult result) : this(task, result, null)
        {
        }

        internal TaskCompletedEventArgs(ITask task, BleResult result, Exception exception)
        {
            Task = task;
            Result = result;
            Exception = exception;
        }
    }
}
