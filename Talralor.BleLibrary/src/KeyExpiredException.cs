using System;

namespace Talralor.BleLibrary
{
    /// <summary>
    /// The exception that is thrown when the session key has expired or has not yet been set.
    /// </summary>
    public class KeyExpiredException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Talralor.BleLibrary.KeyExpiredException" /> class.
        /// </summary>
        /// <param name="message">A <see cref="System.String" /> that describes why
        /// the key has expired.
        /// </param>
        public KeyExpiredException(string message) : base(message)
        {
        }
    }
}
