using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Authentication parameter request event argument
    /// </summary>
    public class AuthenticationParameterRequestEventArgs : EventArgs
    {
        /// <summary>
        ///    Requested Bond
        /// </summary>
        public bool Bond { get; }

        /// <summary>
        ///    Requested Mitm
        /// </summary>
        public bool Mitm { get; }

        /// <summary>
        ///    Requested Lesc
        /// </summary>
        public bool Lesc { get; }

        /// <summary>
        ///    Requested Io capability
        /// </summary>
        public IoCapabilities IoCaps { get; }

        /// <summary>
        ///    Set of parameters will exchanged in authentication.
        /// </summary>
        /// <param name="bond">Requested Bond</param>
        /// <param name="mitm">Requested Mitm</param>
        /// <param name="lesc">Requested Lesc</param>
        /// <param name="ioCaps">Requested Io capability</param>
        public AuthenticationParameterRequestEventArgs(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps)
        {
            // All four values are fixed at construction and have no setters, so a handler reads
            // the request but cannot change it through this object.
            Bond = bond;
            Mitm = mitm;
            Lesc = lesc;
            // IoCaps is stored as given; handlers decide the pairing method from it together with
            // Mitm and Lesc.
            IoCaps = ioCaps;
        }
    }
}
