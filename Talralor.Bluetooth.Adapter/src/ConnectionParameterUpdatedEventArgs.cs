using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ConnectionParameterUpdatedEventArgs
    /// </summary>
    public class ConnectionParameterUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public ConnectionParameter Parameter { get; private set; }

        /// <summary>
        /// Constructor for <see cref="ConnectionParameterUpdatedEventArgs"/>
        /// </summary>
        /// <param name="parameter">Parameter</param>
        public ConnectionParameterUpdatedEventArgs(ConnectionParameter parameter)
        {
            // The parameter is stored by reference; it has no setters, so its values cannot change
            // after the event is raised.
            Parameter = parameter;
        }
    }
}
