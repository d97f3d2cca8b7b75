namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System;
    using System.Text;
 
    /// <summary>
    /// Class representing a event.
    /// </summary>
    public class BleEvent
    {
        private BleEventId m_eventId;

        /// <summary>
        /// Gets or sets the event id <see cref="m_eventId"/>.
        /// </summary>
        /// <value>The type of event.</value>
        public BleEventId EventId
        {
            get { return m_eventId; }
            private set { m_eventId = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleEvent" /> class.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        public BleEvent(BleEventId eventId)
        {
            EventId = eventId;
        }

        /// <summary>
        /// Called when [get event info].
        /// </summary>
        /// <returns></returns>
        protected virtual string GetEventInfo()
        {
            // Null means no extra detail, and ToString then prints only the event id.
            return null;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Subclasses may return padded text, so it is trimmed before it goes inside the
            // parentheses.
            var eventInfo = GetEventInfo();            
            var sb = new StringBuilder();
            if (eventInfo != null)
            {
                sb.AppendFormat("{0} ({1})", EventId, eventInfo.Trim());
            }
            else
            {
                sb.AppendFormat("{0}", EventId);
            }
            return sb.ToString();
        }

    }
}
