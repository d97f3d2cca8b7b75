/*
 * Receives MvvmCross trace calls by level and tag, and Setup supplies it as the debug tracer. The
 * formatted overload reports a FormatException by tracing an Error entry through itself.
 */
using System;
using MvvmCross.Platform.Platform;

namespace Home.Droid
{
    // Provide a custom tracer in DEBUG mode
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
                // The original level and message go in as format arguments, so the error entry
                // carries both.
                Trace(MvxTraceLevel.Error, tag, "Exception during trace for {0} - original message was {1}", level, message);
            }
        }
    }
}
