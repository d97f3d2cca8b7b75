using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Connection lost exception
    /// </summary>
    public class ConnectionLostException : Exception
    {
        /// <summary>
        ///    Details for connection lost.
        /// </summary>
        public HciErrorCode Reason { get; }

        /// <summary>
        ///    Connection list exception
        /// </summary>
        /// <param name="reason"> Details for connection lost.</param>
        public ConnectionLostException(HciErrorCode reason) : base(string.Format("Connection lost with reason '{0}'", reason))
        {
            // The message is built from the reason, e.g. "Connection lost with reason '...'" with
            // the HciErrorCode name.
            Reason = reason;
        }

        /// <summary>
        ///    Connection list exception
        /// </summary>
        /// <param name="reason">Details for connection lost.</param>
        /// <param name="message">Message description for connection lost</param>
        public ConnectionLostException(HciErrorCode reason, string message) : base(message)
        {
            // The custom message replaces the built one, but Reason still keeps the HCI code.
            Reason = reason;
        }
    }
}
