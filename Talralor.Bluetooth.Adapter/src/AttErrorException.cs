using System;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Exception for fail in ATT operation.
    /// </summary>
    public class AttErrorException : Exception
    {
        /// <summary>
        ///    Error code
        /// </summary>
        public AttErrorCode Error { get; }

        /// <summary>
        ///    AttErrorException
        /// </summary>
        /// <param name="error">Error Cdoe.</param>
        public AttErrorException(AttErrorCode error)
        {
            // Error is kept apart from the message, so callers can branch on the ATT code even
            // when the parameterless base message is used.
            Error = error;
        }

        /// <summary>
        ///    AttErrorException
        /// </summary>
        /// <param name="error">Error Cdoe.</param>
        /// <param name="message">Error message.</param>
        public AttErrorException(AttErrorCode error, string message) : base(message)
        {
            // The message goes only to the base exception; Error still carries the code for
            // callers to test.
            Error = error;
        }
    }
}
