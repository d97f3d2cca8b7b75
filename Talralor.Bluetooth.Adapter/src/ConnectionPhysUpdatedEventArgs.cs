using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ConnectionPhysUpdatedEventArgs
    /// </summary>
    public class ConnectionPhysUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Phys
        /// </summary>
        public ConnectionPhys Phys { get; private set; }

        /// <summary>
        /// Constructor for <see cref="ConnectionPhysUpdatedEventArgs"/>
        /// </summary>
        /// <param name="phys">Phys</param>
        public ConnectionPhysUpdatedEventArgs(ConnectionPhys phys)
        {
            // Phys is stored by reference and is immutable, so handlers see fixed values.
            Phys = phys;
        }
    }
}
