/*
 * Exception type that carries a message and, optionally, the causing exception; it adds no members
 * of its own.
 */
using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver
{
    public class ConnectionClosedException : Exception
    {
        public ConnectionClosedException(string message)
            : base(message)
        { }

        public ConnectionClosedException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
