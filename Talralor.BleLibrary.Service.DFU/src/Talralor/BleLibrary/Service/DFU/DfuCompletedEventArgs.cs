/*
 * Reports how a DFU run ended to event handlers as a DfuFailure value fixed at construction, with
 * DfuFailure.None standing for success.
 */
using System;

namespace Talralor.BleLibrary.Service.DFU
{
    public class DfuCompletedEventArgs : EventArgs
    {
        private DfuFailure _Failure;
        public DfuFailure Failure
        {
            get { return _Failure; }
            private set { _Failure = value; }
        }

        public bool Success
        {
            // Derived from Failure, so the two can never disagree.
            get { return Failure == DfuFailure.None; }
        }

        public DfuCompletedEventArgs(DfuFailure failure)
        {
            this.Failure = failure;
        }

        public DfuCompletedEventArgs()
        {
            this.Failure = DfuFailure.None;
        }
    }
}
