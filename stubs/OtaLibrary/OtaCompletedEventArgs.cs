// Stand-in for the OTA library's completion report (the library is not served): without a failure
// the update succeeded.
using System;

namespace Weltavia.OTA.Library
{
    public class OtaCompletedEventArgs : EventArgs
    {
        public OtaFailure Failure { get; }

        public bool Success => Failure == OtaFailure.None;

        public OtaCompletedEventArgs() : this(OtaFailure.None)
        {
        }

        public OtaCompletedEventArgs(OtaFailure failure)
        {
            Failure = failure;
        }
    }
}
