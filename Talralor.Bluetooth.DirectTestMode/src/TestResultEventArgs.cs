using System;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// Result of one receiver test interval.
    /// </summary>
    public class TestResultEventArgs : EventArgs
    {
        /// <summary>Length of the interval in ms.</summary>
        public int Duration { get; }

        /// <summary>Packets received.</summary>
        public int Count { get; }

        /// <summary>Packet error rate in percent.</summary>
        public double Per { get; }

        public TestResultEventArgs(int duration, int count, double per)
        {
            Duration = duration;
            Count = count;
            Per = per;
        }
    }
}
