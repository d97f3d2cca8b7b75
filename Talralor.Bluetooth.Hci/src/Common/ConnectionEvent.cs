using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Base for events tied to one connection; the handle is fixed when the event is created.
    /// </summary>
    public class ConnectionEvent : BleEvent
    {
        private readonly ushort connectionHandle;

    	/// <summary>
        /// Get the connection handle, which is a unique identifier of a connection.
        /// </summary>
        public ushort ConnectionHandle { get { return connectionHandle; } }

        internal ConnectionEvent(BleEventId id, ushort connectionHandle)
            : base(id)
        {
            this.connectionHandle = connectionHandle;
        }

    }
}
