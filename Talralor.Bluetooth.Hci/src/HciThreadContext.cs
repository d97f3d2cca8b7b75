using System;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Tells, per thread, whether the code runs on an HCI thread: a thread on which a transport
	/// delivers the controller's packets. Blocking HostController operations wait for answers
	/// that such a thread brings, so they refuse to run there.
	/// </summary>
	internal sealed class HciThreadContext {
		[ThreadStatic]
		private static HciThreadContext current;

		private bool hciThread;

		internal static HciThreadContext Current() {
			return current ?? (current = new HciThreadContext());
		}

		/// <summary>
		/// Marks the current thread as HCI thread for good; transports deliver on threads of
		/// their own.
		/// </summary>
		internal void MarkAsHciThread() {
			hciThread = true;
		}

		internal void EnsureExternalExecutionContext() {
			if (hciThread) {
				throw new InvalidOperationException("This operation blocks and must not be called on the HCI thread");
			}
		}
	}
}
