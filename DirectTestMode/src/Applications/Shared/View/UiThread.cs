/*
 * Remembers the UI thread and runs actions on it. Init must be called on that thread before any
 * call to InvokedOnMainThread.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using App.Interfaces;

namespace Applications.Shared.View
{
	public abstract class UiThread
	{
		private static Thread uiThread;

		public static void Init()
		{
			uiThread = Thread.CurrentThread;
		}

		public static void InvokedOnMainThread(Action action)
		{
			if (uiThread == null)
			{
				throw new Exception(StringVault.LookUpString(23285));
			}

			// FromThread gives null when the stored thread has no dispatcher.
			Dispatcher dispatcher = Dispatcher.FromThread(uiThread);
			if (dispatcher == null)
			{
				throw new Exception(StringVault.LookUpString(21252));
			}

			if (dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				// BeginInvoke does not wait, so the action may run after this method returns.
				dispatcher.BeginInvoke(action);
			}
		}
	}
}
