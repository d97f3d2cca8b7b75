using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Connection closed exception
    /// </summary>
    public class ConnectionClosedException : Exception
    {
        /// <summary>
        ///    Connection closed exception
        /// </summary>
        public ConnectionClosedException()
        {
        }

        /// <summary>
        ///    Connection closed exception with message
        /// </summary>
        /// <param name="message">Reason message</param>
        public ConnectionClosedException(string message) : base(message)
        {
        }
    }
}
