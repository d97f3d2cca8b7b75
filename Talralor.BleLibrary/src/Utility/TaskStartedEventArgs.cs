/*
 * Wraps the task a sequential task controller announces just before running it.
 */
using System;

namespace Talralor.BleLibrary.Utility
{
	public sealed class TaskStartedEventArgs : EventArgs
	{
		public ITask Task
		{
			get;
			private set;
		}

		internal TaskStartedEventArgs(ITask task)
		{
			Task = task;
		}
	}
}
