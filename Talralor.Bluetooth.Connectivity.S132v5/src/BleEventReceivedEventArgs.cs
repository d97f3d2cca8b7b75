namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System;

    /// <summary>
    /// Class for the BleEventReceived signal.
    /// </summary>
    public class BleEventReceivedEventArgs : EventArgs
    {
        private BleEvent m_event;

        /// <summary>
        /// Gets or sets the <see cref="m_event"/>.
        /// </summary>
        /// <value>The event.</value>
        public BleEvent Event
        {
            get { return m_event; }
            private set { m_event = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleEventReceivedEventArgs" /> class.
        /// </summary>
        /// <param name="evt">The evt.</param>
        public BleEventReceivedEventArgs(BleEvent evt)
        {
            // The event is set once here and is read-only to handlers.
            Event = evt;
        }
    }
}
