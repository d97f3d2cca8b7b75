/*
 * Holds connections that can be looked up by handle and, when disposed, disposes every connection
 * it holds and then empties itself. Because it derives from List, callers add and remove
 * connections with the ordinary list methods.
 */
using System;
using System.Collections.Generic;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Active connections.
    /// </summary>
    public class ConnectionList : List<IConnection>, IDisposable
    {
        private IAdapter Adapter { get; }

        /// <summary>
        ///    Connection list
        /// </summary>
        /// <param name="adapter">Target for search connection.</param>
        public ConnectionList(IAdapter adapter)
        {
            Adapter = adapter;
        }

        /// <summary>
        ///    Find connection
        /// </summary>
        /// <param name="connectionHandle"></param>
        /// <returns></returns>
        public IConnection Find(ushort connectionHandle)
        {
            // Linear scan in insertion order; the first connection with a matching handle wins, so
            // duplicate handles resolve to the earliest entry.
            foreach (var connection in this)
            {
                if (connection.Handle == connectionHandle)
                {
                    return connection;
                }
            }

            // No match, including an empty list, yields null rather than an exception.
            return null;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            foreach (var connection in this)
            {
                connection.Dispose();
            }

            // Cleared only after each connection has been disposed, so no disposed entries remain
            // in the list.
            Clear();
        }
    }
}
