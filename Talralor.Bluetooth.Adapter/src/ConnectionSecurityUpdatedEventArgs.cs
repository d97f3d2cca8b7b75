/*
 * Event argument that hands a ConnectionSecurity to handlers. The value is fixed by the
 * constructor because its setter is private.
 */
using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ConnectionSecurityUpdatedEventArgs
    /// </summary>
    public class ConnectionSecurityUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// ConnectionSecurity
        /// </summary>
        public ConnectionSecurity Security { get; private set; }

        /// <summary>
        /// ConnectionSecurityUpdatedEventArgs
        /// </summary>
        /// <param name="security">ConnectionSecurity</param>
        public ConnectionSecurityUpdatedEventArgs(ConnectionSecurity security)
        {
            // Null is accepted and stored unchanged.
            Security = security;
        }
    }
}
