using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Event arguments for a disconnected event.
    /// </summary>
    public class DisconnectedEventArgs
    {
        /// <summary>
        /// This class does not derive from EventArgs, unlike the other event argument types here.
        /// </summary>
        private DisconnectReason _disconnectedReason;

        /// <summary>
        /// Get the disconnect reason.
        /// </summary>
        public DisconnectReason Reason
        {
            get { return _disconnectedReason; }
            private set { _disconnectedReason = value; }
        }

        /// <summary>
        /// Create a disconnected event arguments instance.
        /// </summary>
        /// <param name="reason">The disconnect reason.</param>
        public DisconnectedEventArgs(DisconnectReason reason)
        {
            Reason = reason;
        }
    }
}
