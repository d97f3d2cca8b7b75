using System;

namespace Talralor.BleLibrary.Extension
{
    /// <summary>
    /// Provides data for a value updated event.
    /// </summary>
    internal sealed class ValueUpdatedEventArgs<TPeripheralType> : EventArgs
    {
        private TPeripheralType currentValue;

        /// <summary>
        /// Gets the latest value.
        /// </summary>
        public TPeripheralType Value
        {
            get      
            {
                return currentValue;
            }
            private  set
            {
                currentValue = value;
            }
        }

        /// <summary>
        /// Initializes the event arguments.
        /// </summary>
        /// <param name="value">New value.</param>
        public ValueUpdatedEventArgs( TPeripheralType value )
        {
            Value = value;
        }
    }
}
