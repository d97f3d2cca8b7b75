// Stand-in for the OTA library's progress report (the library is not served): Index of Total units
// done, and the units of the step just done.
using System;

namespace Weltavia.OTA.Library
{
    public class OtaProgressEventArgs : EventArgs
    {
        public OtaStatus Status { get; }

        public int Index { get; }

        public int Total { get; }

        public int Step { get; }

        public OtaProgressEventArgs(OtaStatus status, int index, int total, int step)
        {
            Status = status;
            Index = index;
            Total = total;
            Step = step;
        }
    }
}
