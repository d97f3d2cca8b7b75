/*
 * Carries a ConnectionDataLength to event handlers; the value is set once in the constructor and
 * cannot be changed from outside afterwards because its setter is private.
 */
using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ConnectionDataLengthUpdatedEventArgs
    /// </summary>
    public class ConnectionDataLengthUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// DataLength
        /// </summary>
        public ConnectionDataLength DataLength { get; private set; }

        /// <summary>
        /// ConnectionDataLengthUpdatedEventArgs
        /// </summary>
        /// <param name="dataLength">dataLength</param>
        public ConnectionDataLengthUpdatedEventArgs(ConnectionDataLength dataLength)
        {
            // The reference is stored as given; null is not rejected.
            DataLength = dataLength;
        }
    }
}
