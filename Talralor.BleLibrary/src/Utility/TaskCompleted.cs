/*
 * Callback signature reporting a finished task, its result and optional exception.
 */
using System;

namespace Talralor.BleLibrary.Utility
{
	public delegate void TaskCompleted(ITask task, BleResult result, Exception exception = null);
}
