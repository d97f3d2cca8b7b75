/*
 * Carries an operation and the result it finished with, as raised by the queue's ResultReceived
 * event; both values are set once in the constructor and are read-only outside it.
 */
namespace App.BleOperations {
    using System;

    using Talralor.BleLibrary;
    internal class BleResultEventArgs : EventArgs {
        public IBleOperation Source {
            get { return source; }
            private set { source = value; }
        }

        public BleResult Result {
            get { return result; }
            private set { result = value; }
        }

        private IBleOperation source;

        private BleResult result;

        internal BleResultEventArgs(IBleOperation source, BleResult result) {
            Source = source;
            Result = result;
        }
    }
}
