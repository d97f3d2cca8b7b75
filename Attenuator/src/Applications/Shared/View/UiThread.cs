/*
 * Records the GUI thread once through Init and later runs actions on it. InvokedOnMainThread runs
 * the action immediately when called on that thread, otherwise it queues the action on that
 * thread's dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Applications.Shared.View
{
	public abstract class UiThread
	{
		private static Thread gGuiThread;

		public static void Init()
		{
			gGuiThread = Thread.CurrentThread;
		}

		public static void InvokedOnMainThread( Action action )
		{
			// Init must be called on the GUI thread before any invocation, otherwise this throws.
			if ( gGuiThread == null )
			{
				throw new Exception( @"not initalized" );
			}

			var dispatcher = Dispatcher.FromThread( gGuiThread );
			if ( dispatcher == null )
			{
				throw new Exception( @"not initalized" );
			}

			if ( !dispatcher.CheckAccess() )
			{
				// BeginInvoke does not wait, so the caller continues before the action has run.
				dispatcher.BeginInvoke( ( Action )delegate
				{
					action();
				} );
			}
			else
			{
				action();
			}
		}
	}
}
