using System;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Driver {
    /// <summary>
    /// Exception for closed connections
    /// </summary>
    public class ConnectionClosedException : Exception {
        /// <summary>
        /// Exception for closed connections
        /// </summary>
        /// <param name="message">Exception message</param>
        public ConnectionClosedException( string message )
            : base( message ) {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ConnectionClosedException( string message, Exception innerException )
            : base( message, innerException ) {
        }
    }
}
