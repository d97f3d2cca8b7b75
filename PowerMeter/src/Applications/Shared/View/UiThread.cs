/*
 * Remembers one thread as the UI thread and runs actions through its dispatcher. Init must run
 * first, on that thread; afterwards an action runs immediately when the caller is already on it
 * and is queued asynchronously otherwise.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Applications.Shared.View
{
	public abstract class UiThread
	{
		private static Thread _mainThread;

		public static void Init()
		{
			_mainThread = Thread.CurrentThread;
		}

		public static void InvokedOnMainThread(Action action)
		{
			if (_mainThread == null)
				throw new Exception("Main Thread has to be initialized first.");

			// FromThread returns null when no dispatcher has been created for the recorded thread.
			var dispatcher = Dispatcher.FromThread(_mainThread);
			if (dispatcher == null)
				throw new Exception("Dispatcher for main thread could not be found.");

			if (dispatcher.CheckAccess())
				action.Invoke();
			else dispatcher.BeginInvoke(action);
		}
	}
}
