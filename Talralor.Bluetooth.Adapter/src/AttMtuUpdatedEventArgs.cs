using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ATT MTU changed event argument
    /// </summary>
    public class AttMtuUpdatedEventArgs : EventArgs
    {
        /// <summary>
        ///    Att MTU
        /// </summary>
        public int AttMtu { get; private set; }

        /// <summary>
        ///    AttMtuUpdatedEventArgs
        /// </summary>
        /// <param name="attMtu"></param>
        public AttMtuUpdatedEventArgs(int attMtu)
        {
            // The value is stored as given; no range check is made here, so handlers see exactly
            // what the caller passed.
            AttMtu = attMtu;
        }
    }
}
