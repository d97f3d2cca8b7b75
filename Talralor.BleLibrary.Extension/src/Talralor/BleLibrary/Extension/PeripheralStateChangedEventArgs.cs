/*
 * Event data pairing the state a peripheral left with the state it entered.
 */
using System;

namespace Talralor.BleLibrary.Extension
{
    public class PeripheralStateChangedEventArgs : EventArgs
    {
        public PeripheralState PreviousState { get; private set; }

        public PeripheralState NewState { get; private set; }

        public PeripheralStateChangedEventArgs(PeripheralState previousState, PeripheralState newState)
        {
            PreviousState = previousState;
            NewState = newState;
        }
    }
}
