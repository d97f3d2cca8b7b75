using System;

namespace Talralor.BleLibrary.Extension
{
    /// <summary>
    /// Contains all information for the event NameUpdated.
    /// </summary>
    public class NameUpdatedEventArgs : EventArgs 
    {
        /// <summary>
        /// The new name of the peripheral
        /// </summary>
        private string name;

        /// <summary>
        /// The new name of the peripheral.
        /// </summary>
        public string Name 
        {
            get 
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        /// <param name="name">The new name</param>
        public NameUpdatedEventArgs( string name )
        {
            // Set once here; the private setter keeps the value fixed for all handlers of the same
            // event.
            Name = name;
        }
    }
}
